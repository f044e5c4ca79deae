/*
 * Helpers for ESRI shapefile sets and ThinkGeo shapes. Delete and Clone treat a .shp path as a
 * group of files sharing its base name: the .dbf and .shx companions plus the .idx and .ids index
 * pair. Clone calls Delete on the destination before copying. getLayerType opens the file as a
 * ThinkGeo layer to classify its geometry, and the As*Shape methods wrap a single shape in its
 * multi form so callers handle one type. FormatColumnName turns arbitrary text into a column name
 * with underscores.
 */
using System;
using System.IO;
using MapSuite = ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;


namespace ObsaNex.Core
{
    public static class ShapeHelper
    {
        public static string FormatColumnName(string colName)
        {
            //remplacement des espaces et tirets par _
            string res = colName.Replace(' ', '_').Replace('-', '_');

            // Apostrophes, parentheses, slashes, backslashes, colons and dots become underscores,
            // then any remaining whitespace is dropped. For example, "Prix (m²)" becomes
            // "Prix_(m²)" and then "Prix__m²_".
            res = System.Text.RegularExpressions.Regex.Replace(res, @"'|\(|\)|\/|\\|:|\.", "_");
            res = System.Text.RegularExpressions.Regex.Replace(res, @"\s|\r|\n|\t", "");

            return res.Trim();       
        }

        public static void Delete(string ShapeFile)
        {
            // Null or empty input throws NullReferenceException. Otherwise each of the five files
            // is removed, and SafeDelete swallows any error on a single file.
            if (string.IsNullOrEmpty(ShapeFile))
                throw new NullReferenceException();

            SafeDelete(ShapeFile);
            SafeDelete(Path.ChangeExtension(ShapeFile, "dbf"));
            SafeDelete(Path.ChangeExtension(ShapeFile, "shx"));
            SafeDelete(Path.ChangeExtension(ShapeFile, "idx"));
            SafeDelete(Path.ChangeExtension(ShapeFile, "ids"));
        }

        public static void Clone(string srcShpFile, string desShpFile, bool copyIndex)
        {
            if (string.IsNullOrEmpty(srcShpFile))
                throw new NullReferenceException();

            if (string.IsNullOrEmpty(desShpFile))
                throw new NullReferenceException();

            string srcDbfFile = Path.ChangeExtension(srcShpFile, "dbf");
            string srcShxFile = Path.ChangeExtension(srcShpFile, "shx");
            string srcIdxFile = Path.ChangeExtension(srcShpFile, "idx");
            string srcIdsFile = Path.ChangeExtension(srcShpFile, "ids");

            string desDbfFile = Path.ChangeExtension(desShpFile, "dbf");
            string desShxFile = Path.ChangeExtension(desShpFile, "shx");
            string desIdxFile = Path.ChangeExtension(desShpFile, "idx");
            string desIdsFile = Path.ChangeExtension(desShpFile, "ids");

            // Clears the destination set first, because File.Copy without overwrite throws when
            // the target already exists.
            Delete(desShpFile);

            File.Copy(srcShpFile, desShpFile);
            // Resets attributes so that copies of read-only sources stay writable.
            File.SetAttributes(desShpFile, FileAttributes.Normal);

            // A missing .dbf or .shx throws to the caller, possibly after the .shp has already
            // been copied.
            File.Copy(srcDbfFile, desDbfFile);
            File.SetAttributes(desDbfFile, FileAttributes.Normal);

            File.Copy(srcShxFile, desShxFile);
            File.SetAttributes(desShxFile, FileAttributes.Normal);

            if (copyIndex)
            {
                // Index files are optional and any failure here is swallowed, so the .idx can end
                // up copied while the .ids is not.
                try
                {
                    File.Copy(srcIdxFile, desIdxFile);
                    File.SetAttributes(desIdxFile, FileAttributes.Normal);

                    File.Copy(srcIdsFile, desIdsFile);
                    File.SetAttributes(desIdsFile, FileAttributes.Normal);
                }
                catch (Exception)
                { }
            }
        }

