using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.App;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>The screens the map opens, driven as a user drives them (examples/ObsaNex.Start commands).</summary>
    public partial class ScreensTests : IDisposable
    {
        private const string AppFolder = "/mnt/sdcard/ObsaNex";
        private readonly string _temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obsanex-screens-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _keptAppFolder;
        private readonly List<string> _output = new List<string>();

        public ScreensTests()
        {
            if (Directory.Exists(AppFolder))
            {
                _keptAppFolder = Path.Combine(_temp, "kept");
                Directory.Move(AppFolder, _keptAppFolder);
            }
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(_temp, "data"));
            Host.Output += _output.Add;
            Host.Launch(Assembly.Load("ObsaNex"));
        }

        public void Dispose()
        {
            Host.Output -= _output.Add;
            // the next launch starts by saving the project still open (MapActivity closes it)
            Host.Execute("back");
            Host.Execute("menu miCloseProject");
            Host.Close();
            foreach (var v in new[] { "ANDROID_DATA_DIR", "ANDROID_GPS_FILE" }) Environment.SetEnvironmentVariable(v, null);
            if (Directory.Exists(AppFolder)) Directory.Delete(AppFolder, true);
            if (_keptAppFolder != null) Directory.Move(_keptAppFolder, AppFolder);
            Directory.Delete(_temp, true);
        }

        private string Do(params string[] commands)
        {
            _output.Clear();
            foreach (var c in commands) Host.Execute(c);
            return string.Join("\n", _output);
        }

        [Fact]
        public void CreateProject_WritesTheProjectFile_AndTheMapShowsItsName()
        {
            var screen = Do("menu miCreateProject", "text editTextProjectName site1", "click btnCreateProject", "screen");

            Assert.True(File.Exists(Path.Combine(AppFolder, "Projets", "site1.agi")));
            Assert.Contains("activity: ObsaNex.Droid.Activities.MapActivity", screen);
            Assert.Contains("title: site1", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CreateProject_WithTheNameOfAnExistingProject_IsRefusedAndTheScreenStays()
        {
            File.WriteAllText(Path.Combine(AppFolder, "Projets", "site1.agi"), "kept");

            var screen = Do("menu miCreateProject", "text editTextProjectName site1", "click btnCreateProject", "screen");

            Assert.Contains("toast: A project with this name already exists.", screen);
            Assert.Contains("activity: ObsaNex.Droid.Activities.CreateProjectActivity", screen);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(AppFolder, "Projets", "site1.agi")));
        }

        [Fact]
        public void CreateObject_ThenAttributes_DrawOnTheMap_PutsTheMapInDrawMode()
        {
            var screen = Do("menu miCreateProject", "text editTextProjectName site2", "click btnCreateProject",
                "click btnStart", "item classListView 0", "screen");
            Assert.Contains("activity: ObsaNex.Droid.Activities.AttributesActivity", screen);
            Assert.Contains("view: txtAttributesClass TextView \"Point\"", screen);

            screen = Do("menu menudraw", "screen");

            Assert.Contains("activity: ObsaNex.Droid.Activities.MapActivity", screen);
            Assert.Contains("view: ll_buttons_draw LinearLayout", screen);
            Assert.Contains("view: btnSave Button \"Finish drawing\"", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
