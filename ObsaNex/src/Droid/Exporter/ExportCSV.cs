/*
 * Writes the project's entities to semicolon-separated text, either as one file per class inside
 * the target directory or as a single file beside it, depending on a setting. Proceed chooses the
 * mode and the file paths, writeHeader emits the optional header row, and write emits the data
 * rows for one class. Both build their columns from the same sequence of export settings, so the
 * header and the rows line up only while those two sequences stay in the same order. The fields
 * _itemID, _atLeastOne and _countClass carry state between these calls.
 */
using System;
using System.IO;

using ObsaNex.Core;
using ObsaNex.Core.Projection;

using ObsaNex.Droid.Activities;
using ObsaNex.file.agi;

using ThinkGeo.MapSuite.Shapes;
using GeographyUnit = ThinkGeo.MapSuite.GeographyUnit;

namespace ObsaNex.Droid.Exporter
{
    /// <summary>
    /// Export asset CSV.
    /// </summary>
    public class ExportCSV: ExportBase
    {
        /// <summary>
        /// The projection is handed to the base class, and write uses the Projette calls and
        /// ProjStyle from there, so X and Y are written in that projection.
        /// </summary>
        public ExportCSV(TELTEREXProjectionStyle projection) : base(projection) { }

        /// <summary>
        /// Row id that starts at 1 and is raised once per entity in write. It is never reset, so
        /// ids keep rising across classes, across the per-class files and across repeated Proceed
        /// calls on the same instance.
        /// </summary>
        int _itemID = 1;
        /// <summary>
        /// Set by write whenever a class has a matching entity, and read by Proceed to delete files
        /// without data rows. Only the per-class branch clears it before each class.
        /// </summary>
        bool _atLeastOne;
        /// <summary>
        /// Running count used to build default names; it restarts for each class.
        /// </summary>
        int _countClass;

        /// <summary>
        /// Proceeds the export
        /// </summary>
        /// <param name="directory">Directory.</param>
        public void Proceed(string directory)
        {
		
            // In per-class mode each class gets its own file, named after the class, inside the
            // directory, with its own header built from that class's columns.
            if (Global.getSetting_ExportCSV("ExportCSVFileByLayer"))
            {
                foreach (agiClass agiClass in ProjectControler.CurrentAgi.ListClass)
                {
                    string csv = Path.Combine(directory, agiClass.Name + ".csv");

                    // Cleared before each class so that the check below reflects only this class's
                    // rows.
                    _atLeastOne = false;
                    using (StreamWriter writer = new StreamWriter(csv))
                    {
                        writeHeader(agiClass, writer);
                        write(writer, agiClass);
                    }

                    // The header may already be written, so a class without entities would leave a
                    // file holding only a header; that file is removed instead.
                    if (!_atLeastOne)
                        File.Delete(csv);
                }
                // The return keeps the single-file branch below from also running.
                return;
            }

            // The single file sits beside the directory, not inside it: for directory
            // "/data/export" the path is "/data/export.csv".
            string csvFile = directory + ".csv";
            // The writers below open the file in append mode, so an old file must be removed first
            // or the new rows would follow its content.
            if (File.Exists(csvFile))
            {
                File.Delete(csvFile);
            }

            // Only the first class writes the header, so the attribute column names come from that
            // class alone, while rows of later classes append their own attribute values under
            // them.
            bool first = true;
            foreach (agiClass agiClass in ProjectControler.CurrentAgi.ListClass)
            {
                // A new appending writer is opened per class, and each is disposed, and thus
                // flushed, before the next one opens the same file.
                using (StreamWriter writer = new StreamWriter(csvFile, true))
                {
                    if (first)
                    {
                        first = false;
                        writeHeader(agiClass, writer);
                    }
                    write(writer, agiClass);
                }
            }

            // Checked once all classes are written: the file is kept when any class wrote a row.
            if (!_atLeastOne)
                File.Delete(csvFile);
        }

