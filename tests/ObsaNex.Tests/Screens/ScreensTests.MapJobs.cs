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
    /// <summary>A11 export and share, A15 layers, A16 stake-out: from the map's menu items and buttons.</summary>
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
            "click btnStart", "item classListView 0", "menu menugpsmanuel", "text editTextLatitude 700000", "text editTextLongitude 6600000",
            "text textelevation 100", "click boutonSaveDeport" };

        // a user background, picked in the file browser the gated menu item opens
        private string OpenBackground(string file)
        {
            Gated("miUserDefinedBackGround");
            var list = Do("screen");
            var row = list.Split('\n').Where(l => l.StartsWith("  item ")).ToList().FindIndex(l => l.Contains(Path.GetFileName(file) + " |"));
            return Do("item android:list " + row, "menu action_ok");
        }

        [Fact]
        public void ExportAndShare_Uncompressed_WithOneCsvPerLayer_SharesTheCsvAndTheGeoJson()
        {
            Do(ProjectWithAPoint);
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
        public void UserBackground_AShapefileIsInTheLayerList()
        {
            var shp = Path.Combine(AppFolder, "bornes.shp");
            ShapeFileFeatureLayer.CreateShapeFile(ShapeFileType.Point, shp, new[] { new DbfColumn("Nom", DbfColumnType.String, 10, 0) });
            var layer = new ShapeFileFeatureLayer(shp, GeoFileReadWriteMode.ReadWrite);
            layer.Open();
            layer.EditTools.BeginTransaction();
            layer.EditTools.Add(new PointShape(700000, 6600000), new Dictionary<string, string> { ["Nom"] = "B1" });
            layer.EditTools.CommitTransaction();
            layer.Close();

            OpenBackground(shp);
            Gated("fabManageLayers");

            Assert.Contains("item 0: Filter | bornes.shp | No filter", Do("screen"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void StakeOut_NextPoint_TheCompassGivesTheHeightToTheCsvsZ()
        {
            Host.Close();
            File.WriteAllText(Path.Combine(_temp, "fix.txt"), "46.5 3.0 250 0.5 satellites=9 diffStatus=2\n");
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", Path.Combine(_temp, "fix.txt"));
            Host.Launch(Assembly.Load("ObsaNex"));
            var csv = Path.Combine(AppFolder, "implantation.csv");
            File.WriteAllText(csv, "Nom;X;Y;Z\nP1;700000;6600000;262.5\n");

            OpenBackground(csv);
            var screen = Do("click fabMain", "click fabNavnextpoint", "wait 2", "screen");

            Assert.Contains("txtCompassHeight TextView \"dZ 12.50 m\"", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
