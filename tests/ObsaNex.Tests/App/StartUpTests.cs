/*
 * Gives each test a fresh app. xUnit makes a new instance per test, so the constructor moves any
 * existing app folder aside, points the app's data at a unique temp folder and gathers Host output
 * into a list. Dispose closes the open project, clears BTDetectorFactory's stored detector and the
 * ANDROID_ variables, and puts the folder back. Launch starts the app assembly and Screen prints
 * the current screen as text. Settings are written to shared preferences and followed by a close
 * and relaunch, so the next start reads them. The tests cover the folders and menus of a first
 * start and the GPS info line from the built-in, NMEA and Catalyst sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Preferences;
using Xunit;

namespace ObsaNex.Tests.App
{
    /// <summary>A1 start-up and A19 GPS sources (A5: the fixes they give a recording), with the app launched as examples/ObsaNex.Start launches it.</summary>
    public partial class StartUpTests : IDisposable
    {
        /// <summary>
        /// A fixed path that the tests delete and recreate, which is why the constructor moves any
        /// contents already there.
        /// </summary>
        private const string AppFolder = "/mnt/sdcard/ObsaNex";
        /// <summary>
        /// The GUID name keeps each instance's temp folder apart from every other run's.
        /// </summary>
        private readonly string _temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obsanex-app-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Stays null when no app folder existed; Dispose then moves nothing back.
        /// </summary>
        private readonly string _keptAppFolder;
        private readonly List<string> _output = new List<string>();

        public StartUpTests()
        {
            // the app's folder is made anew by the first start; one that was there comes back afterwards
            if (Directory.Exists(AppFolder))
            {
                _keptAppFolder = Path.Combine(_temp, "kept");
                Directory.Move(AppFolder, _keptAppFolder);
            }
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(_temp, "data"));
            // Every line the app prints goes into _output, which Do, Screen and InfoLineAfter
            // read.
            Host.Output += _output.Add;
        }

        public void Dispose()
        {
            // Removed first, so the closing commands below don't add to a list that is being
            // discarded.
            Host.Output -= _output.Add;
            // the next launch starts by saving the project still open (MapActivity closes it)
            Host.Execute("back");
            Host.Execute("menu miCloseProject");
            Host.Close();
            // the app's process ends: the next start finds its cable locator anew
            typeof(ObsaNex.Droid.BTDevice.Detectors.BTDetectorFactory).GetField("theDetector", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (var v in new[] { "ANDROID_DATA_DIR", "ANDROID_GPS_FILE", "ANDROID_BT_DIR" }) Environment.SetEnvironmentVariable(v, null);
            // The folder the tests made must be gone before the kept one moves back, because
            // Directory.Move throws when the destination exists.
            if (Directory.Exists(AppFolder)) Directory.Delete(AppFolder, true);
            if (_keptAppFolder != null) Directory.Move(_keptAppFolder, AppFolder);
            // Last, because the kept folder lived inside _temp until the move back.
            Directory.Delete(_temp, true);
        }

        private static void Launch() => Host.Launch(Assembly.Load("ObsaNex"));

        /// <summary>
        /// Clears the output first, so the result holds only what the screen command printed.
        /// </summary>
        private string Screen()
        {
            _output.Clear();
            Host.Execute("screen");
            return string.Join("\n", _output);
        }

        private static void SetSetting(string key, string value)
        {
            // Commit writes synchronously, so the value is stored before the Host.Close that
            // usually follows.
            PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutString(key, value).Commit();
        }

        // the GPS line of the map screen once the source has given its fixes
        private string InfoLineAfter(Func<string, bool> done)
        {
            // Starts empty, so done is tried on "" before the first read. The wait is at most 50 ×
            // 200 ms, about 10 s.
            string screen = "";
            for (int i = 0; i < 50 && !done(screen); i++)
            {
                Thread.Sleep(200);
                screen = Screen();
            }
            // the rest of what the source had sent by then is handled too
            Thread.Sleep(1000);
            // A fresh screen, returned even when done never became true, so a failing assertion
            // shows what was there.
            return Screen();
        }

        [Fact]
        public void FirstStart_MakesTheDataFolders_CopiesTheDefaults_AndLeavesGatedItemsOff()
        {
            Launch();

            foreach (var folder in new[] { "Projets", "Dico", "Fonts", "Export", "Geoides" })
                Assert.True(Directory.Exists(Path.Combine(AppFolder, folder)), folder);
            // First throws when no copy of Projections.txt lies under an Assets path in the build
            // output.
            var shipped = Directory.EnumerateFiles(AppContext.BaseDirectory, "Projections.txt", SearchOption.AllDirectories).First(f => f.Contains("Assets"));
            Assert.Equal(File.ReadAllBytes(shipped),
                File.ReadAllBytes(Path.Combine(AppFolder, "Geoides", "Projections.txt")));
            var screen = Screen();
            Assert.Contains("title: ObsaNex", screen);
            Assert.Contains("menu: miCreateProject ", screen);
            Assert.Contains("menu: miOpenProject ", screen);
            // The trailing space keeps one name from matching a longer one: "menu: miExportCSV "
            // does not match "menu: miExportCSVLayout ".
            foreach (var closed in new[] { "miCloseProject", "miExportAndShare", "miExportCSV", "miExportDXF", "miExportGeoJson" })
                Assert.DoesNotContain("menu: " + closed + " ", screen);
            // without a key the licence-gated items stay disabled
            foreach (var gated in new[] { "miUserDefinedBackGround", "miCadastreWMS", "miCadastreWebBrowser", "miExportCSVLayout", "miExportSHP" })
                Assert.DoesNotContain("menu: " + gated + " ", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void NextStart_KeepsTheUsersProjections_AndTheBuiltInGpsFillsTheInfoLine()
        {
            Launch();
            var projections = Path.Combine(AppFolder, "Geoides", "Projections.txt");
            // The user's added line must survive the next start, as checked below.
            File.AppendAllText(projections, "UTM 31N (EPSG:32631) (+proj=utm +zone=31 +datum=WGS84 +units=m +no_defs)\n");
            var edited = File.ReadAllText(projections);
            SetSetting("Projection", "EPSG:4326");
            Host.Close();
            var fixes = Path.Combine(_temp, "fixes.txt");
            File.WriteAllText(fixes, "45.1 5.7 250 3 satellites=9 hdop=0.9 vdop=1.2 pdop=1.5 diffStatus=2 hrms=0.8 vrms=1.1\n");
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", fixes);

            Launch();

            Assert.Equal(edited, File.ReadAllText(projections));
            var screen = InfoLineAfter(s => s.Contains("sat."));
            // hrms=0.8 shows as 80 cm, vrms=1.1 as 1.1 m, with 9 satellites and pdop 1.5;
            // diffStatus=2 shows as DGNSS.
            Assert.Contains("\"DGNSS 9 sat. (80 cm/1.1 m) PDOP: 1.5\"", screen);
            Assert.Contains("\"EPSG:4326\"", screen);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ExternalReceiver_EachFixCarriesItsEpochsPrecisionAndPdop_ToTheInfoLineAndTheRecordedVertices_AndABadChecksumIsIgnored()
        {
            // each second in the usual order, GGA first, with a GGA of a bad checksum after it
            LaunchOnReceiver(Enumerable.Range(0, 30).SelectMany(s => new[]
            {
                Nmea("GPGGA,1010" + s.ToString("00") + ".00,4506.0000,N,00542.0000,E,2,10,0.9,250.0,M,48.0,M,,"),
                "$GPGGA,1010" + s.ToString("00") + ".00,4506.0000,N,00542.0000,E,4,05,0.8,250.0,M,48.0,M,,*00",
                Nmea("GPGSA,A,3,01,02,03,04,05,06,07,08,09,10,,,1.7,0.9,1.4"),
                Nmea("GPGST,1010" + s.ToString("00") + ".00,1.0,0.5,0.4,45.0,0.30,0.40,0.80"),
                Nmea("GPRMC,1010" + s.ToString("00") + ".00,A,4506.0000,N,00542.0000,E,0.5,90.0,140324,,"),
            }));

            // PDOP 1.7 is the first of the GSA's three DOP values, 1.7, 0.9 and 1.4.
            Assert.Contains("\"DGNSS 10 sat. (50 cm/80 cm) PDOP: 1.7\"", InfoLineAfter(s => s.Contains("PDOP")));
            // Creates site1 and records with menugps1 for 3 s, during which the receiver keeps
            // sending.
            Do("menu miCreateProject", "text editTextProjectName site1", "click btnCreateProject", "click btnStart", "item classListView 1",
                "menu menugps1", "wait 3", "click btnStop");
            var vertices = File.ReadAllLines(Path.Combine(AppFolder, "Projets", "site1.agi")).Where(l => l.Contains("<point")).ToList();
            // Needed because Assert.All passes on an empty list.
            Assert.NotEmpty(vertices);
            // Each vertex carries the same values as the info line: PDOP 1.7, quality 2, 10
            // satellites, and precisions 0.5 and 0.8 (shown there as 50 cm and 80 cm).
            Assert.All(vertices, v => Assert.Matches("pdop=\"1.7\" dgps=\"2\" sat=\"10\" .*p=\"0.5\" pv=\"0.8\"", v));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CatalystReceiver_TheMockGnssDriverFillsTheInfoLine()
        {
            Launch();
            SetSetting("GpsExterne", "Catalyst");
            Host.Close();

            Launch();

            var screen = InfoLineAfter(s => s.Contains("sat."));
            // Any satellite count is accepted, but the label must be GPS followed by the precision
            // in brackets.
            Assert.Matches("txt1 TextView \"GPS [0-9]+ sat\\. \\(", screen);
            Assert.Empty(Host.Errors);
        }

        /// <summary>
        /// NMEA checksum: every character of the body XORed together, written as two upper-case hex
        /// digits. For the body "A" the sum is 0x41, which gives "$A*41".
        /// </summary>
        private static string Nmea(string body)
        {
            int sum = 0;
            foreach (char c in body) sum ^= c;
            return "$" + body + "*" + sum.ToString("X2");
        }
    }
}
