/*
 * Enters a value for every attribute type, checks that the dictionary's rules are enforced, edits
 * a saved point and duplicates a line, then reads the results straight from the project's .agi
 * XML. Each test installs the dictionary below, a photo and a file of three GPS fixes, relaunches
 * and creates a project under a name no other test uses. Files and screens can lag behind the
 * input, so reads of the project file and of the screen are retried until they succeed or a count
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>A10 attribute entry by type, A7's attribute edit from the feature list and A9's line duplicate, on a
    /// project whose dictionary holds one attribute of each type, objects recorded by the built-in GPS.</summary>
    public partial class ScreensTests
    {
        // one attribute of each type (Nom required), and a line class
        private static readonly string Dictionary = "<afs name=\"All\" description=\"\" TrackLog=\"0\"><layers>"
            + "<layer name=\"Borne\" type=\"point\" description=\"\"><color>255;0;0</color><autosave>3</autosave><attributes>"
            + Attribute("Nom", "text", "maxlenght=\"8\" default=\"\"", "required")
            + Attribute("Hauteur", "numeric", "nbdigits=\"1\" min=\"0\" max=\"10\" default=\"0\" increment=\"0\"")
            + Attribute("Etat", "menu", "default=\"\" checkable=\"False\"", values: "<values><value>Bon</value><value>Moyen</value><value>Mauvais</value></values>")
            + Attribute("Options", "menu", "default=\"\" checkable=\"True\"", values: "<values><value>Peinte</value><value>Numerotee</value><value>Scellee</value></values>")
            + Attribute("Jour", "date", "auto=\"False\" format=\"dmy\"") + Attribute("Heure", "time", "auto=\"False\" format=\"12\"")
            + Attribute("Photo", "filename") + Attribute("Visa", "signature") + Attribute("Plan", "croquis") + Attribute("Code", "code_barre")
            + "</attributes></layer><layer name=\"Haie\" type=\"line\" description=\"\"><color>0;0;255</color><autosave>0</autosave><attributes>"
            + Attribute("Name", "text", "maxlenght=\"80\"") + "</attributes></layer></layers></afs>";

        /// <summary>
        /// Builds one attribute element with the shared fixed fields. The more argument is pasted
        /// in raw as extra XML attributes, and values becomes the element's content, so a menu's
        /// values sit between its tags.
        /// </summary>
        private static string Attribute(string name, string type, string more = "", string mandatory = "normal", string values = "") =>
            $"<attribute name=\"{name}\" description=\"\" UseColorIfNull=\"False\" ColorIfNull=\"0;0;0\" mandatory=\"{mandatory}\" visible=\"normal\" textcolor=\"0;0;0\" type=\"{type}\" {more}>{values}</attribute>";

        // the app's static state keeps the last project, which its next start saves: each test has its own
        private static int _projects;
        /// <summary>
        /// Interlocked keeps the number unique even when instances are built on different threads.
        /// </summary>
        private readonly string _project = "attributes" + Interlocked.Increment(ref _projects);

        // the app started again with that dictionary, a photo and three GPS fixes a few metres apart, on a new project
        private void StartOnTheDictionary()
        {
            // The dictionary and the photo are written before the relaunch, and the project is
            // then created from this dictionary.
            File.WriteAllText(Path.Combine(AppFolder, "Dico", "all.afs"), Dictionary);
            File.WriteAllText(Path.Combine(AppFolder, "photo.jpg"), "a photo");
            var fixes = Path.Combine(_temp, "fixes.txt");
            // Each fix is 0.00005 degree further north and 0.0001 degree further east than the one
            // before, about 5.6 m and 7.3 m at this latitude.
            File.WriteAllText(fixes, "48.85660 2.35220 35 0.5 satellites=12 diffStatus=4\n48.85665 2.35230 35 0.5 satellites=12 diffStatus=4\n48.85670 2.35240 35 0.5 satellites=12 diffStatus=4\n");
            // Set before Relaunch, so it is already in place when the app starts again.
            Environment.SetEnvironmentVariable("ANDROID_GPS_FILE", fixes);
            Relaunch();
            Do("menu miCreateProject", "text editTextProjectName " + _project, "item spinnerDico 1", "click btnCreateProject");
        }

        /// <summary>
        /// The .agi written by the app; the project's media go in a folder of the same name next to
        /// it.
        /// </summary>
        private string Project => Path.Combine(AppFolder, "Projets", _project + ".agi");

        // the screen once it shows the text (a drawing is written as JPEG in the background)
        private string ScreenWhen(string text)
        {
            var screen = "";
            // Tries up to 100 times, 100 ms apart (about ten seconds), and returns the last text
            // even if the wanted text never appeared, so callers fail on their later checks
            // instead.
            for (int i = 0; i < 100 && !screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                screen = Do("screen");
            }
            return screen;
        }

        private List<XElement> Entities()
        {
            for (int i = 0; i < 100; i++)
            {
                // A half-written file throws XmlException and a missing or unreadable one throws
                // IOException (FileNotFoundException is one), so both are retried. The final
                // attempt after the loop lets the error through.
                try { return XDocument.Load(Project).Descendants("entity").ToList(); }
                catch (Exception e) when (e is IOException || e is System.Xml.XmlException) { Thread.Sleep(100); }
            }
            return XDocument.Load(Project).Descendants("entity").ToList();
        }

        private List<XElement> EntitiesWhen(int count)
        {
            var entities = Entities();
            // Waits up to 150 rounds of 100 ms for at least count entities, then returns whatever
            // is there; the callers' own asserts catch a list that is too short.
            for (int i = 0; i < 150 && entities.Count < count; i++)
            {
                Thread.Sleep(100);
                entities = Entities();
            }
            return entities;
        }

        /// <summary>
        /// Single fails when the entity has no attrib of that name or has more than one; an attrib
        /// with no value attribute gives null.
        /// </summary>
        private static string Value(XElement entity, string name) => (string)entity.Elements("attrib").Single(a => (string)a.Attribute("name") == name).Attribute("value");

        [Fact]
        public void EachAttributeIsEnteredThroughItsInput_AndTheRecordedPointHoldsTheValues_AndTheDrawingsAreJpegsInTheProjectFolder()
        {
            StartOnTheDictionary();
            var form = Do("click btnStart", "item classListView 0",
                "click Nom", "text InputFrgtInputValue B12", "click DialogShowBtnOk",
                "text Hauteur 3.46",
                "click Etat", "item list 2",
                "check CheckBox#0 true", "check CheckBox#2 true",
                "text Jour 31/12/2024", "text Heure 2:30 PM",
                "click Photo", "screen");
            // Takes the row number of photo.jpg from the screen text; if nothing matches, the
            // group is an empty string.
            var photoRow = Regex.Match(form, @"item (\d+): photo\.jpg").Groups[1].Value;
            Do("item android:list " + photoRow, "click Visa", "drag signaturePad 10 10 100 80", "click DialogShowBtnOk");
            ScreenWhen("Visa TextView \"S");
            Do("click Plan", "click colorBlue", "drag padView 5 5 50 60", "click btnOk");
            ScreenWhen("Plan TextView \"C");
            Do("text Code 3760123456789", "menu menugps1");

            var point = EntitiesWhen(1).Single();
            Assert.Equal("B12", Value(point, "Nom"));
            // 3.46 kept to nbdigits="1" becomes 3.5.
            Assert.Equal("3.5", Value(point, "Hauteur"));
            Assert.Equal("Mauvais", Value(point, "Etat"));
            // The ticked items 0 and 2 are stored comma-joined in list order.
            Assert.Equal("Peinte,Scellee", Value(point, "Options"));
            Assert.Equal("31/12/2024", Value(point, "Jour"));
            // 2:30 PM is stored with a leading zero.
            Assert.Equal("02:30 PM", Value(point, "Heure"));
            Assert.Equal("3760123456789", Value(point, "Code"));
            var media = Path.Combine(AppFolder, "Projets", _project);
            // The photo was copied into the project's media folder under the name that the
            // attribute holds.
            Assert.Equal("a photo", File.ReadAllText(Path.Combine(media, Value(point, "Photo"))));
            foreach (var drawing in new[] { "Visa", "Plan" })
            {
                var bytes = File.ReadAllBytes(Path.Combine(media, Value(point, drawing)));
                // FF D8 is the start-of-image marker that every JPEG file begins with.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
            }
            Assert.Matches(@"^S\d{12}\.jpg$", Value(point, "Visa"));
            Assert.Matches(@"^C\d{12}\.jpg$", Value(point, "Plan"));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void AValueTheDictionaryDoesNotAllow_IsRefusedWithAMessage_AndTheFormStays()
        {
            StartOnTheDictionary();
            Do("click btnStart", "item classListView 0");

            // Each refusal must name the attribute and its rule: Nom is required, Borne-nord has
            // 10 characters against a limit of 8, 12 is above the max of 10, and a year-first date
            // breaks the dmy format.
            Assert.Contains("toast: Nom: a value is required.", Do("menu menugps1"));
            Assert.Contains("toast: Nom: at most 8 characters.", Do("click Nom", "text InputFrgtInputValue Borne-nord", "click DialogShowBtnOk"));
            Assert.Contains("toast: Hauteur: enter a number from 0 to 10.", Do("click Nom", "text InputFrgtInputValue B12", "click DialogShowBtnOk",
                "text Hauteur 12", "menu menugps1"));
            Assert.Contains("toast: Jour: enter it as 31/12/2024.", Do("text Hauteur 10", "text Jour 2024-12-31", "menu menudeport"));

            // After the refusals the form is still open, keeps the accepted B12, shows no dialog,
            // and the project holds no entity.
            var screen = Do("screen");
            Assert.Contains("activity: ObsaNex.Droid.Activities.AttributesActivity", screen);
            Assert.Contains("view: Nom TextView \"B12\"", screen);
            Assert.DoesNotContain("dialog:", screen);
            Assert.Empty(Entities());
        }

        [Fact]
        public void EditFromTheFeatureList_SavesTheNewValue_AndKeepsTheRecordedPosition()
        {
            StartOnTheDictionary();
            Do("click btnStart", "item classListView 0", "click Nom", "text InputFrgtInputValue B12", "click DialogShowBtnOk", "menu menugps1");
            var recorded = EntitiesWhen(1).Single().Descendants("point").ToList();

            Do("click btnAgiList", "click featureListView[0]/tvRowAGIEdit", "text Hauteur 7.25", "menu menuvalider");

            var point = Entities().Single();
            // 7.25 kept to one digit gives 7.3, so a value exactly halfway rounds up, not to the
            // even digit.
            Assert.Equal("7.3", Value(point, "Hauteur"));
            // Vertices are compared as whole XML text, so the edit must leave every point element
            // exactly as it was recorded.
            Assert.Equal(recorded.Select(p => p.ToString()), point.Descendants("point").Select(p => p.ToString()));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void DuplicateALineTwice2mAside_SavesTwoCopies2And4mFromIt()
        {
            StartOnTheDictionary();
            Do("click btnStart", "item classListView 1", "menu menugps1");
            // the line ends once it has two fixes (Continue pauses the recording)
            for (int i = 0; i < 10 && Do("wait 2", "click btnStop").Contains("Not enough vertices"); i++) Do("button positive", "click btnResume");
            Assert.Single(EntitiesWhen(1));

            Do("click btnAgiList", "click featureListView[0]/tvRowAGIDuplicate",
                "text editTextOffsetH 2", "text editTextIteration 2", "click boutonDuplicateLine");

            var lines = Entities();
            // Duplicating twice adds two copies, numbered on from the original Haie 1.
            Assert.Equal(new[] { "Haie 1", "Haie 2", "Haie 3" }, lines.Select(l => Value(l, "Name")).OrderBy(n => n));
            var vertices = lines.OrderBy(l => Value(l, "Name")).Select(l => l.Descendants("point").Select(p => (X: (double)p.Attribute("x"), Y: (double)p.Attribute("y"))).ToList()).ToList();
            for (int copy = 1; copy <= 2; copy++)
                for (int v = 0; v < vertices[0].Count; v++)
                    Assert.InRange(Metres(vertices[0][v], vertices[copy][v]), 2 * copy - 0.05, 2 * copy + 0.05);
            Assert.Empty(Host.Errors);
        }

        /// <summary>
        /// Flat-earth distance in metres on a sphere with the WGS 84 equatorial radius, with the
        /// east step scaled by the cosine of the mean latitude; over a few metres its error is far
        /// below the 5 cm tolerance. For example, 0.0001 degree of longitude at 48.8566 N gives
        /// about 11.13 m times 0.658, which is 7.33 m.
        /// </summary>
        private static double Metres((double X, double Y) a, (double X, double Y) b)
        {
            const double r = 6378137;
            double lat = (a.Y + b.Y) / 2 * Math.PI / 180;
            double dx = (b.X - a.X) * Math.PI / 180 * r * Math.Cos(lat), dy = (b.Y - a.Y) * Math.PI / 180 * r;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