        public static GsiShapeType getLayerType(string ShapeFileName)
        {
            GsiShapeType gsiShape = GsiShapeType.NONE;

            var TG_layer = new ShapeFileFeatureLayer(ShapeFileName);
            // With RequireIndex false, files that have no .idx/.ids pair can still be opened.
            TG_layer.RequireIndex = false;
            TG_layer.Open();

            // Point and multipoint variants give POINT, and polyline variants give LINE. Every
            // other type, polygons included, gives POLYGON.
            if (TG_layer.GetShapeFileType() == ShapeFileType.Point || TG_layer.GetShapeFileType() == ShapeFileType.PointZ
                || TG_layer.GetShapeFileType() == ShapeFileType.PointM || TG_layer.GetShapeFileType() == ShapeFileType.MultiPoint
                || TG_layer.GetShapeFileType() == ShapeFileType.MultiPointZ || TG_layer.GetShapeFileType() == ShapeFileType.MultiPointM)
            { gsiShape = GsiShapeType.POINT; }
            else if (TG_layer.GetShapeFileType() == ShapeFileType.Polyline || TG_layer.GetShapeFileType() == ShapeFileType.PolylineZ
                      || TG_layer.GetShapeFileType() == ShapeFileType.PolylineM)
            { gsiShape = GsiShapeType.LINE; }
            else
            { gsiShape = GsiShapeType.POLYGON; }

            TG_layer.Close();

            return gsiShape;
        }

        public static ThinkGeo.MapSuite.Shapes.MultipointShape PointAsMultiPointShape(ThinkGeo.MapSuite.Shapes.BaseShape shape)
        {
            // Uses exact type comparison, so a subclass of either shape falls through to the
            // exception. A multipoint is returned as the same instance, while a single point is
            // wrapped in a new multipoint.
            if (shape.GetType() == (new ThinkGeo.MapSuite.Shapes.MultipointShape()).GetType())
                return (shape as ThinkGeo.MapSuite.Shapes.MultipointShape);

            else if (shape.GetType() == (new ThinkGeo.MapSuite.Shapes.PointShape()).GetType())
            {
                ThinkGeo.MapSuite.Shapes.PointShape MySimpleShape = shape as ThinkGeo.MapSuite.Shapes.PointShape;
                var Res = new ThinkGeo.MapSuite.Shapes.MultipointShape();
                Res.Points.Add(MySimpleShape);
                return Res;
            }
            else
                throw new ApplicationException("ShapeType Inconnu, contactez le fournisseur de l'application");
        }

        public static ThinkGeo.MapSuite.Shapes.MultilineShape LineAsMultiLineShape(ThinkGeo.MapSuite.Shapes.BaseShape shape)
        {
            // Follows the same rule as PointAsMultiPointShape, applied to lines.
            if (shape.GetType() == (new ThinkGeo.MapSuite.Shapes.MultilineShape()).GetType())
                return (shape as ThinkGeo.MapSuite.Shapes.MultilineShape);

            else if (shape.GetType() == (new ThinkGeo.MapSuite.Shapes.LineShape()).GetType())
            {
                ThinkGeo.MapSuite.Shapes.LineShape MySimpleShape = shape as ThinkGeo.MapSuite.Shapes.LineShape;
                var Res = new ThinkGeo.MapSuite.Shapes.MultilineShape();
                Res.Lines.Add(MySimpleShape);
                return Res;
            }
            else
                throw new ApplicationException("ShapeType Inconnu, contactez le fournisseur de l'application");
        }

        public static ThinkGeo.MapSuite.Shapes.MultipolygonShape PolygonAsMultiPolygonShape(ThinkGeo.MapSuite.Shapes.BaseShape shape)
        {
            // Follows the same rule as PointAsMultiPointShape, applied to polygons.
            if (shape.GetType() == (new ThinkGeo.MapSuite.Shapes.MultipolygonShape()).GetType())
                return (shape as ThinkGeo.MapSuite.Shapes.MultipolygonShape);

            else if (shape.GetType() == (new ThinkGeo.MapSuite.Shapes.PolygonShape()).GetType())
            {
                ThinkGeo.MapSuite.Shapes.PolygonShape MySimpleShape = shape as ThinkGeo.MapSuite.Shapes.PolygonShape;
                var Res = new ThinkGeo.MapSuite.Shapes.MultipolygonShape();
                Res.Polygons.Add(MySimpleShape);
                return Res;
            }
            else
                throw new ApplicationException("ShapeType Inconnu, contactez le fournisseur de l'application");
        }

        /// <summary>
        /// Swallows every exception so that one failed delete does not stop the remaining deletes
        /// in Delete.
        /// </summary>
        private static void SafeDelete(string FileName)
        {
            try
            {
                File.Delete(FileName);
            }
            catch (Exception)
            {

            }
        }
    }
}
