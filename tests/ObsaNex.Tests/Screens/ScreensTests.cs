using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.App;
using Android.Preferences;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>The screens the map opens, driven as a user drives them (examples/ObsaNex.Start commands); A18 settings
    /// and A23 licence gate: what the settings pages store is applied by the app.</summary>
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

        // the app stopped and started again
        private static void Relaunch()
        {
            Host.Close();
            Host.Launch(Assembly.Load("ObsaNex"));
        }

        // the decimal separator of the device's culture
        private static readonly string Sep = Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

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

        [Fact]
        public void Language_PickedInTheSettings_TheMapMenuAndItsDialogsFollowIt_FromTheNextStartToo()
        {
            var screen = Do("menu miConfig", "item android:list 0", "back", "item 1", "back", "screen");
            Assert.Contains("menu: miCreateProject \"Créer un projet\"", screen);
            screen = Do("menu miGeoportail", "screen");
            Assert.Contains("dialog: Géoportail | Saisissez la clé, l'identifiant et le mot de passe Géoportail dans les paramètres.", screen);

            Do("button positive");
            // a new start of the app on a device set to English
            Java.Util.Locale.Default = Java.Util.Locale.English;
            Relaunch();
            screen = Do("screen");
            Assert.Contains("menu: miOpenProject \"Ouvrir un projet\"", screen);
            Assert.Contains("view: btnStart Button \"Démarrer\"", screen);

            screen = Do("menu miConfig", "item android:list 0", "back", "item 0", "back", "screen");
            Assert.Contains("menu: miCreateProject \"Create project\"", screen);
            Assert.DoesNotContain("miGeoportail", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void AntennaAndMethod_TheMethodsOffsetIsTakenFromTheRecordedHeight()
        {
            // NovAtel GPS-702, base of mount to L2 phase centre: 70.9 mm
            var screen = Do("menu miConfig", "item android:list 1", "click Antenne_GPS", "item 3", "click Methode_Antenne_GPS", "item 1", "screen");
            Assert.Contains("preference: Methode_Antenne_GPS ListPreference \"Antenna measuring method\" = 1 (Base of mount to L2 phase centre - 0.0709)", screen);
            Do("back", "back");
            var fixes = Path.Combine(_temp, "fixes.txt");
            File.WriteAllText(fixes, "45.1 5.7 250 0.5 satellites=9 pdop=1.5 diffStatus=2 hrms=0.8 vrms=1.1\n");
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", fixes);
            Relaunch();

            Do("menu miCreateProject", "text editTextProjectName site", "click btnCreateProject",
                "click btnStart", "item classListView 0", "menu menugps1", "wait 3", "click btnStop");

            var agi = File.ReadAllText(Path.Combine(AppFolder, "Projets", "site.agi"));
            Assert.Contains("<Antenna Type=\"NOV702_3.00\" Method=\"1\" Height=\"0.0709\" />", agi);
            Assert.Contains("<point x=\"5.7\" y=\"45.1\" z=\"249.929\"", agi);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void AreaUnit_ThePopupAndTheListRowOfASurfaceShowItsAreaInTheUnitOfTheSettings()
        {
            // about 78.5 m by 111.2 m
            File.WriteAllText(Path.Combine(AppFolder, "Projets", "field.agi"), "<document name=\"field\"><dictionary fileName=\"\" />"
                + "<entity type=\"area\" class=\"Surface\"><polygon><point x=\"5.7\" y=\"45.1\" /><point x=\"5.701\" y=\"45.1\" />"
                + "<point x=\"5.701\" y=\"45.101\" /><point x=\"5.7\" y=\"45.101\" /><point x=\"5.7\" y=\"45.1\" /></polygon>"
                + "<attrib name=\"Name\" value=\"Field 1\" type=\"text\" /></entity></document>");

            var screen = Do("menu miOpenProject", "item android:list 0", "tap mapView 5.7005 45.1005", "screen");
            Assert.Matches("popup: Surface .*\\| Area: 0" + Sep + "8728 ha", screen);

            Do("menu miConfig", "item android:list 3", "click AreaUnit", "item 0", "back", "back");
            screen = Do("tap mapView 5.7005 45.1005", "screen");
            Assert.Matches("popup: Surface .*\\| Area: 8.?727" + Sep + "6 m²", screen);
            screen = Do("click btnAgiList", "screen");
            Assert.Matches("item 0: .*Field 1 \\| Area: 8.?727" + Sep + "6 m²", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ProductKey_AWrongKeyTypedOnTheAboutPage_IsStored_AndTheGatedItemsStayDisabled()
        {
            var screen = Do("menu miConfig", "item android:list 8", "text ProductKey 0123-4567-89AB-CDEF", "screen");
            Assert.Matches("preference: DeviceId Preference \"Device id\" \\(([0-9a-f]{4}-){3}[0-9a-f]{4}\\)", screen);
            Assert.Contains("preference: ProductKey EditTextPreference \"Product key\" = 0123-4567-89AB-CDEF", screen);
            Assert.Equal("0123-4567-89AB-CDEF", PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString("ProductKey", null));

            screen = Do("back", "item android:list 1", "screen");
            Assert.Contains("preference: GpsExterne ListPreference \"External GNSS receiver\" = GpsInterne (GpsInterne) [disabled]", screen);
            screen = Do("back", "back", "screen");
            Assert.Contains("activity: ObsaNex.Droid.Activities.MapActivity", screen);
            foreach (var gated in new[] { "miUserDefinedBackGround", "miCadastreWMS", "miCadastreWebBrowser" })
                Assert.DoesNotContain("menu: " + gated + " ", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
