/*
 * Turns Android shared preferences into typed getters and setters for the rest of the app, and
 * holds the preference key names, folder paths and tile cache identifiers. Init must be given a
 * preferences object and a context before any accessor runs. The context supplies the resource
 * default strings and, for the laser, an Activity. Numeric settings saved as text are parsed on
 * every read: counts and sizes with int.Parse, heights and precision with the invariant culture.
 * Lists are stored as JSON arrays through Newtonsoft.Json. Several feature flags only count when
 * licence checks on the product key and DeviceId pass.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;

using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.BTDevice.Detectors;
using ObsaNex.Droid.BTDevice.Lasers;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Static settings store over the device's shared preferences; every accessor needs Init to
    /// have run first, since prefManager and context are null until then.
    /// </summary>
    static class Global
    {
        /// <summary>
        /// Root folder for the path getters below; the path is absolute and fixed, and nothing here
        /// checks that it exists.
        /// </summary>
        internal const string UserFolder = "/mnt/sdcard/ObsaNex";
        /// <summary>
        /// These strings are the names the values are saved under, so renaming one makes a saved
        /// setting look absent and its default comes back.
        /// </summary>
        internal const string Pref_ProductKey = "ProductKey";
        internal const string Pref_LegalAgreement = "LegalAgreement";
        internal const string Pref_WMSHistory = "WMSHistory";
        internal const string Pref_WMSUrl = "WMSUrl";
        internal const string Pref_GPUrl = "GPUrl";
        /// <summary>
        /// The saved names are what count, so this key keeps its "Pref_" prefix even though most
        /// other keys have none.
        /// </summary>
        internal const string Pref_WMSUrlsTitles = "Pref_WMSUrlsTitles";
        internal const string Pref_WMSUrls = "Pref_WMSUrls";
        internal const string Pref_WMSLogin = "WMSLogin";
        internal const string Pref_WMSPassword = "WMSPassword";
        internal const string Pref_WMSVersion = "WMSVersion";
        internal const string Pref_WMSServerMaxWidth = "WMSServerMaxWidth";
        internal const string Pref_WMSLayers = "WMSLayers";
        internal const string Pref_WMSStyles = "WMSStyles";
        internal const string Pref_GPLayers = "GPLayers";
        internal const string Pref_CadHistory = "CadHistory";
        internal const string Pref_ProductStatus = "ProductStatus";
        internal const string Pref_FreqGPS = "Freq_GPS";
        internal const string Pref_SymbolSize = "SymbolSize";
        internal const string Pref_LineSize = "LineSize";
        internal const string Pref_AreaSize = "AreaSize";
        internal const string Pref_EtiquetteSize = "EtiquetteSize";
        internal const string Pref_EtiquetteChoice = "EtiquetteChoice";
        internal const string Pref_Projection = "Projection";
        internal const string Pref_Geoide = "Geoide";
        internal const string Pref_Language = "Language";
        internal const string Pref_ExportCSVID = "ExportCSVID";
        /// <summary>
        /// Private keys are only read through the accessors in this class, so other code cannot
        /// reach these settings by key.
        /// </summary>
        private const string Pref_UsingCompass = "UsingCompass";
        /// <summary>
        /// This constant has the same name as the ThinkGeo AreaUnit enum, so inside this class the
        /// bare name means the string and the enum has to be written with its full name.
        /// </summary>
        internal const string AreaUnit = "AreaUnit";
        private const string Pref_Transparency = "Transparency";
        private const string Pref_CoordsGPSCourantes = "CoordsGPSCourantes";
        /// <summary>
        /// The level feature is saved under "Ebubble", and its maximum is under the separate
        /// literal key "Ebubble_level".
        /// </summary>
        private const string Pref_Niveau = "Ebubble";
        private const string Pref_SnapToGrid = "SnapToGrid";
        internal const string Pref_PrecisionGPS = "Precision_GPS";
        internal const string Pref_HauteurAntenneGPS = "HauteurAntenne_GPS";
        internal const string Pref_HauteurLaser = "HauteurLaser";
        internal const string Pref_GpsExterne = "GpsExterne";
        /// <summary>
        /// The saved name differs from the constant's short name, so search by the string when
        /// looking for the stored value.
        /// </summary>
        internal const string Pref_GpsEIC = "EnableInsecureConnection";
        internal const string Pref_FiltreGps = "FiltreGps";
        private const string Pref_ProjectPause = "StartRecordPause";
        private const string Pref_ProjectPausePoint = "StartRecordPausePoint";
        private const string Pref_GeoPortailKey = "GeoPortailKey";
        private const string Pref_GeoPortailLogin = "GeoPortailLogin";
        private const string Pref_GeoPortailPass = "GeoPortailPass";
        private const string Pref_IgnoreMaintenanceWarning = "IgnoreMaintenanceWarning";
        internal const string Pref_RD8000 = "RD8000";
        internal const string Pref_Laser = "Laser";
        internal const string Pref_RD8000_Auto = "RD8000_Auto";
        internal const string Pref_RD8000_AlerteProfondeur_cm = "RD8000_AlerteProfondeur";
        internal const string Pref_RD8000_DiametreCanalisation_cm = "RD8000_DiametreCanalisation";

        /// <summary>
        /// Readonly fixes only each list reference, so entries can still be added or removed; all
        /// the lists start empty.
        /// </summary>
        internal static readonly List<string> geoidesName = new List<string>();
        internal static readonly List<string> geoidesValue = new List<string>();
        internal static readonly List<string> filtresName = new List<string>();
        internal static readonly List<string> filtresValue = new List<string>();
        internal static readonly List<string> languagesValue = new List<string>();
        internal static readonly List<string> languagesName = new List<string>();
        internal static readonly List<string> GpsValue = new List<string>(); 
        internal static readonly List<string> GpsName = new List<string>();

        /// <summary>
        /// Keyed by the antenna type string that is saved under "Antenne_GPS";
        /// getSetting_GpsHauteurAntenne indexes it directly, so it must hold the saved type before
        /// that call.
        /// </summary>
        internal static readonly Dictionary<string, PreferenceWithHeadersActivity.Prefs1Fragment.Antenne> Antennas = new Dictionary<string, PreferenceWithHeadersActivity.Prefs1Fragment.Antenne>();

        /// <summary>
        /// A plain mutable static that starts empty and is shared by every caller in the process.
        /// </summary>
        internal static string GetObjectListFilter = "";

        /// <summary>
        /// Each getter builds the path again on each access, e.g. UserFolder plus "Projets"; none
        /// of them creates the folder.
        /// </summary>
        internal static string GetProjectFolder => Path.Combine(UserFolder, "Projets");
        internal static string GetDicoFolder => Path.Combine(UserFolder, "Dico");
        internal static string GetFontsFolder => Path.Combine(UserFolder, "Fonts");
        internal static string GetExportFolder => Path.Combine(UserFolder, "Export");
        internal static string GetGeoidesFolder => Path.Combine(UserFolder, "Geoides");
        /// <summary>
        /// The projections file sits inside the Geoides folder, so it shares a location with
        /// GetGeoidesFolder.
        /// </summary>
        internal static string GetProjectionsFile => Path.Combine(UserFolder, "Geoides", "Projections.txt");
        /// <summary>
        /// The grids file is in a "Grids" subfolder, which has no folder getter of its own here.
        /// </summary>
        internal static string GetGridsFile => Path.Combine(UserFolder, "Grids", "gr3df97a.txt");

        /// <summary>
        /// The export flags use literal keys rather than the constants above, and each one reads
        /// false until it has been set.
        /// </summary>
        public static bool getSetting_ExportAGI()
        {
            return prefManager.GetBoolean("ExportEtPartageAgi", false);
        }
        public static bool getSetting_ExportPhotos()
        {
            return prefManager.GetBoolean("ExportEtPartagePhotos", false);
        }
        public static bool getSetting_ExportSHP()
        {
            return prefManager.GetBoolean("ExportEtPartageShp", false);
        }
        public static bool getSetting_ExportDXF()
        {
            return prefManager.GetBoolean("ExportEtPartageDxf", false);
        }
        public static bool getSetting_ExportGeoJson()
        {
            return prefManager.GetBoolean("ExportEtPartageGeoJson", false);
        }
        public static bool getSetting_ExportCSV()
        {
            return prefManager.GetBoolean("ExportEtPartageCsv", false);
        }
        public static bool getSetting_ExportCompressed()
        {
            return prefManager.GetBoolean("ExportEtPartageCompress", false);
        }

        /// <summary>
        /// Every setter opens its own editor and calls Commit, which writes synchronously, so the
        /// value is saved before the setter returns.
        /// </summary>
        private static ISharedPreferences prefManager;
        /// <summary>
        /// Used for resource default strings and as the argument to the Bluetooth factories; it
        /// stays held statically after Init.
        /// </summary>
        private static Context context;

        /// <summary>
        /// Calling Init again replaces both references, and all later reads use the new ones.
        /// </summary>
        internal static void Init(ISharedPreferences pref, Context ctx)
        {
            context = ctx;
            prefManager = pref;
        }

        /// <summary>
        /// The licence-gated getters below pass this key to LicenceHelper; an unset key reads as an
        /// empty string.
        /// </summary>
        internal static string getSetting_ProductKey()
        {
            return prefManager.GetString(Pref_ProductKey, "");
        }
        internal static void setSetting_ProductKey(string key)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_ProductKey, key);
            editor.Commit();
        }

        /// <summary>
        /// False until setSetting_legalAgreement(true) has been saved.
        /// </summary>
        internal static bool getSetting_legalAgreement()
        {
            return prefManager.GetBoolean(Pref_LegalAgreement, false);
        }
        internal static void setSetting_legalAgreement(bool val)
        {
            var editor = prefManager.Edit();
            editor.PutBoolean(Pref_LegalAgreement, val);
            editor.Commit();
        }
        internal static void setSetting_IgnoreMaintenanceWarning(bool val)
        {
            var editor = prefManager.Edit();
            editor.PutBoolean(Pref_IgnoreMaintenanceWarning, val);
            editor.Commit();
        }

        internal static bool getSetting_IgnoreMaintenanceWarning()
        {
            return prefManager.GetBoolean(Pref_IgnoreMaintenanceWarning, false);
        }

        /// <summary>
        /// A missing or corrupt JSON value gives an empty list instead of an exception, and so does
        /// a stored "null".
        /// </summary>
        internal static ICollection<string> getWMS_Urls()
        {
            List<string> urls = null;
            try
            {
                var js = prefManager.GetString(Pref_WMSUrls, "");
                urls = JsonConvert.DeserializeObject<List<string>>(js);
            }
            catch { }
            return urls ?? new List<string>();
        }
        /// <summary>
        /// The whole list is serialized again on each call; a null list is saved as "null", which
        /// getWMS_Urls reads back as an empty list.
        /// </summary>
        internal static void setWMS_Urls(List<string> urls)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSUrls, JsonConvert.SerializeObject(urls));
            editor.Commit();
        }
        /// <summary>
        /// Saved under its own key, separate from the URL list, so nothing here keeps the two lists
        /// the same length.
        /// </summary>
        internal static List<string> getWMS_UrlsTitles()
        {
            List<string> urlsTitles = null;
            try
            {
                var js = prefManager.GetString(Pref_WMSUrlsTitles, "");
                urlsTitles = JsonConvert.DeserializeObject<List<string>>(js);
            }
            catch { }
            return urlsTitles ?? new List<string>();
        }
        internal static void setWMS_UrlsTitles(List<string> urlsTitles)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSUrlsTitles, JsonConvert.SerializeObject(urlsTitles));
            editor.Commit();
        }

        /// <summary>
        /// These WMS and GP getters return the raw saved strings, and an unset key reads as empty.
        /// </summary>
        internal static string getWMSUrl()
        {
            return prefManager.GetString(Pref_WMSUrl, "");
        }
        internal static string getGPUrl()
        {
            return prefManager.GetString(Pref_GPUrl, "");
        }
        internal static string getWMSLogin()
        {
            return prefManager.GetString(Pref_WMSLogin, "");
        }
        internal static string getWMSPassword()
        {
            return prefManager.GetString(Pref_WMSPassword, "");
        }

        internal static void setSetting_WMSUrl(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSUrl, value);
            editor.Commit();
        }
        internal static void setSetting_GPUrl(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_GPUrl, value);
            editor.Commit();
        }
        internal static void setSetting_WMSLogin(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSLogin, value);
            editor.Commit();
        }
        internal static void setSetting_WMSPassword(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSPassword, value);
            editor.Commit();
        }

        internal static string getWMSVersion()
        {
            return prefManager.GetString(Pref_WMSVersion, "");
        }

        internal static void setSetting_WMSVersion(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSVersion, value);
            editor.Commit();
        }

        /// <summary>
        /// Saved with PutInt, unlike the sizes further down that are saved as text; it reads 0 when
        /// never set.
        /// </summary>
        internal static int getWMSServerMaxWidth()
        {
            return prefManager.GetInt(Pref_WMSServerMaxWidth, 0);
        }

        internal static void setSetting_WMSServerMaxWidth(int value)
        {
            var editor = prefManager.Edit();
            editor.PutInt(Pref_WMSServerMaxWidth, value);
            editor.Commit();
        }

        internal static string getWMSLayers()
        {
            return prefManager.GetString(Pref_WMSLayers, "");
        }

        internal static void setSetting_WMSLayers(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSLayers, value);
            editor.Commit();
        }
        
        internal static string getWMSStyles()
        {
            return prefManager.GetString(Pref_WMSStyles, "");
        }

        internal static void setSetting_WMSStyles(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_WMSStyles, value);
            editor.Commit();
        }

        internal static string getGPLayers()
        {
            return prefManager.GetString(Pref_GPLayers, "");
        }

        internal static void setSetting_GPLayers(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_GPLayers, value);
            editor.Commit();
        }


        /// <summary>
        /// The same rule as getWMS_Urls: missing or unreadable JSON gives an empty list, and
        /// SetWMSHistory builds on this.
        /// </summary>
        internal static List<string> GetWMSHistory()
        {
            List<string> wmsH = null;
            try
            {
                var js = prefManager.GetString(Pref_WMSHistory, "");
                wmsH = JsonConvert.DeserializeObject<List<string>>(js);
            }
            catch { }
            return wmsH ?? new List<string>();
        }

        /// <summary>
        /// Most recent entry first, capped at 10; an entry already in the list is neither moved nor
        /// saved again.
        /// </summary>
        internal static void SetWMSHistory(string newkey)
        {
            var wmsHistory = GetWMSHistory();
            // List.Contains compares strings exactly, so two URLs that differ only in letter case
            // become separate entries.
            if (!wmsHistory.Contains(newkey))
            {
                // Example: with ten entries [a..j] and new key k, the insert gives eleven, then
                // removing index 10 drops j and leaves [k, a..i].
                wmsHistory.Insert(0, newkey);
                // After one insert the count exceeds 10 by at most one, so removing index 10 drops
                // the oldest entry.
                while (wmsHistory.Count > 10)
                {
                    wmsHistory.RemoveAt(10);
                }
                var editor = prefManager.Edit();
                editor.PutString(Pref_WMSHistory, JsonConvert.SerializeObject(wmsHistory));
                editor.Commit();
            }
        }

        /// <summary>
        /// The CAD history is one opaque string, unlike the WMS history, which is kept as a JSON
        /// list.
        /// </summary>
        internal static string getCadHistory()
        {
            return prefManager.GetString(Pref_CadHistory, "");
        }
        internal static void setSetting_CadHistory(string value)
        {
            var editor = prefManager.Edit();

            editor.PutString(Pref_CadHistory, value);
            editor.Commit();
        }

        internal static int getSetting_GpsFrequency()
        {
            // The stored value is a string, so a non-numeric entry makes int.Parse throw; an
            // absent key falls back to the resource default, which must itself parse as an
            // integer.
            string freq = prefManager.GetString(Pref_FreqGPS, context.GetString(Resource.String.pref_gps_frequency_default));
            return int.Parse(freq);
        }

        /// <summary>
        /// The same rule as the GPS frequency: the value is saved as text, and a missing key uses a
        /// resource default that must parse as an integer.
        /// </summary>
        internal static int getSetting_SymbolSize()
        {
            string size = prefManager.GetString(Pref_SymbolSize, context.GetString(Resource.String.pref_symbol_size_default));
            return int.Parse(size);
        }

        internal static int getSetting_LineSize()
        {
            string size = prefManager.GetString(Pref_LineSize, context.GetString(Resource.String.pref_line_size_default));
            return int.Parse(size);
        }

        /// <summary>
        /// The sketch size and colour are saved as ints under literal keys; the size defaults to 1
        /// and the colour to -1 until set.
        /// </summary>
        internal static int getSetting_CroquisSize()
        {
            return prefManager.GetInt("CroquisSize", 1);
        }
        internal static void setSetting_CroquisSize(int size)
        {
            var editor = prefManager.Edit();
            editor.PutInt("CroquisSize", size);
            editor.Commit();
        }
        internal static int getSetting_CroquisColor()
        {
            return prefManager.GetInt("CroquisColor", -1);
        }
        internal static void setSetting_CroquisColor(int colorId)
        {
            var editor = prefManager.Edit();
            editor.PutInt("CroquisColor", colorId);
            editor.Commit();
        }

        /// <summary>
        /// The same text-to-int rule as the symbol and line sizes.
        /// </summary>
        internal static int getSetting_AreaSize()
        {
            string size = prefManager.GetString(Pref_AreaSize, context.GetString(Resource.String.pref_area_size_default));
            return int.Parse(size);
        }

        internal static int getSetting_EtiquetteSize()
        {
            string size = prefManager.GetString(Pref_EtiquetteSize, context.GetString(Resource.String.pref_etiquette_size_default));
            return int.Parse(size);
        }

        /// <summary>
        /// The caller passes the key, such as Pref_CacheDurationOSM, and every source shares one
        /// resource default.
        /// </summary>
        internal static int getCacheDuration(string prefCacheDuration)
        {
            string cacheDuration = prefManager.GetString(prefCacheDuration, context.GetString(Resource.String.pref_cacheduration_default));
            return int.Parse(cacheDuration);
        }


        /// <summary>
        /// Parsed with the invariant culture, so "2.5" reads as 2.5 whatever the device locale,
        /// while "2,5" throws a FormatException; an empty value gives 0.
        /// </summary>
        internal static float getSetting_GpsPrecisionMax()
        {
            string str = prefManager.GetString(Pref_PrecisionGPS, context.GetString(Resource.String.pref_gpsprecision_default));
            if(string.IsNullOrEmpty(str)) return 0;
            return float.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A flag under a literal key, separate from the precision value, and false until set.
        /// </summary>
        internal static bool getSetting_GpsPrecisionMaxAlert()
        {
            return prefManager.GetBoolean("Precision_GPS_Alert", false);
        }

        /// <summary>
        /// The caller supplies the preference key, and an unset key gives an empty string.
        /// </summary>
        internal static string getGeoPortailData(string prefGeoPortail)
        {
            return prefManager.GetString(prefGeoPortail, "");
        }
        
        /// <summary>
        /// This key and "Antenne_GPS" below are the same literal keys that
        /// getSetting_GpsHauteurAntenne reads, with the same resource defaults.
        /// </summary>
        internal static string getSetting_MethodeAntenneGPS()
        {
            return prefManager.GetString("Methode_Antenne_GPS", context.GetString(Resource.String.pref_MethodeAntenneGPS_Default));
        }

        internal static string getSetting_TypeAntenneGPS()
        {
            return prefManager.GetString("Antenne_GPS", context.GetString(Resource.String.pref_TypeAntenneGPS_Default));
        }

        /// <summary>
        /// Returns the raw manual height text; getSetting_GpsHauteurAntenne parses the same key as
        /// a float.
        /// </summary>
        internal static string getSetting_HauteurManuelAntenneGPS()
        {
            return prefManager.GetString(Pref_HauteurAntenneGPS, context.GetString(Resource.String.pref_HauteurAntenneGPS_Default));
        }
        /// <summary>
        /// Result is the selected antenna's offset for the chosen method plus the manual height,
        /// e.g. offset "0.12" and manual "1.80" give 1.92; type "-1" means no antenna is selected
        /// and only the manual height is used.
        /// </summary>
        internal static float getSetting_GpsHauteurAntenne()
        {
            // Both heights start at 0, so an empty manual height adds nothing to the result.
            float hauteurAntenne = 0;
            float hauteurManuelle = 0;
            string str = prefManager.GetString(Pref_HauteurAntenneGPS, context.GetString(Resource.String.pref_HauteurAntenneGPS_Default));
            if (!string.IsNullOrEmpty(str))
            {
                hauteurManuelle = float.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            // The type and method are read before the "-1" check, so the defaults are resolved
            // even when the manual height alone is returned.
            var typeAntenne = prefManager.GetString("Antenne_GPS", context.GetString(Resource.String.pref_TypeAntenneGPS_Default));
            var methA = prefManager.GetString("Methode_Antenne_GPS", context.GetString(Resource.String.pref_MethodeAntenneGPS_Default));
            // Method "-1" is mapped to "0" so that the Methodes lookup below uses key "0".
            if (methA == "-1") methA = "0";

            if (typeAntenne == "-1")
            {
                return hauteurManuelle;
            }

            // Throws KeyNotFoundException when the stored type is not a key of Antennas, so
            // Antennas must be filled before this is called.
            var antennes = Antennas[typeAntenne];
            var hauteurM = antennes.Methodes[methA]._Value;
            // The method value is stored as text and parsed with the invariant culture, the same
            // rule as the manual height.
            hauteurAntenne = float.Parse(hauteurM, NumberStyles.Float, CultureInfo.InvariantCulture);

            return hauteurAntenne + hauteurManuelle;
        }

        /// <summary>
        /// Empty text gives 0; otherwise the text is parsed with the invariant culture, the same
        /// rule as the antenna height.
        /// </summary>
        internal static float getSetting_HauteurLaser()
        {
            float hauteurLaser = 0;
            string str = prefManager.GetString(Pref_HauteurLaser, context.GetString(Resource.String.pref_HauteurLaser_Default));
            if (!string.IsNullOrEmpty(str))
            {
                hauteurLaser = float.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return hauteurLaser;
        }

        /// <summary>
        /// The saved key and ProjectionManager.ProjectionStyleLambert93 are passed to
        /// DeserializeOrDefault, with the Lambert93 style as the fallback argument.
        /// </summary>
        internal static TELTEREXProjectionStyle getSetting_Projection()
        {
            var key = prefManager.GetString(Pref_Projection, context.GetString(Resource.String.pref_projection_default));
            return ProjectionManager.DeserializeOrDefault(key, ProjectionManager.ProjectionStyleLambert93);
        }
        internal static string getSetting_Geoide()
        {
            return prefManager.GetString(Pref_Geoide, context.GetString(Resource.String.pref_geoide_default));
        }
        /// <summary>
        /// The full type name is needed because AreaUnit alone is this class's string constant.
        /// </summary>
        internal static ThinkGeo.MapSuite.Shapes.AreaUnit getSetting_AreaUnit()
        {
            var key = prefManager.GetString(AreaUnit, context.GetString(Resource.String.pref_areaunit_default));
            // Only the exact string "m²" selects square metres; any other stored value, including
            // an empty one, gives hectares.
            if(key == "m²") return ThinkGeo.MapSuite.Shapes.AreaUnit.SquareMeters;
            return ThinkGeo.MapSuite.Shapes.AreaUnit.Hectares;
        }
        /// <summary>
        /// The resource default goes through Boolean.Parse before GetBoolean runs, so it must read
        /// "true" or "false" even when a saved value exists, or a FormatException is thrown.
        /// </summary>
        internal static bool getSetting_UsingCompass()
        {
            return prefManager.GetBoolean(Pref_UsingCompass, Boolean.Parse(context.GetString(Resource.String.pref_compass_default)));
        }
        /// <summary>
        /// The same pattern: the resource default must parse as a boolean on every call.
        /// </summary>
        internal static bool getSetting_GpsEIC()
        {
            return prefManager.GetBoolean(Pref_GpsEIC, Boolean.Parse(context.GetString(Resource.String.pref_gps_EnableInsecureConnection_default)));
        }
        internal static bool getSetting_Transparency()
        {
            return prefManager.GetBoolean(Pref_Transparency, Boolean.Parse(context.GetString(Resource.String.pref_transparent_default)));
        }
        /// <summary>
        /// The stored value must be an integer string or int.Parse throws.
        /// </summary>
        internal static int getSetting_EtiquetteChoice()
        {
            return int.Parse(prefManager.GetString(Pref_EtiquetteChoice, context.GetString(Resource.String.pref_etiquettechoice_default)));
        }
        /// <summary>
        /// The same boolean-resource rule as the compass and transparency flags.
        /// </summary>
        internal static bool getSetting_CoordsGPSCourantes()
        {
            return prefManager.GetBoolean(Pref_CoordsGPSCourantes, Boolean.Parse(context.GetString(Resource.String.pref_CoordsGPSCourantes_default)));
        }
        /// <summary>
        /// The option counts only when the product key passes the serial check for DeviceId, its
        /// maintenance date is past the threshold, and the stored flag is set; DeviceId must be
        /// assigned before this is called.
        /// </summary>
        internal static bool getSetting_LayersManager()
        {
            // && stops at the first false, so the maintenance date and the saved flag are only
            // checked after the serial check passes; the product key is read again for each
            // LicenceHelper call.
            return Core.LicenceHelper.AndroidSerialNumberOK(getSetting_ProductKey(), DeviceId) > 0 && Core.LicenceHelper.MaintenanceDate(getSetting_ProductKey()) > new DateTime(2019, 1, 1) && prefManager.GetBoolean("LayersManager", false);
        }
        internal static bool getSetting_BtnAccesRapide()
        {
            // Unlike the layers manager this flag defaults to true, so once licensing passes the
            // button shows unless the user turned it off.
            return Core.LicenceHelper.AndroidSerialNumberOK(getSetting_ProductKey(), DeviceId) > 0 && Core.LicenceHelper.MaintenanceDate(getSetting_ProductKey()) > new DateTime(2019, 8, 1) && prefManager.GetBoolean("BtnAccesRapide", true);
        }
        /// <summary>
        /// Saves only the user's choice; getSetting_LayersManager still applies the licence checks
        /// on top of it.
        /// </summary>
        internal static void setSetting_LayersManager(bool enabled)
        {
            var editor = prefManager.Edit();
            editor.PutBoolean("LayersManager", enabled);
            editor.Commit();
        }

        /// <summary>
        /// Only the serial check applies here, with no maintenance threshold, and the saved flag
        /// defaults to false.
        /// </summary>
        internal static bool getSetting_Niveau()
        {
            return Core.LicenceHelper.AndroidSerialNumberOK(getSetting_ProductKey(), DeviceId) > 0 && prefManager.GetBoolean(Pref_Niveau, false);
        }
        /// <summary>
        /// The default is the literal "0", but any saved text that is not an integer makes
        /// int.Parse throw.
        /// </summary>
        internal static int getSetting_NiveauMaximum()
        {
            string str = prefManager.GetString("Ebubble_level", "0");
            return int.Parse(str);
        }
        /// <summary>
        /// The same boolean-resource rule as the other flags.
        /// </summary>
        internal static bool getSetting_SnapToGrid()
        {
            return prefManager.GetBoolean(Pref_SnapToGrid, Boolean.Parse(context.GetString(Resource.String.pref_SnapToGrid_default)));
        }

        /// <summary>
        /// Both pause flags take their defaults from resource strings that must parse as booleans.
        /// </summary>
        internal static bool getSetting_ProjectStartPaused()
        {
            return prefManager.GetBoolean(Pref_ProjectPause, Boolean.Parse(context.GetString(Resource.String.pref_StartRecordPause_default)));
        }
        internal static bool getSetting_ProjectStartPausedPoint()
        {
            return prefManager.GetBoolean(Pref_ProjectPausePoint, Boolean.Parse(context.GetString(Resource.String.pref_StartRecordPausePoint_default)));
        }
        /// <summary>
        /// Returned as raw text with no parsing or validation.
        /// </summary>
        internal static string getSetting_FiltreGps()
        {
            return prefManager.GetString(Pref_FiltreGps, context.GetString(Resource.String.pref_filtregps_default));
        }

        /// <summary>
        /// An empty string means no language has been saved.
        /// </summary>
        internal static string getSetting_Language()
        {
            return prefManager.GetString(Pref_Language, "");
        }
        internal static void setSetting_Language(string value)
        {
            var editor = prefManager.Edit();
            editor.PutString(Pref_Language, value);
            editor.Commit();
        }
        /// <summary>
        /// The caller's key is written directly, so this can set any boolean preference; it is
        /// separate from the parameterless getSetting_ExportCSV, which reads "ExportEtPartageCsv".
        /// </summary>
        internal static void setSetting_ExportCSV(string key, bool value)
        {
            var editor = prefManager.Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        /// <summary>
        /// Reads any boolean key and gives false when unset; it overloads the parameterless export
        /// getter.
        /// </summary>
        internal static bool getSetting_ExportCSV(string key)
        {
            return prefManager.GetBoolean(key, false);
        }

        /// <summary>
        /// Returns null for the default, "none" and the built-in receiver names, so callers treat
        /// null as "no Bluetooth receiver"; any other value is the paired device name to connect
        /// to.
        /// </summary>
        internal static string getSetting_GpsExterne()
        {
            // The default is passed in and also compared against below, so an unset preference
            // returns null.
            string str = prefManager.GetString(Pref_GpsExterne, context.GetString(Resource.String.pref_Gps_Default));
            // Each comparison is an exact, case-sensitive string match against resource strings
            // and fixed names.
            if (str == context.GetString(Resource.String.pref_Gps_Default) || str == context.GetString(Resource.String.pref_TypeGps_valNone) ||
                str == context.GetString(Resource.String.pref_TypeGps_valTMM) || str == "GpsInterne" || str == "GNSS" || str == "TMM" || str == "Space")
            {
                return null;
            }
            return str;
        }
        /// <summary>
        /// Builds a detector on every read when the laser option is on; it casts the stored context
        /// to Activity, so Init must have been given an Activity for this to work.
        /// </summary>
        internal static BaseBTLaserListener theLaser
        {
            get
            {
                if (GetSetting_Laser())
                {
                    return BTLaserFactory.GetLaser((Android.App.Activity)context);
                }
                return null;
            }
        }
        /// <summary>
        /// The resource default must parse as a boolean, or the FormatException is thrown before
        /// the saved value is read.
        /// </summary>
        internal static bool GetSetting_Laser()
        {
            return prefManager.GetBoolean(Pref_Laser, Boolean.Parse(context.GetString(Resource.String.pref_laser_default)));
        }
        
        /// <summary>
        /// Unlike theLaser this ignores the RD8000 setting; callers check getSetting_RD8000
        /// themselves.
        /// </summary>
        internal static BaseBTDetectorListener theRD8000
        {
            get
            {
                // A factory call runs on each read, and it gets the stored context with no
                // Activity cast.
                return BTDetectorFactory.GetDetector(context);
            }
        }
        /// <summary>
        /// Gated like the quick-access button: the serial check, then the maintenance threshold,
        /// then the saved flag, whose default comes from a resource boolean.
        /// </summary>
        internal static bool getSetting_RD8000()
        {
            return Core.LicenceHelper.AndroidSerialNumberOK(getSetting_ProductKey(), DeviceId) > 0 && Core.LicenceHelper.MaintenanceDate(getSetting_ProductKey()) > new DateTime(2019, 8, 1)
          && prefManager.GetBoolean(Pref_RD8000, Boolean.Parse(context.GetString(Resource.String.pref_RD8000_default)));
        }

        /// <summary>
        /// The default comes from the pref_RD8000_5Hz_default resource, which must parse as a
        /// boolean.
        /// </summary>
        internal static bool getSetting_RD8000_EnregAuto()
        {
            return prefManager.GetBoolean(Pref_RD8000_Auto, Boolean.Parse(context.GetString(Resource.String.pref_RD8000_5Hz_default)));
        }

        /// <summary>
        /// An empty value yields 0 instead of throwing; other non-numeric text still throws.
        /// </summary>
        internal static int getSetting_RD8000_AlerteProfondeur_cm()
        {
            var defaut = context.GetString(Resource.String.pref_RD8000_AlerteProfondeur_default);
            var str = prefManager.GetString(Pref_RD8000_AlerteProfondeur_cm, defaut);
            if(string.IsNullOrEmpty(str)) return 0;
            return int.Parse(str);
        }

        /// <summary>
        /// The same empty-to-0 rule as the depth alert, with the test written the other way round.
        /// </summary>
        internal static int getSetting_RD8000_DiametreCanalisation_cm()
        {
            var defaut = context.GetString(Resource.String.pref_RD8000_DiametreCanalisation_default);
            var str = prefManager.GetString(Pref_RD8000_DiametreCanalisation_cm, defaut);
            if (!string.IsNullOrEmpty(str)) return int.Parse(str);
            return 0;
        }

        /// <summary>
        /// A public mutable field that stays null until assigned; every licence-gated getter passes
        /// it to AndroidSerialNumberOK.
        /// </summary>
        public static string DeviceId;

        #region MAP

        /// <summary>
        /// The tile cache root is separate from UserFolder, so clearing the user folder does not
        /// clear the caches.
        /// </summary>
        public const string TileCachePath = @"/mnt/sdcard/MapSuiteData/TileCaches";
        /// <summary>
        /// Each cache-duration key is meant to be passed to getCacheDuration, and each is paired
        /// with the cache id that follows it.
        /// </summary>
        internal const string Pref_CacheDurationOSM = "CacheDurationOSM";
        /// <summary>
        /// The ids name the tile cache folders; changing one makes the app start from an empty
        /// cache for that source.
        /// </summary>
        internal const string TileCacheOsmId = "OSM_v799";
        /// <summary>
        /// The same key and cache id pairing as OSM.
        /// </summary>
        internal const string Pref_CacheDurationGM0 = "CacheDurationGM0";
        internal const string TileCacheGM0Id = "GM0_v799";
        /// <summary>
        /// The same key and cache id pairing.
        /// </summary>
        internal const string Pref_CacheDurationGM2 = "CacheDurationGM2";
        internal const string TileCacheGM2Id = "GM2_v799";
        /// <summary>
        /// The same key and cache id pairing for WMS.
        /// </summary>
        internal const string Pref_CacheDurationWMS = "CacheDurationWMS";
        internal const string TileCacheWmsId = "WMS_v799";
        /// <summary>
        /// The same key and cache id pairing for GP.
        /// </summary>
        internal const string Pref_CacheDurationGP = "CacheDurationGP";
        internal const string TileCacheGPId = "GP_v799";

        #endregion MAP

    }
}
