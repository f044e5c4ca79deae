using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using ObsaNex.Tests.Drivers;
using Xunit;

namespace ObsaNex.Tests.App
{
    /// <summary>A5 recording by GPS: what the fixes of each source bring to the project and its tracklog.</summary>
    public partial class StartUpTests
    {
        private string Fixes(params string[] lines)
        {
            var file = Path.Combine(_temp, "fixes.txt");
            File.WriteAllLines(file, lines);
            return file;
        }

        // the folder of the Bluetooth devices the next start finds bonded (a file each)
        private string BluetoothDevices()
        {
            var devices = Directory.CreateDirectory(Path.Combine(_temp, "bt")).FullName;
            Environment.SetEnvironmentVariable("ANDROID_BT_DIR", devices);
            return devices;
        }

        // the app started again on an external receiver that sends these lines (after the settings given as key, value)
        private void LaunchOnReceiver(IEnumerable<string> lines, params string[] settings)
        {
            Launch();
            SetSetting("GpsExterne", "GNSS-BT");
            for (int i = 0; i < settings.Length; i += 2) SetSetting(settings[i], settings[i + 1]);
            Host.Close();
            var devices = BluetoothDevices();
            File.WriteAllLines(Path.Combine(devices, "GNSS-BT.txt"), lines);
            Launch();
        }

        private static readonly string[] RecordPoint = { "menu miCreateProject", "text editTextProjectName site1", "click btnCreateProject",
            "click btnStart", "item classListView 0", "menu menugps1" };

        [Fact]
        public void ReopenedProject_ItsTracklogStoresTheFixes()
        {
            Launch();
            File.WriteAllText(Path.Combine(AppFolder, "Dico", "trace.afs"), "<afs name=\"Trace\" description=\"\" TrackLog=\"1\"><layers>" +
                "<layer name=\"Borne\" type=\"point\" description=\"\"><color>0;128;0</color><autosave>1</autosave></layer></layers></afs>");
            Do("menu miCreateProject", "item spinnerDico 1", "text editTextProjectName site1", "click btnCreateProject", "menu miCloseProject");
            Host.Close();
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", Fixes("45.1 5.7 250 0.5"));

            Launch();
            var screen = Do("menu miOpenProject", "item android:list 0", "wait 3");

            Assert.Contains("<point x=\"5.7\" y=\"45.1\"", File.ReadAllText(Path.Combine(AppFolder, "Projets", "site1_tracklog.agi")));
            // each save of the tracklog went through: no error toast
            Assert.Equal(new[] { "toast: Opened: site1.agi" }, screen.Split('\n').Where(l => l.StartsWith("toast:")));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void ExternalReceiver_AFixKeepsThePrecisionOfItsOwnEpoch_SoThePrecisionLimitRefusesIt()
        {
            // (while recording starts) three times: a 2.5 m fix, then the start of the next epoch, 30 cm, whose GGA does not come
            var lines = Enumerable.Repeat("", 40).ToList();
            for (int t = 10; t < 16; t += 2)
                lines.AddRange(new[]
                {
                    Nmea("GPGST,1010" + t + ".00,1.0,1.5,2.0,45.0,1.5,2.0,3.0"),
                    Nmea("GPGGA,1010" + t + ".00,4506.0000,N,00542.0000,E,1,05,1.2,250.0,M,48.0,M,,"),
                    Nmea("GPGST,1010" + (t + 1) + ".00,0.2,0.18,0.24,45.0,0.18,0.24,0.4"),
                }.Concat(Enumerable.Repeat("", 10)));
            LaunchOnReceiver(lines, "Precision_GPS", "1");

            var screen = Do(RecordPoint.Concat(new[] { "wait 10", "button neutral", "click btnStop" }).ToArray());

            Assert.Contains("dialog: Low precision", screen);
            Assert.DoesNotContain(" p=\"0.3\"", File.ReadAllText(Path.Combine(AppFolder, "Projets", "site1.agi")));
            Assert.Empty(Host.Errors);
        }

        private static readonly string Gsa = Nmea("GPGSA,A,3,01,02,03,04,05,06,07,08,09,10,11,12,1.4,0.8,1.1");

        [Fact]
        public void DoubleOffset_TheStoredAngleIsTheBearingFromTheSecondStation()
        {
            // station 1 at 45°N 5°E, then station 2 10 m north of it (told apart by their precision)
            LaunchOnReceiver(Enumerable.Repeat("", 40)
                .Concat(new[] { Nmea("GPGST,101010.00,0.5,0.3,0.4,45.0,0.3,0.4,0.6"), Gsa, Nmea("GPGGA,101010.00,4500.00000,N,00500.00000,E,4,12,0.8,250.0,M,48.0,M,1.0,0000") })
                .Concat(Enumerable.Repeat("", 50))
                .Concat(new[] { Nmea("GPGST,101020.00,0.5,0.24,0.32,45.0,0.24,0.32,0.6"), Gsa, Nmea("GPGGA,101020.00,4500.00540,N,00500.00000,E,4,12,0.8,250.0,M,48.0,M,1.0,0000") }));

            // 10 m from each station: the point kept is 8.66 m east of their middle, at a bearing of 120° from station 2
            Do(RecordPoint.Take(5).Concat(new[] { "menu menudeportdouble", "text editTextOffsetH 10", "text editTextOffsetV 0", "click boutonSaveDeport" }).ToArray());
            Assert.Contains("(50 cm/60 cm)", ScreenWhen("(50 cm/60 cm)"));
            Thread.Sleep(1500);
            Do("click btnStop", "text editTextOffsetH 10", "click boutonSaveDeport");
            Assert.Contains("(40 cm/60 cm)", ScreenWhen("(40 cm/60 cm)"));
            Thread.Sleep(1500);
            Do("click btnStop");

            var angle = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Path.Combine(AppFolder, "Projets", "site1.agi")), "angle=\"([0-9.]+)\"").Groups[1].Value;
            Assert.InRange(double.Parse(angle, System.Globalization.CultureInfo.InvariantCulture), 119.8, 120.2);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void BuiltInGps_TheStoredFixHasTheTimeOfTheFix()
        {
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", Fixes(
                "45.1 5.7 250 0.5 satellites=9 diffStatus=2 time=2024-07-20T10:10:10Z",
                "45.1 5.7 250 0.5 satellites=9 diffStatus=2 time=2024-07-20T10:10:11Z"));
            Launch();
            InfoLineAfter(s => s.Contains("sat."));

            Do(RecordPoint);
            // a fix has been taken (its impact is on the map) before recording stops
            ScreenWhen("Impacts: visible, 1 features shown");
            var screen = Do("click btnStop");

            Assert.Contains("toast: Recording saved.", screen);
            Assert.Matches("date=\"2024-07-20\" time=\"10:10:1[01]\"", File.ReadAllText(Path.Combine(AppFolder, "Projets", "site1.agi")));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CatalystReceiver_TheBubbleLevelIsTheReceiversTilt()
        {
            Launch();
            SetSetting("GpsExterne", "Catalyst");
            Host.Close();
            Launch();

            // the step of the map's timer that the electronic-bubble setting (licence-gated) runs
            var map = Host.FrontActivity;
            Host.Run(() => map.GetType().GetMethod("SetBubbleFragment", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(map, null));

            // the level it shows and the slope check before a fix is stored reads (the timer hides the panel again: gate shut)
            Assert.True(SsiHostHelper.WaitFor(() => ObsaNex.Droid.Activities.BubbleFragment.Instance.CurrentNiveau > 0, 10000));
            Assert.Empty(Host.Errors);
        }
    }
}