        /// <summary>
        /// Writes the rows of one class in entity order and returns nothing; the caller owns the
        /// writer. An entity belongs to the class when its classe string equals the class name.
        /// </summary>
        public void write(StreamWriter writer, agiClass agiClass)
        {
            // Reset on each call so that default names count from 1 within each class.
            _countClass = 0;
            foreach (var agiEntity in ProjectControler.CurrentAgi.entities)
            {
                if (agiEntity.classe != agiClass.Name) continue;

                _atLeastOne = true;
                _countClass += 1;
                // An empty or missing Name is replaced by class name and counter, for example
                // "Tree 3" for the third entity written.
                agiEntity.Attrib.TryGetValue("Name", out var Name);
                if (string.IsNullOrEmpty(Name))
                {
                    Name = agiClass.Name + " " + _countClass;
                }
                string Attribut = "";
                // Attribute values other than Name are joined in the order the Attrib collection
                // enumerates them. They are matched to header columns only by position, against
                // the order of the class's ListColumn.
                foreach (var kvp in agiEntity.Attrib)
                {
                    if (kvp.Key != "Name")
                        Attribut = Attribut + kvp.Value + ";";
                }
                // Drops the last separator, so "oak;12;" becomes "oak;12". An entity with no other
                // attributes keeps the empty string.
                if (!string.IsNullOrEmpty(Attribut))
                    Attribut = Attribut.Substring(0, Attribut.Length - 1);

                // A point entity gives one row, placed at its MoyenneDesSommets point.
                if (agiEntity.type == ObsaNex.Core.GsiShapeType.Point3D)
                {
                    agiPoint pt = agiEntity.objGeo.MoyenneDesSommets;

                    double x, y;
                    // Projette turns the stored x and y into the export projection's coordinates
                    // for the X and Y columns.
                    Projette(pt.x, pt.y, out x, out y);

                    string csvWrite = "";
				
                    // Each enabled field is followed by a separator, so when the attribute column
                    // is off the row ends in a trailing ';', as the header does.
                    if (Global.getSetting_ExportCSV(Global.Pref_ExportCSVID))
                        csvWrite += _itemID + ";";
				
                    if (Global.getSetting_ExportCSV("ExportCSVLayerName"))
                        csvWrite += agiClass.Name + ";";
				
                    if (Global.getSetting_ExportCSV("ExportCSVName"))
                        csvWrite += Name + ";";
				
                    // Degree units keep up to nine decimals and other units up to three; '#' drops
                    // trailing zeros, so 2.5 prints as "2.5" and 12.3456789 in metres as "12.346".
                    // The same unit test sets the precision of the Zmsl and Zhae heights. ToString
                    // uses the current culture, so the decimal mark can be a comma.
                    if (Global.getSetting_ExportCSV("ExportCSVX"))
                        csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? x.ToString("0.#########") : x.ToString("0.###")) + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVY"))
                        csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? y.ToString("0.#########") : y.ToString("0.###")) + ";";

                    // The Zmsl height comes from getMSL with the map's altitude grid and the WGS84
                    // style, and it is computed in whichever branch of the choice is taken.
                    if (Global.getSetting_ExportCSV("ExportCSVZmsl"))
                        csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? pt.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84).ToString("0.#########") : pt.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84).ToString("0.###")) + ";";

                    // Longitude, latitude, date, time and the precisions use their default string
                    // form, without the rounding applied to X, Y and the heights.
                    if (Global.getSetting_ExportCSV("ExportCSVLongitude"))
                        csvWrite += pt.Longitude + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVLatitude"))
                        csvWrite += pt.Latitude + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVZhae"))
                        csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? pt.z_hae.ToString("0.#########") : pt.z_hae.ToString("0.###")) + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVDate"))
                        csvWrite += pt.date + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVTime"))
                        csvWrite += pt.time + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVPrecisionH"))
                        csvWrite += pt.PrecisionH + ";";

                    if (Global.getSetting_ExportCSV("ExportCSVPrecisionV"))
                        csvWrite += pt.PrecisionV + ";";

                    // The attribute block comes last and adds no separator after itself.
                    if (Global.getSetting_ExportCSV("ExportCSVAttrObj"))
                        csvWrite += Attribut;
				
                    writer.WriteLine(csvWrite);
                }
                else
                {
                    // Lines and polygons give one row per vertex, with the same columns as a point
                    // row.
                    foreach (var pt in agiEntity.objGeo.ListeDesSommets)
                    {
                        // Every vertex row repeats the entity's id, name and attributes; only the
                        // position, heights, time stamps and precisions change from vertex to
                        // vertex.
                        double x, y;
                        Projette(pt.x, pt.y, out x, out y);

                        string csvWrite = "";
				
                        if (Global.getSetting_ExportCSV(Global.Pref_ExportCSVID))
                            csvWrite += _itemID + ";";
				
                        if (Global.getSetting_ExportCSV("ExportCSVLayerName"))
                            csvWrite += agiClass.Name + ";";
				
                        if (Global.getSetting_ExportCSV("ExportCSVName"))
                            csvWrite += Name + ";";
				
                        if (Global.getSetting_ExportCSV("ExportCSVX"))
                            csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? x.ToString("0.#########") : x.ToString("0.###")) + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVY"))
                            csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? y.ToString("0.#########") : y.ToString("0.###")) + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVZmsl"))
                            csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? pt.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84).ToString("0.#########") : pt.getMSL(MapActivity.TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84).ToString("0.###")) + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVLongitude"))
                            csvWrite += pt.Longitude + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVLatitude"))
                            csvWrite += pt.Latitude + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVZhae"))
                            csvWrite += ((ProjStyle.GetProjectionUnit() == GeographyUnit.DecimalDegree) ? pt.z_hae.ToString("0.#########") : pt.z_hae.ToString("0.###")) + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVDate"))
                            csvWrite += pt.date + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVTime"))
                            csvWrite += pt.time + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVPrecisionH"))
                            csvWrite += pt.PrecisionH + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVPrecisionV"))
                            csvWrite += pt.PrecisionV + ";";

                        if (Global.getSetting_ExportCSV("ExportCSVAttrObj"))
                            csvWrite += Attribut;
				
                        writer.WriteLine(csvWrite);

                    }
                }
                // Raised once per entity, after all of its rows: a polygon of 4 vertices with id 7
                // writes four rows with id 7, and the next entity gets 8. An entity with no
                // vertices writes no row yet still uses up an id.
                _itemID++;
            }
        }

        /// <summary>
        /// Writes at most one line: the column names in the same order as the fields in write,
        /// followed by the class's attribute column names. Nothing is written when the header
        /// setting is off.
        /// </summary>
        static void writeHeader(agiClass agiClass, StreamWriter writer)
        {
            string attr = "";

            // Name is left out because it has its own column. The remaining names are joined with
            // ';' and the last separator is trimmed, as in write.
            foreach (var agiAttr in agiClass.ListColumn)
            {
                if (agiAttr.name == "Name") continue;

                attr = attr + agiAttr.name + ";";
            }

            if (!string.IsNullOrEmpty(attr))
                attr = attr.Substring(0, attr.Length - 1);

            if (Global.getSetting_ExportCSV("ExportCSVHeader"))
            {
                if (Global.getSetting_ExportCSV(Global.Pref_ExportCSVID))
                    writer.Write("Id;");
			
                if (Global.getSetting_ExportCSV("ExportCSVLayerName"))
                    writer.Write("LayerName;");

                if (Global.getSetting_ExportCSV("ExportCSVName"))
                    writer.Write("Name;");

                if (Global.getSetting_ExportCSV("ExportCSVX"))
                    writer.Write("X;");

                if (Global.getSetting_ExportCSV("ExportCSVY"))
                    writer.Write("Y;");

                if (Global.getSetting_ExportCSV("ExportCSVZmsl"))
                    writer.Write("Zmsl;");

                if (Global.getSetting_ExportCSV("ExportCSVLongitude"))
                    writer.Write("Longitude;");

                if (Global.getSetting_ExportCSV("ExportCSVLatitude"))
                    writer.Write("Latitude;");

                if (Global.getSetting_ExportCSV("ExportCSVZhae"))
                    writer.Write("Zhae;");

                if (Global.getSetting_ExportCSV("ExportCSVDate"))
                    writer.Write("Date;");

                if (Global.getSetting_ExportCSV("ExportCSVTime"))
                    writer.Write("Time;");

                if (Global.getSetting_ExportCSV("ExportCSVPrecisionH"))
                    writer.Write("PrecisionH;");

                if (Global.getSetting_ExportCSV("ExportCSVPrecisionV"))
                    writer.Write("PrecisionV;");

                if (Global.getSetting_ExportCSV("ExportCSVAttrObj"))
                    writer.Write(attr);
			
                // Ends the header line; with every column turned off this still writes an empty
                // line.
                writer.Write(Environment.NewLine);
            }
        }
    }
}
