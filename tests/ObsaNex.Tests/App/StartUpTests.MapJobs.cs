/*
 * Drives the app through text commands to check drawing a line on the map, a laser shot filling
 * the offset dialog, and frames from two cable locators. Results are read from the text the screen
 * command prints and from the saved project file. Do and ScreenWhen both clear the shared output
 * list before collecting, so each returns only what its own commands printed. ScreenWhen polls
 * because device and GPS input show up some time after launch. Device input is written as files
 * before the Launch that reads it, and each test ends by asserting that Host.Errors is empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Xunit;

namespace ObsaNex.Tests.App
{
    /// <summary>A6 drawing on the map, A20 the laser rangefinder and A21 a cable locator, driven with
    /// examples/ObsaNex.Start's commands.</summary>
    public partial class StartUpTests
    {
        /// <summary>
        /// Collects what the commands print through the handler the constructor subscribed, joining
        /// the lines with \n. Clearing first keeps text from earlier calls out of the result.
        /// </summary>
        private string Do(params string[] commands)
        {
            _output.Clear();
            foreach (var c in commands) Host.Execute(c);
            return string.Join("\n", _output);
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about 5 s. It returns the last screen even when expected
        /// never appeared, so the caller's Assert.Contains fails and shows that screen.
        /// </summary>
        private string ScreenWhen(string expected)
        {
            var screen = Screen();
            for (int i = 0; i < 50 && !screen.Contains(expected); i++)
            {
                Thread.Sleep(100);
                screen = Screen();
            }
            return screen;
        }

        [Fact]
        public void DrawLine_TapsAfterTooFewVertices_ThenAVertexDragged_AndOneOfTheSavedLineDraggedOnReEdit_SavesThosePositions()
        {
            // the first GPS fix centres the map on the site
            var fixes = Path.Combine(_temp, "fixes.txt");
            File.WriteAllText(fixes, "45.1 5.7 250 3 satellites=9 pdop=1.5 diffStatus=2\n");
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", fixes);
            Launch();
            // The project is named drawn, which is why Points later reads Projets/drawn.agi.
            Do("menu miCreateProject", "text editTextProjectName drawn", "click btnCreateProject");
            // Drawing starts only once the single GPS position from the file shows as one feature
            // on the Gps layer.
            Assert.Contains("layer Marks/Gps: visible, 1 features shown", ScreenWhen("layer Marks/Gps: visible, 1 features shown"));

            // Taps give longitude then latitude. Saving after the first tap alone brings up the
            // too-few-vertices dialog, which the positive button closes. The next two taps extend
            // the same line, and the drag moves 5.7,45.1005 to 5.7001,45.1008.
            var shown = Do("click btnStart", "item classListView 1", "menu menudraw",
                "tap mapView 5.6995 45.0995", "click btnSave", "button positive",
                "tap mapView 5.7 45.1005", "tap mapView 5.7005 45.0995", "click btnSave",
                "drag mapView 5.7 45.1005 5.7001 45.1008", "screen");
            Assert.Contains("dialog: End of recording | Not enough vertices for a line.", shown);
            // The first tap is kept after the dialog, and the dragged vertex sits between the
            // other two.
            Assert.Contains("editing: Line 5.6995,45.0995 5.7001,45.1008 5.7005,45.0995 (WGS84)", shown);
            // This save writes the line into drawn.agi.
            Do("click btnSave");

            // Single throws when the file holds no entity or more than one, so a re-edit must
            // replace the line and not add a second one.
            double[][] Points() => XDocument.Load(Path.Combine(AppFolder, "Projets", "drawn.agi")).Descendants("entity").Single().Descendants("point")
                .Select(p => new[] { double.Parse((string)p.Attribute("x"), CultureInfo.InvariantCulture), double.Parse((string)p.Attribute("y"), CultureInfo.InvariantCulture) }).ToArray();
            // Order matters: the first tap, then the dragged vertex, then the last tap.
            Assert.Equal(new[] { new[] { 5.6995, 45.0995 }, new[] { 5.7001, 45.1008 }, new[] { 5.7005, 45.0995 } }, Points(), new PositionComparer());

            // edited again from the feature list: the vertex moved is saved in its own place
            Do("click btnAgiList", "click featureListView[0]/tvRowAGIEdit", "menu menudraw", "click btnSave",
                "drag mapView 5.7001 45.1008 5.7002 45.1009", "click btnSave");
            // Only the middle vertex changes, from 5.7001,45.1008 to 5.7002,45.1009; the other two
            // stay as first saved.
            Assert.Equal(new[] { new[] { 5.6995, 45.0995 }, new[] { 5.7002, 45.1009 }, new[] { 5.7005, 45.0995 } }, Points(), new PositionComparer());
            Assert.Empty(Host.Errors);
        }

        // WGS84 positions equal within 1e-8°
        private class PositionComparer : System.Collections.Generic.IEqualityComparer<double[]>
        {
            public bool Equals(double[] a, double[] b) => Math.Abs(a[0] - b[0]) < 1e-8 && Math.Abs(a[1] - b[1]) < 1e-8;
            /// <summary>
            /// A constant hash puts every position in one bucket, so Equals alone decides. A hash
            /// built from the coordinates could separate positions that lie within 1e-8 of each
            /// other.
            /// </summary>
            public int GetHashCode(double[] p) => 0;
        }

        [Fact]
        public void Laser_EachShotOfTheDeviceFillsTheOffsetDialogOnce()
        {
            var devices = BluetoothDevices();
            // Two shots in sequence; the dialog must end up holding the second one.
            File.WriteAllLines(Path.Combine(devices, "TP360.txt"), new[]
            {
                "$PLTIT,HV,12.5,M,45.0,D,10.0,D,12.7,M*64",
                "$PLTIT,HV,20.25,M,90.5,D,-5.0,D,20.33,M*6A",
            });
            Launch();
            // Config item 5 turns the laser on, and menudeport opens the offset dialog on a new
            // project.
            Do("menu miConfig", "item android:list 5", "check Laser true", "back", "back",
                "menu miCreateProject", "text editTextProjectName shots", "click btnCreateProject",
                "click btnStart", "item classListView 0", "menu menudeport");

            // the last shot's distance, azimuth and height (20.25 m at -5°)
            var screen = ScreenWhen("view: editTextOffsetH EditText \"20.25\"");
            // 20.25 and 90.5 come from the second shot, not from the first shot's 12.5 and 45.0.
            Assert.Contains("view: editTextOffsetH EditText \"20.25\"", screen);
            Assert.Contains("view: editTextAngle EditText \"90.5\"", screen);
            // A negative height, as the second shot's -5° inclination gives.
            Assert.Contains("view: editTextOffsetV EditText \"-1.772\"", screen);

            // once the device has nothing more to send, what the user types stays
            Do("text editTextOffsetH 7");
            // Gives any repeated reading 1.5 s to overwrite the typed 7.
            Thread.Sleep(1500);
            Assert.Contains("view: editTextOffsetH EditText \"7\"", Screen());
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CableLocator_EachFrameOfTheDeviceIsReadOnce_AndAFrameOnlyBegunIsNotDecoded()
        {
            Launch();
            // Config item 4 turns RD8000 on. The app is then closed before the device file exists,
            // so only the second launch reads that file.
            Do("menu miConfig", "item android:list 4", "check RD8000 true", "back", "back");
            Host.Close();
            var devices = BluetoothDevices();
            // the third frame is only begun (its read is shorter than the one before)
            File.WriteAllText(Path.Combine(devices, "vLoc3.txt"), "LOG, LOC, 1, 33K, 125, 40, 0, 0\nLOG, LOC, 2, 33K, 150, 42, 0, 0\nLOG, LOC, 3, 33K, 1");
            Launch();
            Do("menu miDebugDetecteur");

            // Waits until the begun third frame's text is on screen before checking what was
            // decoded.
            ScreenWhen("LOG, LOC, 3,");
            // a device with nothing more to send gives no more frames
            Thread.Sleep(1500);
            var screen = Screen();
            // The decoded reading is the second frame's ID 2 and 42; the begun third frame did not
            // replace it.
            Assert.Contains("view: txtDebugReading TextView \"ID: 2\\nCourant: 42", screen);
            // Split yields one more piece than there are matches, so after Skip(1) one piece is
            // left per match. Single means each complete frame's text appeared exactly once.
            Assert.Single(screen.Split("LOG, LOC, 1,").Skip(1));
            Assert.Single(screen.Split("LOG, LOC, 2,").Skip(1));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CableLocator_AnMrt700FrameIsDecoded_AndOneOnlyBegunIsNot()
        {
            // the locator is the bonded device whose name starts MRT700
            var devices = BluetoothDevices();
            // two 19-byte frames: 5C 80, then frequency, depth and current (little-endian) at bytes 10, 12 and 14; then 10 bytes of a third
            byte[] Frame(short hz, short depth, short current) => new byte[] { 0x5C, 0x80, 0, 0, 0, 0, 0, 0, 0, 0 }
                .Concat(BitConverter.GetBytes(hz)).Concat(BitConverter.GetBytes(depth)).Concat(BitConverter.GetBytes(current)).Concat(new byte[3]).ToArray();
            // 48 bytes in all: 19 + 19, then only the first 10 bytes of the third frame (its 5C 80
            // and zeros).
            File.WriteAllBytes(Path.Combine(devices, "MRT700.bin"), Frame(8192, 150, 42).Concat(Frame(512, 175, 40)).Concat(Frame(1024, 200, 30).Take(10)).ToArray());
            Launch();
            Do("menu miDebugDetecteur");

            ScreenWhen("Frequence: 512 Hz");
            Thread.Sleep(1500);
            var screen = Screen();
            // The last complete frame gives 40, 175 and 512 Hz; the begun third frame's 1024 Hz
            // never shows.
            Assert.Contains("Courant: 40\\nGradient: 0\\nProfondeur: 175\\nFrequence: 512 Hz", screen);
            // On a little-endian machine the first frame's bytes 10 to 15 are 00 20 (8192), 96 00
            // (150) and 2A 00 (42). Its hex text must appear exactly once.
            Assert.Single(screen.Split("5C-80-00-00-00-00-00-00-00-00-00-20-96-00-2A-00").Skip(1));
            // Only the two complete frames' 5C-80 appear; the begun third frame's header is never
            // shown.
            Assert.Equal(2, screen.Split("5C-80").Length - 1);
            Assert.Empty(Host.Errors);
        }
    }
}
