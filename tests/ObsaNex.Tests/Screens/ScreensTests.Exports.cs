using System.IO;
using System.Linq;
using Android.App;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>A11 exports into a picked folder (CSV, GeoJSON), reached through the handlers of their gated menu items.</summary>
    public partial class ScreensTests
    {
        [Fact]
        public void ExportCsv_OneFile_EachVertexRowOfALineHasTheColumnsOfTheHeader()
        {
            Do("menu miCreateProject", "text editTextProjectName site5", "click btnCreateProject", "click btnStart", "item classListView 1",
                "menu menudraw", "tap mapView 3.0 46.5", "tap mapView 3.01 46.51", "click btnSave", "click btnSave");

            Gated("miExportCSVLayout");
            Do("check ExportCSVHeader true", "check ExportCSVPrecisionH true", "check ExportCSVPrecisionV true",
                "check ExportCSVDate true", "click btnExportCSV", "menu action_ok", "screen");

            var lines = File.ReadAllLines(Path.Combine(AppFolder, "Export", "site5.csv"));
            Assert.Equal(3, lines.Length);
            Assert.Contains("PrecisionH;PrecisionV;", lines[0]);
            Assert.All(lines, l => Assert.Equal(lines[0].Split(';').Length, l.Split(';').Length));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ProjectFromAFile_WithoutNamesAndWithTooFewVertices_ExportsToCsvAndGeoJson_AndTakesANewPoint()
        {
            string Entity(string type, string cls, string geo, string points, string name) => "<entity type=\"" + type + "\" class=\"" + cls + "\"><" + geo + ">"
                + string.Concat(points.Split(' ').Select(p => "<point x=\"" + p.Split(',')[0] + "\" y=\"" + p.Split(',')[1] + "\" />")) + "</" + geo + ">"
                + (name == null ? "" : "<attrib name=\"Name\" value=\"" + name + "\" type=\"text\" />") + "</entity>";
            File.WriteAllText(Path.Combine(AppFolder, "Projets", "old.agi"), "<document name=\"old\"><dictionary fileName=\"\" />"
                + Entity("area", "Surface", "polygon", "3.0,46.5 3.001,46.5", "S1") + Entity("point", "Point", "data", "3.0,46.5", null)
                + Entity("line", "Ligne", "polyline", "3.001,46.501", "L1") + Entity("line", "Ligne", "polyline", "3.001,46.501 3.002,46.502", "L2")
                + "</document>");
            Do("menu miOpenProject", "item android:list 0");

            Gated("miExportGeoJson");
            Do("menu action_ok", "screen");
            var folder = Path.Combine(AppFolder, "Export", "old");
            Assert.True(File.Exists(Path.Combine(folder, "Point.geojson")));
            Assert.DoesNotContain("L1", File.ReadAllText(Path.Combine(folder, "Ligne.geojson")));
            Assert.False(File.Exists(Path.Combine(folder, "Surface.geojson")));

            Gated("miExportCSVLayout");
            Do("check ExportCSVFileByLayer true", "check ExportCSVName true", "click btnExportCSV", "menu action_ok", "screen");
            Assert.Contains("Point 1;", File.ReadAllText(Path.Combine(folder, "Point.csv")));

            // the point without a name leaves the first default name free
            var screen = Do("click btnStart", "item classListView 0", "screen");
            Assert.Contains("activity: ObsaNex.Droid.Activities.AttributesActivity", screen);
            Assert.Contains("\"Point 1\"", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
