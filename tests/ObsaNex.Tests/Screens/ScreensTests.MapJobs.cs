using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Preferences;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>A6 drawing, A11 export and share, A15 layers and filters, A16 stake-out, A17 measuring: from the map's menu items and buttons.</summary>
    public partial class ScreensTests
    {
        // the handler a licence-gated menu item or button calls (the gate stays closed: no key)
        private string Gated(string id)
        {
            _output.Clear();
            Host.Run(() =>
            {
                var activity = Host.FrontActivity;
                var item = activity.OptionsMenu.FindItem(Host.IdOf(id));
                if (item != null) activity.OnOptionsItemSelected(item);
                else activity.FindViewById(Host.IdOf(id)).PerformClick();
            });
            Host.Idle();
            return string.Join("\n", _output);
        }

        private static void SetSetting(string key, bool value)
        {
            PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean(key, value).Commit();
        }

        // a project with one point placed by its Lambert 93 position
        private static readonly string[] ProjectWithAPoint = { "menu miCreateProject", "text editTextProjectName site3", "click btnCreateProject",
            "click btnStart", "item classListView 0", "menu menugpsmanuel", "text editTextLongitude 700000", "text editTextLatitude 6600000",
            "text textelevation 100", "click boutonSaveDeport" };

        // a user background, picked in the file browser the gated menu item opens
        private string OpenBackground(string file)
        {
            Gated("miUserDefinedBackGround");
            var list = Do("screen");
            var row = list.Split('\n').Where(l => l.StartsWith("  item ")).ToList().FindIndex(l => l.Contains(Path.GetFileName(file) + " |"));
            return Do("item android:list " + row, "menu action_ok");
        }

        // a project whose dictionary has a day-first date attribute; tree A (with a photo) seen 20 July, B 10 June
        private string OpenTrees()
        {
            const string attr = "UseColorIfNull=\"False\" ColorIfNull=\"0;0;0\" mandatory=\"normal\" visible=\"normal\" textcolor=\"0;0;0\"";
            File.WriteAllText(Path.Combine(AppFolder, "Dico", "obs.afs"), "<afs name=\"Obs\" description=\"\" TrackLog=\"0\"><layers>" +
                "<layer name=\"Arbre\" type=\"point\" description=\"\"><color>0;128;0</color><autosave>0</autosave><attributes>" +
                "<attribute name=\"Name\" description=\"\" " + attr + " type=\"text\" maxlenght=\"20\" default=\"\" />" +
                "<attribute name=\"Vu\" description=\"\" " + attr + " type=\"date\" auto=\"False\" format=\"dmy\" />" +
                "<attribute name=\"Photo\" description=\"\" " + attr + " type=\"filename\" /></attributes></layer></layers></afs>");
            string Tree(string name, string x, string y, string seen, string photo) => "<entity type=\"point\" class=\"Arbre\"><data><point x=\"" + x + "\" y=\"" + y
                + "\" z=\"100\" /></data><attrib name=\"Name\" value=\"" + name + "\" type=\"text\" /><attrib name=\"Vu\" value=\"" + seen
                + "\" type=\"date\" /><attrib name=\"Photo\" value=\"" + photo + "\" type=\"file\" /></entity>";
            File.WriteAllText(Path.Combine(AppFolder, "Projets", "obs.agi"), "<document name=\"obs\"><dictionary fileName=\"obs.afs\" />"
                + Tree("A", "3.0", "46.5", "20/07/2024", "a.jpg") + Tree("B", "3.001", "46.501", "10/06/2024", "") + "</document>");
            return Do("menu miOpenProject", "item android:list 0");
        }

        [Fact]
        public void LayerFilters_ADateFilterReadsTheAttributesFormat_AndTheFileBoxSaysWhatItKeeps()
        {
            OpenTrees();
            Gated("fabManageLayers");

            var dialog = Do("click layerListView[0]/filter", "click btnAddFilter", "item spinnerAttrib 2", "screen");
            Assert.Contains("CheckBox \"No file\" [checked]", dialog);
            var screen = Do("item spinnerAttrib 1", "item Spinner#1 0", "text DatePicker#0 2024-06-01", "screen", "click btnAddAttriFiltrDial", "back", "screen");
            Assert.Contains("view: DatePicker#0 DatePicker 2024-06-01", screen);

            // seen after 1 June: both trees (10/06 is 10 June)
            Assert.Contains("2 of 2 objects", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void MeasureDistance_ChosenAgainEndsMeasuring_AndTapsShowPopupsAgain()
        {
            OpenTrees();

            var screen = Do("menu miMeasure", "tap mapView 3.0 46.5", "tap mapView 3.001 46.501", "menu miMeasure", "tap mapView 3.0 46.5", "screen");

            Assert.Contains("toast: 134.99 m", screen);
            Assert.Contains("layer Marks/Measure: visible, 0 features shown", screen);
            Assert.Contains("popup: Arbre | Name: A", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void DrawSurface_SavedWithTwoVertices_TheDialogAsksToContinue()
        {
            var screen = Do("menu miCreateProject", "text editTextProjectName site4", "click btnCreateProject", "click btnStart", "item classListView 2",
                "menu menudraw", "tap mapView 3.0 46.5", "tap mapView 3.001 46.501", "click btnSave");

            Assert.Contains("dialog: End of surface | Not enough vertices for a surface. | positive=Continue, neutral=Quit", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ExportAndShare_Uncompressed_WithOneCsvPerLayer_SharesTheCsvAndTheGeoJson()
        {
            Do(ProjectWithAPoint);
            // typed X 700000, Y 6600000: the origin of Lambert 93
            Assert.Contains("x=\"3\" y=\"46.5\"", File.ReadAllText(Path.Combine(AppFolder, "Projets", "site3.agi")));
            SetSetting("ExportEtPartageCsv", true);
            SetSetting("ExportEtPartageGeoJson", true);

            Gated("miCreateProjectAndAnnexes");
            var screen = Do("check ExportCSVFileByLayer true", "click btnExportCSV");

            var share = screen.Split('\n').Single(l => l.StartsWith("intent: "));
            Assert.Contains("ExportAndShare/site3/Point.csv", share);
            Assert.Contains("ExportAndShare/site3/Point.geojson", share);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void UserBackground_AShapefileIsInTheLayerList_AndATextColumnFilterHidesTheOthers()
        {
            var shp = Path.Combine(AppFolder, "bornes.shp");
            ShapeFileFeatureLayer.CreateShapeFile(ShapeFileType.Point, shp, new[] { new DbfColumn("Nom", DbfColumnType.String, 10, 0) });
            var layer = new ShapeFileFeatureLayer(shp, GeoFileReadWriteMode.ReadWrite);
            layer.Open();
            layer.EditTools.BeginTransaction();
            layer.EditTools.Add(new PointShape(700000, 6600000), new Dictionary<string, string> { ["Nom"] = "B1" });
            layer.EditTools.Add(new PointShape(700100, 6600100), new Dictionary<string, string> { ["Nom"] = "B2" });
            layer.EditTools.CommitTransaction();
            layer.Close();

            OpenBackground(shp);
            Gated("fabManageLayers");
            Assert.Contains("item 0: Filter | bornes.shp | No filter", Do("screen"));

            // Nom equal to B1
            var screen = Do("click layerListView[0]/filter", "click btnAddFilter", "item spinnerAttrib 0", "item Spinner#1 0", "text EditText#0 B1",
                "click btnAddAttriFiltrDial", "back", "back", "screen");
            Assert.Contains("bornes.shp: visible, 1 features shown", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void StakeOut_NextPoint_TheCompassGivesTheBearingAndTheHeightToTheCsvsZ()
        {
            Host.Close();
            File.WriteAllText(Path.Combine(_temp, "fix.txt"), "46.5 3.0 250 0.5 satellites=9 diffStatus=2\n");
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", Path.Combine(_temp, "fix.txt"));
            Host.Launch(Assembly.Load("ObsaNex"));
            var csv = Path.Combine(AppFolder, "implantation.csv");
            // 100 m east and 100 m north of the fix (Lambert 93 grid north is true north on its central meridian)
            File.WriteAllText(csv, "Nom;X;Y;Z\nP1;700100;6600100;262.5\n");

            OpenBackground(csv);
            var screen = Do("click fabMain", "click fabNavnextpoint", "wait 2", "screen");

            Assert.Contains("txtCompassDirection TextView \"NE 45°\"", screen);
            Assert.Contains("txtCompassHeight TextView \"dZ 12.50 m\"", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
