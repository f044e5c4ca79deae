// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Layers.ShapeFileFeatureLayer / ShapeFileFeatureSource and the
// dbf column types. The shp/shx/dbf files are read and written through NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using AttributesTable = NetTopologySuite.Features.AttributesTable;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Layers
{
    public enum ShapeFileType
    {
        Null = 0, Point = 1, Polyline = 3, Polygon = 5, Multipoint = 8, PointZ = 11, PolylineZ = 13, PolygonZ = 15,
        MultipointZ = 18, PointM = 21, PolylineM = 23, PolygonM = 25, MultipointM = 28, Multipatch = 31,
        MultiPoint = Multipoint, MultiPointZ = MultipointZ, MultiPointM = MultipointM
    }

    public enum GeoFileReadWriteMode { Read = 0, ReadWrite = 1 }

    public enum DbfColumnType { String = 0, Numeric = 1, Float = 2, Date = 3, Logical = 4 }

    public partial class DbfColumn : FeatureSourceColumn
    {
        public DbfColumn(string columnName, DbfColumnType columnType, int length, int decimalLength)
            : base(columnName, columnType == DbfColumnType.String ? "Character" : columnType.ToString(), length)
        {
            ColumnType = columnType;
            Length = length;
            DecimalLength = decimalLength;
        }

        public DbfColumnType ColumnType { get; set; }
        public int Length { get; set; }
        public int DecimalLength { get; set; }

        internal DbfField ToField()
        {
            switch (ColumnType)
            {
                // A Float column is written as a numeric (N) field, so reading the file back
                // reports it as Numeric. MapSuite keeps the F type.
                case DbfColumnType.Numeric:
                case DbfColumnType.Float: return new DbfNumericDoubleField(ColumnName, Length, DecimalLength);
                case DbfColumnType.Date: return new DbfDateField(ColumnName);
                case DbfColumnType.Logical: return new DbfLogicalField(ColumnName);
                default: return new DbfCharacterField(ColumnName, Length);
            }
        }
    }

    public partial class ShapeFileFeatureSource : FeatureSource
    {
        private List<Feature> _features = new List<Feature>();
        private DbfField[] _fields = new DbfField[0];
        private ShapeType _shapeType;

        public ShapeFileFeatureSource(string shapePathFilename) : this(shapePathFilename, GeoFileReadWriteMode.Read) { }

        public ShapeFileFeatureSource(string shapePathFilename, GeoFileReadWriteMode readWriteMode)
        {
            ShapePathFilename = shapePathFilename;
            ReadWriteMode = readWriteMode;
            RequireIndex = true;
        }

        public string ShapePathFilename { get; set; }
        public GeoFileReadWriteMode ReadWriteMode { get; set; }
        public bool RequireIndex { get; set; }

        /// <summary>
        /// RequireIndex is only stored: this stub reads and writes no index file and never checks
        /// for one, unlike MapSuite, which throws on open when the index is missing and
        /// RequireIndex is set.
        /// </summary>
        protected override void OpenCore()
        {
            _features = new List<Feature>();
            using (var reader = Shapefile.OpenRead(ShapePathFilename))
            {
                _shapeType = reader.ShapeType;
                _fields = reader.Fields.ToArray();
                var id = 0;
                while (reader.Read(out var deleted))
                {
                    id++;
                    if (deleted) continue;
                    var values = reader.Fields.ToDictionary(f => f.Name, f => Text(f.Value));
                    var g = reader.Geometry;
                    // Single-part records come back as their simple shape (line, polygon, point).
                    if (g != null && g.NumGeometries == 1 && g is NetTopologySuite.Geometries.GeometryCollection) g = g.GetGeometryN(0);
                    var shape = g == null || g.IsEmpty ? null : BaseShape.FromGeometry(g);
                    _features.Add(new Feature(shape, values) { Id = id.ToString(CultureInfo.InvariantCulture) });
                }
            }
        }

        private static string Text(object value)
        {
            if (value == null) return "";
            if (value is DateTime dt) return dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected override Collection<Feature> GetAllFeaturesCore() { return new Collection<Feature>(_features.ToList()); }

        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return new Collection<FeatureSourceColumn>(_fields.Select(f => (FeatureSourceColumn)new DbfColumn(f.Name, ColumnType(f), f.Length, f.NumericScale)).ToList());
        }

        private static DbfColumnType ColumnType(DbfField f)
        {
            if (f is DbfNumericDoubleField || f is DbfNumericInt32Field || f is DbfNumericInt64Field || f is DbfNumericDecimalField) return DbfColumnType.Numeric;
            if (f is DbfFloatField) return DbfColumnType.Float;
            if (f is DbfDateField) return DbfColumnType.Date;
            if (f is DbfLogicalField) return DbfColumnType.Logical;
            return DbfColumnType.String;
        }

        public ShapeFileType GetShapeFileType() { return (ShapeFileType)(int)_shapeType; }

        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            if (ReadWriteMode != GeoFileReadWriteMode.ReadWrite)
                throw new InvalidOperationException("The shape file is opened read only.");
            var result = new TransactionResult();
            foreach (var id in transactions.DeleteBuffer)
                if (_features.RemoveAll(f => f.Id == id) > 0) result.TotalSuccessCount++; else result.TotalFailureCount++;
            foreach (var edit in transactions.EditBuffer.Values)
            {
                var i = _features.FindIndex(f => f.Id == edit.Id);
                if (i < 0) { result.TotalFailureCount++; continue; }
                _features[i] = edit;
                result.TotalSuccessCount++;
            }
            foreach (var add in transactions.AddBuffer.Values)
            {
                _features.Add(add);
                result.TotalSuccessCount++;
            }
            Write(ShapePathFilename, _shapeType, _fields, _features);
            for (var i = 0; i < _features.Count; i++) _features[i].Id = (i + 1).ToString(CultureInfo.InvariantCulture);
            return result;
        }

        internal static void Write(string path, ShapeType shapeType, DbfField[] fields, IEnumerable<Feature> features)
        {
            using (var writer = Shapefile.OpenWrite(path, new ShapefileWriterOptions(shapeType, fields)))
            {
                foreach (var f in features)
                {
                    var attributes = new AttributesTable();
                    foreach (var field in fields)
                    {
                        string v;
                        f.ColumnValues.TryGetValue(field.Name, out v);
                        attributes.Add(field.Name, Value(field, v));
                    }
                    writer.Write(new NetTopologySuite.Features.Feature(f.GetShape().ToGeometry(), attributes));
                }
            }
        }

        private static object Value(DbfField field, string v)
        {
            if (string.IsNullOrEmpty(v)) return null;
            if (field is DbfCharacterField) return v.Length > field.Length ? v.Substring(0, field.Length) : v;
            if (field is DbfLogicalField) return v == "T" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (field is DbfDateField) return DateTime.ParseExact(v, "yyyyMMdd", CultureInfo.InvariantCulture);
            double d;
            if (!double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return null;
            if (field is DbfNumericInt32Field) return (int)d;
            if (field is DbfNumericInt64Field) return (long)d;
            if (field is DbfNumericDecimalField) return (decimal)d;
            if (field is DbfFloatField) return (float)d;
            return d;
        }
    }

    public partial class ShapeFileFeatureLayer : FeatureLayer
    {
        public ShapeFileFeatureLayer(string shapePathFilename) : this(shapePathFilename, GeoFileReadWriteMode.Read) { }

        public ShapeFileFeatureLayer(string shapePathFilename, GeoFileReadWriteMode readWriteMode)
        {
            FeatureSource = new ShapeFileFeatureSource(shapePathFilename, readWriteMode);
        }

        public new ShapeFileFeatureSource FeatureSource
        {
            get { return (ShapeFileFeatureSource)base.FeatureSource; }
            set { base.FeatureSource = value; }
        }

        public string ShapePathFilename { get { return FeatureSource.ShapePathFilename; } set { FeatureSource.ShapePathFilename = value; } }
        public bool RequireIndex { get { return FeatureSource.RequireIndex; } set { FeatureSource.RequireIndex = value; } }

        public ShapeFileType GetShapeFileType() { return FeatureSource.GetShapeFileType(); }

        /// <summary>Writes an empty shape file (shp, shx, dbf) with the given columns.</summary>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns)
        {
            var dir = Path.GetDirectoryName(pathFilename);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            ShapeFileFeatureSource.Write(pathFilename, (ShapeType)(int)shapeType, databaseColumns.Select(c => c.ToField()).ToArray(), new Feature[0]);
        }
    }
}
