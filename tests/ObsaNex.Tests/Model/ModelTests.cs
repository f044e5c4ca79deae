/*
 * Exercises the core model against files written to a per-test temporary folder: dictionaries read
 * from the XML .afs and the text .fdi formats and saved back, per-type attribute rules, a survey
 * project built from a dictionary and reloaded, a geoid grid, the projection chain and the product
 * key check. xUnit builds a new instance for every test, so each test gets its own folder. Dispose
 * undoes the process-wide state the tests change, which is the thread culture and the static grid
 * file path. The projection tests share ProjectionManager's static table, which LoadProjections
 * fills once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MapSuite.Projection.Custom;
using ObsaNex.Core;
using ObsaNex.Core.AltitudeGrid;
using ObsaNex.Core.Projection;
using ObsaNex.file.agi;
using ObsaNex.file.fdi;
using ThinkGeo.MapSuite.Shapes;
using Xunit;

namespace ObsaNex.Tests.Model
{
    /// <summary>Dictionaries, projects, attribute rules, heights, projections and the licence check (src/file, src/Core, src/MapSuite).</summary>
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// A fresh folder under the system temp path, named with a GUID so tests running side by
        /// side don't share files; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obsanex-model-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Captured when the instance is built, so Dispose can put back the culture after tests
        /// switch to fr-FR, de-DE or the invariant culture.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            // GridsFile is static. The projection test points it at a grid of its own, and this
            // sets it back to the fixed device path before the folder holding that grid is
            // deleted, so later Lambert projections don't look for the temporary file.
            LambertGrid_Projection.GridsFile = "/mnt/sdcard/ObsaNex/Grids/gr3df97a.txt";
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Returns the full path of the file it wrote. Without an encoding it writes UTF-8 with no
        /// byte order mark; the .fdi and .mnt tests pass ISO-8859-1 so that accented letters are
        /// single bytes.
        /// </summary>
        private string Write(string name, string text, Encoding encoding = null)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
            return path;
        }

        /// <summary>
        /// Fields that every attribute element of the sample dictionary shares, so each line below
        /// spells out only its name, type and type-specific settings.
        /// </summary>
        private const string Attr = "UseColorIfNull=\"False\" ColorIfNull=\"0;0;0\" mandatory=\"normal\" visible=\"normal\" textcolor=\"0;0;0\"";

        /// <summary>
        /// Three layers, one of each geometry. Arbre carries one attribute of every simple type,
        /// Haie has a buffer and no attributes, and Parcelle has a numeric attribute with no max,
        /// which AttributeRulesPerType relies on.
        /// </summary>
        private const string Afs = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<afs name=\"Demo\" description=\"Demo dictionary\" TrackLog=\"3\"><layers>\n" +
            "<layer name=\"Arbre\" type=\"point\" description=\"Arbres\"><color>0;128;0</color><autosave>5</autosave><geosymbol font=\"ObsaNex\" symbol=\"101\" enabled=\"True\" /><attributes>\n" +
            "<attribute name=\"Name\" description=\"Nom\" " + Attr + " type=\"text\" maxlenght=\"5\" default=\"A\" />\n" +
            "<attribute name=\"Hauteur\" description=\"m\" " + Attr + " type=\"numeric\" nbdigits=\"1\" min=\"0\" max=\"50.5\" default=\"2\" increment=\"0\" />\n" +
            "<attribute name=\"Espece\" description=\"\" " + Attr + " type=\"menu\" default=\"hetre\" checkable=\"False\"><values><value code=\"CH\">Chene</value><value code=\"HE\">Hetre</value><value>Autre</value></values></attribute>\n" +
            "<attribute name=\"DateObs\" description=\"\" " + Attr + " type=\"date\" auto=\"True\" format=\"dmy\" />\n" +
            "<attribute name=\"HeureObs\" description=\"\" " + Attr + " type=\"time\" auto=\"False\" format=\"12\" />\n" +
            "<attribute name=\"Photo\" description=\"\" " + Attr + " type=\"filename\" /></attributes></layer>\n" +
            "<layer name=\"Haie\" type=\"line\" description=\"Haies\"><color>0;0;255</color><autosave>0</autosave><buffer>2.5</buffer></layer>\n" +
            "<layer name=\"Parcelle\" type=\"area\" description=\"Parcelles\"><color>255;165;0</color><autosave>0</autosave><attributes>\n" +
            "<attribute name=\"Surface\" description=\"m2\" " + Attr + " type=\"numeric\" nbdigits=\"2\" min=\"0\" /></attributes></layer>\n" +
            "</layers></afs>";

        /// <summary>
        /// Checks what both file formats must agree on. The lower- and upper-case names show that
        /// lookups by class and attribute name ignore case. The menu value written with no code
        /// comes back with an empty code, so it reads 'Autre/'.
        /// </summary>
        private static void CheckDemo(fdiDicco d)
        {
            Assert.Equal("Demo", d.Name);
            Assert.Equal(new[] { ClassType.Point, ClassType.Ligne, ClassType.Surface }, d.Classes.Select(c => c.Type));
            Assert.Equal(5, d.GetClassByName("arbre").AutoSave);
            Assert.Equal(System.Drawing.Color.FromArgb(0, 128, 0).ToArgb(), d.Classes[0].DefaultColor.ToArgb());
            var menu = (fdiAttribute_Menu)d.GetAttributeByNames("ARBRE", "espece");
            Assert.Equal(new[] { "Chene/CH", "Hetre/HE", "Autre/" }, menu.Items.Select(i => i.Item + "/" + i.Code));
            Assert.IsType<fdiAttribute_Numeric>(d.GetAttributeByNames("Parcelle", "Surface"));
        }

        [Fact]
        public void DictionaryLoadsFromAfsAndFdiAndSavesBack()
        {
            // A French device: the buffer must not depend on the culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            // Loaded under fr-FR, where the decimal separator is a comma, so reading the buffer as
            // 2.5 proves the parser doesn't follow the current culture.
            var afs = fdiDicco.Load(Write("demo.afs", Afs));
            CheckDemo(afs);
            Assert.Equal(3, afs.TrackLog);
            Assert.Equal(2.5f, ((fdiClass_Line)afs.Classes[1]).Buffer);
            // The geosymbol's numeric symbol comes back as the character with that code, so 101
            // gives 'e'.
            Assert.Equal('e', ((fdiClass_Point)afs.Classes[0]).Symbole.Symbol);
            Assert.False(((fdiClass_Point)afs.Classes[0]).Symbole.UseDefault);

            // Saved where it was loaded from, then read back.
            afs.Save(false);
            // Save(false) writes the .afs back to FilePath, so reading that same path again must
            // give the same dictionary.
            var again = fdiDicco.Load(afs.FilePath);
            CheckDemo(again);
            Assert.Equal(2.5f, ((fdiClass_Line)again.Classes[1]).Buffer);

            // A file attribute's description with a quote and a comma still reads back from the .fdi, colour included.
            var photo = afs.GetAttributeByNames("Arbre", "Photo");
            (photo.Description, photo.DefaultTextColor) = ("Vue \"avant, après\"", System.Drawing.Color.Red);
            // Save(true) writes an .fdi beside the .afs. In that format the quotes are dropped and
            // the comma becomes a space, so the description comes back with two spaces between its
            // words, while the text colour keeps red's 255.
            afs.Save(true);
            var photoBack = fdiDicco.Load(Path.ChangeExtension(afs.FilePath, ".fdi")).GetAttributeByNames("Arbre", "Photo");
            Assert.Equal(("Vue avant  après", 255), (photoBack.Description, (int)photoBack.DefaultTextColor.R));

            // The same dictionary in the indented text format: a header line, one line per class,
            // attribute lines indented under it and menu values indented further with a code in
            // brackets. The blank line after Haie doesn't end parsing, since Parcelle is still
            // read.
            var fdi = fdiDicco.Load(Write("demo.fdi",
                "\"Demo\", Dictionary, \"Demo dictionary\", tracelog=0\n" +
                "\"Arbre\", point, \"Arbres isolés\", color: 0;128;0, autosave: 5\n" +
                "   \"Name\", text, 80, normal, \"Nom\", normal, \"\", , color: 0;0;0\n" +
                "   \"Espece\", menu, required, \"Essence\", normal, \"Chene\", color: 0;0;0\n" +
                "      \"Chene\",[CH]\n      \"Hetre\",[HE]\n      \"Autre\"\n" +
                "\"Haie\", line, \"Haies\", color: 0;0;255\n\n" +
                "\"Parcelle\", area, \"Parcelles\", color: 255;165;0\n" +
                "   \"Surface\", numeric, 2, 0, 100000, 0, normal, \"m2\", normal, 0, color: 0;0;0\n",
                Encoding.GetEncoding("ISO-8859-1")));
            CheckDemo(fdi);
            // Passes only if the loader decodes the file's single-byte é correctly.
            Assert.Equal("Arbres isolés", fdi.Classes[0].Description);
            Assert.Equal(mandatoryEnum.Required, fdi.GetAttributeByNames("Arbre", "Espece").Option);

            // An unknown layer type fails the whole load with ApplicationException rather than
            // skipping that layer.
            Assert.Throws<ApplicationException>(() => fdiDicco.Load(Write("bad.afs", Afs.Replace("type=\"area\"", "type=\"volume\""))));
        }

        [Fact]
        public void AttributeRulesPerType()
        {
            var d = fdiDicco.Load(Write("demo.afs", Afs));
            var text = (fdiAttribute_Text)d.GetAttributeByNames("Arbre", "Name");
            Assert.Equal(5, text.MaxLength);
            Assert.Equal("A", text.DefaultValue);

            var num = (fdiAttribute_Numeric)d.GetAttributeByNames("Arbre", "Hauteur");
            Assert.Equal((0m, 50.5m, 1, 2m), (num.Min, num.Max, num.NbDigit, num.Default));
            // A numeric attribute without max gets 0, not the default 1000.
            Assert.Equal(0m, ((fdiAttribute_Numeric)d.GetAttributeByNames("Parcelle", "Surface")).Max);

            var menu = (fdiAttribute_Menu)d.GetAttributeByNames("Arbre", "Espece");
            // The default is written 'hetre' in lower case and still selects the item Hetre, whose
            // code is HE.
            Assert.Equal("HE", menu.Default.Code);

            // Dates are written in the attribute's format whatever the device culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var date = (fdiAttribute_Date)d.GetAttributeByNames("Arbre", "DateObs");
            // de-DE writes short dates with dots, yet the dmy format gives day, month and
            // four-digit year separated by slashes.
            Assert.Equal("01/05/2024", date.FormatDate(new DateTime(2024, 5, 1)));
            Assert.Equal(new DateTime(2024, 5, 1), date.ParseDate("01/05/2024"));
            // A year-first string doesn't fit the dmy pattern, so it throws FormatException
            // instead of being reinterpreted.
            Assert.Throws<FormatException>(() => date.ParseDate("2024/05/01"));

            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var time = (fdiAttribute_Time)d.GetAttributeByNames("Arbre", "HeureObs");
            Assert.Equal(TimeEnum.H_12, time.Format);
            var afternoon = new DateTime(2024, 5, 1, 14, 30, 0);
            // Formatting in 12-hour form and parsing the result back keeps the afternoon: 14:30
            // must return hour 14, not 2.
            Assert.Equal(14, time.ParseTime(time.FormatTime(afternoon)).Hour);
            time.Format = TimeEnum.H_24;
            Assert.Equal("14:30", time.FormatTime(afternoon));

            // Names are cut to the 10 characters of a DBF column.
            Assert.Equal("Abcdefghij", new fdiAttribute_Text { Name = "Abcdefghijkl" }.Name);
            // The Replace matches only the DateObs element, the one whose shared fields run
            // straight into type="date". An unknown mandatory value there fails the whole load.
            Assert.Throws<ApplicationException>(() => fdiDicco.Load(Write("bad.afs", Afs.Replace("mandatory=\"normal\" visible=\"normal\" textcolor=\"0;0;0\" type=\"date\"", "mandatory=\"maybe\" visible=\"normal\" textcolor=\"0;0;0\" type=\"date\""))));
        }

        [Fact]
        public void ProjectCreatedFromDictionarySavesAndLoadsBack()
        {
            var dico = fdiDicco.Load(Write("demo.afs", Afs));
            var path = Path.Combine(_dir, "Chantier.agi");
            var agi = new AgiDocument { name = "Chantier", fileName = path, dicName = "demo.afs", software = "AA", version = "1.0" };
            // A class already present (other case) gets the dictionary's columns.
            agi.ListClass.Add(new agiClass("arbre", GsiShapeType.Point));
            // Looking up "Arbre" finds the class added as "arbre". It now holds the dictionary
            // class's six attributes as columns: Name, Hauteur, Espece, DateObs, HeureObs and
            // Photo.
            agi.CreateEmptyLayerAndColumns(dico);
            Assert.Equal(6, agi.GetAgiClassByClassName("Arbre").ListColumn.Count);

            var point = new agiEntity(new ao_point()) { classe = "Arbre", type = GsiShapeType.Point, AntennaHeight = "2" };
            point.objGeo.addSommet(new agiPoint(2.35, 48.85, 35.2f) { date = "2024-05-01", time = "10:15:00", Sat = 12, PrecisionH = 0.02f });
            point.objGeo.addSommet(new agiPoint(2.36, 48.86, 36.2f) { date = "2024-05-01", time = "10:15:01", Sat = 10 });
            point.Attrib["Name"] = "Arbre 1";
            point.Attrib["Hauteur"] = "12.5";
            point.Attrib["Espece"] = "Chene";
            var line = new agiEntity(new ao_polyline()) { classe = "Haie", type = GsiShapeType.Ligne };
            line.objGeo.addSommet(new agiPoint(2.353, 48.857, 35f) { date = "2024-05-01", time = "10:20:00" });
            line.objGeo.addSommet(new agiPoint(2.3535, 48.8572, 35f) { date = "2024-05-01", time = "10:20:30" });
            // Haie has no attributes in the dictionary, yet this value is saved and is still there
            // after AddMissingAttributes below.
            line.Attrib["Name"] = "Haie 1";
            // The class name is in lower case on purpose. The first and last corners are the same
            // point, and all four vertices are kept.
            var area = new agiEntity(new ao_polygon()) { classe = "parcelle", type = GsiShapeType.Surface };
            foreach (var xy in new[] { (2.354, 48.858), (2.355, 48.858), (2.355, 48.859), (2.354, 48.858) })
                area.objGeo.addSommet(new agiPoint(xy.Item1, xy.Item2) { date = "2024-05-01", time = "10:30:00" });
            area.Attrib["Surface"] = "55.5";
            // Added in reverse order. Their first vertices are at 10:30, 10:20 and 10:15, so the
            // saved order is point, line, area.
            agi.entities.AddRange(new[] { area, line, point });
            agi.Save();
            // The second save finds the file written by the first, so by now a .bak copy must
            // exist.
            agi.Save();
            Assert.True(File.Exists(Path.ChangeExtension(path, ".bak")));

            string err;
            var back = AgiDocument.Load(path, out err);
            // A good load leaves err as an empty string.
            Assert.Equal("", err);
            Assert.Equal(("Chantier", "demo.afs", "AA"), (back.name, back.dicName, back.software));
            // Saved by date of the first vertex.
            Assert.Equal(new[] { "Arbre", "Haie", "parcelle" }, back.entities.Select(e => e.classe));
            // The types read back as POINT, ARC and Polygone, not as the Point, Ligne and Surface
            // values they were created with.
            Assert.Equal(new[] { GsiShapeType.POINT, GsiShapeType.ARC, GsiShapeType.Polygone }, back.entities.Select(e => e.type));
            var p = back.entities[0];
            // A point measured twice is placed at the mean of its vertices: x is (2.35 + 2.36) / 2
            // = 2.355 and the height is (35.2 + 36.2) / 2 = 35.7.
            Assert.Equal(2.355, p.objGeo.MoyenneDesSommets.x, 9);
            Assert.Equal(35.7f, p.objGeo.MoyenneDesSommets.z_hae, 3);
            Assert.Equal((0.02f, 12, "2"), (p.objGeo.getSommetAt(0).PrecisionH, p.objGeo.getSommetAt(0).Sat, p.AntennaHeight));
            Assert.Equal("12.5", p.Attrib["Hauteur"]);
            Assert.Equal(new[] { 2.353, 2.3535 }, back.entities[1].objGeo.ListeDesSommets.Cast<agiPoint>().Select(v => v.x));
            Assert.Equal(4, back.entities[2].objGeo.getNbSommet());
            Assert.Equal("55.5", back.entities[2].Attrib["Surface"]);

            // Attributes of the dictionary missing from an entity are added, whatever the case of its class.
            back.AddMissingAttributes(dico);
            // Written this way so that a failure reports 'missing' instead of a bare false;
            // Surface was saved, so it must still be present.
            Assert.Equal("", back.entities[2].Attrib.ContainsKey("Surface") ? "" : "missing");
            Assert.True(back.entities[1].Attrib.ContainsKey("Name"));
            back.entities[2].Attrib.Remove("Surface");
            back.AddMissingAttributes(dico);
            // Once removed, Surface is added back with an empty value, even though this entity's
            // class is spelled 'parcelle'.
            Assert.Equal("", back.entities[2].Attrib["Surface"]);

            // Vertex order is 1-based.
            back.entities[1].objGeo.FeatureId = 7;
            // Removes the first vertex of the Haie entity whose FeatureId is 7, which leaves
            // 2.3535 at position 0.
            back.RemovePointByFeatureIdOrder("Haie", 7, 1);
            Assert.Equal(2.3535, back.entities[1].objGeo.getSommetAt(0).x);
            // A vertex is removed by the 0-based position it is read by.
            var ring = back.entities[2].objGeo;
            var second = ring.getSommetAt(1);
            ring.removeSommetAt(0);
            Assert.Same(second, ring.getSommetAt(0));

            // A vertex's UTC time seen in another time zone.
            var utcPlus3 = TimeZoneInfo.CreateCustomTimeZone("UTC+3", TimeSpan.FromHours(3), "UTC+3", "UTC+3");
            // The first vertex was taken at 10:15 UTC, so UTC+3 shows it at 13:15.
            Assert.Equal(new DateTime(2024, 5, 1, 13, 15, 0), p.objGeo.getSommetAt(0).getLocalDateTime(utcPlus3));

            // A well-formed XML file whose root isn't a project gives null and a fixed French
            // message, not an exception.
            Assert.Null(AgiDocument.Load(Write("bad.agi", "<?xml version=\"1.0\"?><other/>"), out err));
            Assert.Equal("fichier agi illisible", err);
        }

        /// <summary>The app's shipped Projections.txt (from the output's Assets, else from the source tree).</summary>
        private static void LoadProjections([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            // ProjectionManager is static and shared by every test in the process, so the file is
            // loaded only once.
            if (ProjectionManager.Projections.Count > 0) return;
            var file = Path.Combine(AppContext.BaseDirectory, "Assets", "Projections.txt");
            if (!File.Exists(file))
                file = Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "ObsaNex", "src", "Droid", "Assets", "Projections.txt");
            ProjectionManager.Load(file);
        }

        [Fact]
        public void GeoidGridTurnsEllipsoidHeightIntoSeaLevelAndBack()
        {
            LoadProjections();
            var wgs = ProjectionManager.ProjectionStyleWgs84;
            // 3 x 3 nodes over 2..3 E, 48..49 N; read order 1: x outer, y inner from the south.
            var grid = new MntGrid(Write("test.mnt", "2.0  3.0 48.0 49.0 0.5 0.5 1 0 1 0 0 Geoide géométrique pour Test\n" +
                                                     "40 41 42\n43 44 45\n46 47 48\n", Encoding.GetEncoding("ISO-8859-1")));
            // At 2.25 E on the 48 N edge, the point lies halfway between node 40 (at 2.0 E) and
            // node 43 (at 2.5 E). That gives 41.5, so an ellipsoid height of 100 m becomes 58.5 m.
            Assert.Equal(41.5, 100 - grid.GetGridHae2Msl(2.25, 48.0, 100, 0, 0, wgs), 4);
            // Converting with the same values both ways returns the starting 100 m.
            Assert.Equal(100, grid.GetGridMsl2Hae(2.25, 48.0, grid.GetGridHae2Msl(2.25, 48.0, 100, 0, 0.5, wgs), 0.5, wgs), 4);
            // The same place given in Lambert 93.
            var l93 = ProjectionManager.ProjectionStyleLambert93;
            var v = ProjectionManager.GetProjectionFromWGS84(l93).ConvertToExternalProjection(2.75, 48.75);
            // 2.75 E, 48.75 N is the middle of the cell whose nodes are 44, 45, 47 and 48, and
            // their mean is 46. The l93 argument tells the grid that the coordinates are in
            // Lambert 93.
            Assert.Equal(100 - 46, grid.GetGridHae2Msl(v.X, v.Y, 100, 0, 0, l93), 3);
            // On the north-east corner, and outside the grid.
            Assert.Equal(52, grid.GetGridHae2Msl(3.0, 49.0, 100, 0, 0, wgs), 4);
            // Outside the grid, the height is returned unchanged.
            Assert.Equal(100, grid.GetGridHae2Msl(4.0, 48.5, 100, 0, 0, wgs));
            // A NaN height comes back as NaN.
            Assert.True(double.IsNaN(grid.GetGridHae2Msl(2.5, 48.5, double.NaN, 0, 0, wgs)));
            // Two values where the header calls for nine make the constructor throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => new MntGrid(Write("bad.mnt", "2 3 48 49 0.5 0.5 1 0 1 0 0 X\n40 41\n")));
        }

        [Fact]
        public void ProjectionsRoundTripThroughLambert93AndOldLambertZones()
        {
            LoadProjections();
            var wgs = ProjectionManager.ProjectionStyleWgs84;
            var l93 = ProjectionManager.ProjectionStyleLambert93;
            var l2e = ProjectionManager.DeserializeOrDefault("EPSG:27572", null);
            // From WGS 84 to itself there is nothing to apply, so the result is null.
            Assert.Null(ProjectionManager.GetProjectionToWGS84(wgs));

            // Lambert 93 origin: 3 E, 46.5 N.
            var toL93 = ProjectionManager.GetProjectionFromWGS84(l93);
            // The projection's origin lands on its false easting and false northing.
            var o = toL93.ConvertToExternalProjection(3, 46.5);
            Assert.Equal(700000, o.X, 0.01);
            Assert.Equal(6600000, o.Y, 0.01);
            // The inverse of a known point, checked to six decimal places of a degree.
            var w = toL93.ConvertToInternalProjection(648237.30, 6862271.69);
            Assert.Equal(2.2945, w.X, 6);
            Assert.Equal(48.8584, w.Y, 6);

            // The old zones go through the NTF grid projection.
            var toL2e = ProjectionManager.GetProjection(wgs, l2e);
            Assert.IsType<LambertGrid_Projection>(toL2e);
            var e = toL2e.ConvertToExternalProjection(2.2945, 48.8584);
            // Forward then inverse must come back to the start within eight decimal places.
            var back = toL2e.ConvertToInternalProjection(e.X, e.Y);
            Assert.Equal(2.2945, back.X, 8);
            Assert.Equal(48.8584, back.Y, 8);
            // Going from the old zone straight to Lambert 93 must reach, within 5 cm, the same
            // point that the direct WGS 84 conversion checked above gave.
            var viaL93 = ProjectionManager.GetProjection(l2e, l93).ConvertToExternalProjection(e.X, e.Y);
            Assert.Equal(648237.30, viaL93.X, 0.05);
            Assert.Equal(6862271.69, viaL93.Y, 0.05);

            // Known NTF values: the zone II origin, and IGN's Lambert I example (8.3372291 E, 50 N).
            const string ntf = "+proj=longlat +a=6378249.2 +b=6356515 +towgs84=-168,-60,320,0,0,0,0 +no_defs";
            // Built by hand from the NTF ellipsoid and its mean shift; each projection is opened
            // before it converts.
            var zone2 = new LambertGrid_Projection(ntf, LambertEnum.LambertIIe);
            zone2.Open();
            var origin = zone2.ConvertToExternalProjection(2.337229167, 46.8);
            Assert.Equal(600000, origin.X, 0.01);
            Assert.Equal(2200000, origin.Y, 0.01);
            var zone1 = new LambertGrid_Projection(ntf, LambertEnum.LambertI);
            zone1.Open();
            // The example is given in radians, so each value is turned into degrees before the
            // call.
            var alg = zone1.ConvertToExternalProjection(0.145512099 * 180 / Math.PI, 0.872664626 * 180 / Math.PI);
            Assert.Equal(1029705.08, alg.X, 0.01);
            Assert.Equal(272723.85, alg.Y, 0.01);

            // With the NTF grid present, its translations replace the mean one (here 10 m more on X).
            var lines = new StringBuilder("GR3D  002024 024 20370201\nGR3D1   -5.5000  10.0000  41.0000  52.0000    .1000    .1000\n");
            for (var lon = 2.0; lon < 2.65; lon += 0.1)
                for (var lat = 48.6; lat < 49.05; lat += 0.1)
                    lines.AppendFormat(CultureInfo.InvariantCulture, "{0:0.000000000} {1:0.000000000} -158.000 -60.000 320.000 99 -0158\n", lon, lat);
            // Set only after the earlier conversions, so those still used the mean shift; Dispose
            // puts the path back.
            LambertGrid_Projection.GridsFile = Write("gr3df97a.txt", lines.ToString());
            // Fetched again after GridsFile is set; the shift checked below shows that this
            // projection uses the grid.
            var withGrid = ProjectionManager.GetProjection(wgs, l2e);
            var g = withGrid.ConvertToExternalProjection(2.2945, 48.8584);
            var shift = Math.Sqrt(Math.Pow(g.X - e.X, 2) + Math.Pow(g.Y - e.Y, 2));
            // Changing the X translation by 10 m must move the projected point by between 5 and
            // 10.5 m.
            Assert.InRange(shift, 5, 10.5);
            var gBack = withGrid.ConvertToInternalProjection(g.X, g.Y);
            // The inverse through the grid still returns to the start within seven decimal places.
            Assert.Equal(2.2945, gBack.X, 7);
            Assert.Equal(48.8584, gBack.Y, 7);
        }

        [Fact]
        public void EmptyOrMalformedProductKeyUnlocksNothing()
        {
            const string device = "1a2b-3c4d-5e6f-7a8b";
            // None of these keys may give a positive result or turn on the pro features for this
            // device: an empty key, one with no dashes, single-digit groups, letters only, and a
            // first group of 5.
            foreach (var key in new[] { "", "ABCD", "1-2-3-4", "ABCDE-FGHIJ-KLMNO-PQRST", "5-0-0-0" })
            {
                Assert.True(LicenceHelper.AndroidSerialNumberOK(key, device) <= 0, key);
                Assert.False(LicenceHelper.AndroidPro(key, device), key);
            }
            // An empty key has no maintenance date, which comes back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, LicenceHelper.MaintenanceDate(""));
            // With an empty device serial, even a key of four dash-separated groups fails.
            Assert.True(LicenceHelper.AndroidSerialNumberOK("1-2-3-4", "") <= 0);
        }
    }
}
