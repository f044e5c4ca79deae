using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>A3 open project and A24 file browser (FileListActivity), A14 WMS and cadastre screen, A15 add-filter dialog.</summary>
    public partial class ScreensTests
    {
        // the position of a file or folder in the file browser's list
        private int Row(string name) => Do("screen").Split('\n').Where(l => l.StartsWith("  item ")).ToList().FindIndex(l => l.Contains(": " + name + " |"));

        [Fact]
        public void FileBrowser_DeletingAProjectInAFolderNamedLikeAProject_TakesItsOwnMediaFolderOnly_AndOkReturnsNoDeletedFile()
        {
            var projets = Path.Combine(AppFolder, "Projets");
            Directory.CreateDirectory(Path.Combine(projets, "old.agi", "p"));
            File.WriteAllText(Path.Combine(projets, "old.agi", "p.agi"), "<document name=\"p\"><dictionary fileName=\"\" /></document>");
            Directory.CreateDirectory(Path.Combine(projets, "old", "p"));

            Do("menu miExploration");
            Do("item android:list " + Row("Projets"));
            Do("item android:list " + Row("old.agi"));
            var screen = Do("click android:list[" + Row("p.agi") + "]/checkboxfile", "menu action_delete", "button positive", "menu action_ok", "screen");

            Assert.False(Directory.Exists(Path.Combine(projets, "old.agi", "p")));
            Assert.True(Directory.Exists(Path.Combine(projets, "old", "p")));
            Assert.DoesNotContain("Opened: p.agi", screen);
            Assert.Contains("activity: ObsaNex.Droid.Activities.MapActivity", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void OpenProject_AProjectInASubfolderIsReached_AndUpFromAFolderThatCannotBeListedClosesThePicker()
        {
            var folder = Directory.CreateDirectory(Path.Combine(AppFolder, "Projets", "2024")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.agi"), "<document name=\"a\"><dictionary fileName=\"\" /></document>");

            var screen = Do("menu miOpenProject", "item android:list 0", "item android:list 0", "screen");
            Assert.Contains("title: a", screen);

            Do("menu miCloseProject");
            Directory.Delete(Path.Combine(AppFolder, "Projets"), true);
            screen = Do("menu miOpenProject", "up", "screen");
            Assert.Contains("activity: ObsaNex.Droid.Activities.MapActivity", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void LayerFilters_AShapefileColumnWithoutEditorChosenAfterATextColumn_AddsNoFilter()
        {
            var shp = Path.Combine(AppFolder, "bornes.shp");
            ShapeFileFeatureLayer.CreateShapeFile(ShapeFileType.Point, shp, new[] { new DbfColumn("Nom", DbfColumnType.String, 10, 0), new DbfColumn("Pose", DbfColumnType.Logical, 1, 0) });
            var layer = new ShapeFileFeatureLayer(shp, GeoFileReadWriteMode.ReadWrite);
            layer.Open();
            layer.EditTools.BeginTransaction();
            layer.EditTools.Add(new PointShape(700000, 6600000), new Dictionary<string, string> { ["Nom"] = "B1", ["Pose"] = "T" });
            layer.EditTools.CommitTransaction();
            layer.Close();
            OpenBackground(shp);
            Gated("fabManageLayers");

            var screen = Do("click layerListView[0]/filter", "click btnAddFilter", "item spinnerAttrib 0", "item spinnerAttrib 1", "click btnAddAttriFiltrDial", "back", "screen");

            Assert.Contains("item 0: Filter | bornes.shp | No filter", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CadastreTownBox_TypingWhileTheSuggestionsShow_TheMatchIsPicked()
        {
            Gated("miCadastreWebBrowser");

            var screen = Do("click txtCaUrl", "text txtCaUrl Lyon", "item txtCaUrl 0", "screen");

            Assert.Contains("txtCaUrl InstantAutoCompleteTextView \"69123 - Lyon\"", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
