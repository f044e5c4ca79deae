/*
 * Builds the app's settings screens: an Android preference activity shows a list of headers, and
 * each header opens one of the preference fragments nested inside it. Each fragment loads its own
 * XML screen, fills in the summary text from the stored values, and attaches change handlers that
 * rebuild that summary when the user edits a value. Choices come from lists shared in Global
 * (languages, GPS devices, antennas, filters, geoids), and a licence check on the product key and
 * device id enables or locks some entries. The chosen language is applied as the process-wide Java
 * default locale and written into the resources configuration. Tile-cache screens open SQLite tile
 * caches to show their file size on disk and to clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Preferences;
using Android.Content;

using ObsaNex.Droid.Dialogs;
using ObsaNex.Core;
using ObsaNex.Core.Projection;
using Android.Content.Res;
using Android.Bluetooth;

using ThinkGeo.MapSuite;
using System.IO;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite.Layers;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Globalization;
using ThinkGeo.MapSuite.Android;
using CatalystFacadeDemo.Droid;
using ObsaNex.Droid.Activities;
using System.IO.Compression;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// The activity handles keyboard, orientation and screen-size changes itself, so Android calls
    /// OnConfigurationChanged instead of recreating it. Fragments open only if IsValidFragment
    /// accepts their names.
    /// </summary>
    [Activity(Label = "@string/Configuration_d_ObsaNex", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation |Android.Content.PM.ConfigChanges.ScreenSize, Name = "com.telterex.obsanex.PreferenceWithHeadersActivity", Theme = "@style/CustomActionBarTheme")]
	public class PreferenceWithHeadersActivity : PreferenceActivity
	{
        #region Overrides

        /// <summary>
        /// The action-bar home arrow, turned on in OnCreate, behaves like the back key. Any other
        /// item goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The new configuration can carry the system locale, so the stored language is applied
        /// again after the base class has handled the change.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Without this call, rotating the device could show the header texts in the system
            // language instead of the language the user chose.
            ApplyLanguage(this.Resources);
        }

        /// <summary>
        /// Sets the locale of the stored language on the resources, so the strings read after it
        /// are in that language (at start, and on return from the settings).
        /// </summary>
        internal static void ApplyLanguage(Android.Content.Res.Resources resources)
        {
            // The stored value is one of the lowercase keys matched below, or anything else, which
            // falls back to English.
            string language = Global.getSetting_Language();
            // English is set first so that a value not matched by any case keeps English, not the
            // locale left over from an earlier call.
            Java.Util.Locale.Default = Java.Util.Locale.English;
            switch (language)
            {
                case "francais":
                    Java.Util.Locale.Default = Java.Util.Locale.French;
                    break;
                case "espagnol":
                    Java.Util.Locale.Default = new Java.Util.Locale("es", "ES");
                    break;
                case "portugais":
                    Java.Util.Locale.Default = new Java.Util.Locale("pt", "PT");
                    break;
                case "allemand":
                    Java.Util.Locale.Default = Java.Util.Locale.German;
                    break;
                case "italien":
                    Java.Util.Locale.Default = Java.Util.Locale.Italian;
                    break;
                case "russe":
                    Java.Util.Locale.Default = new Java.Util.Locale("ru", "RU");
                    break;
            }
            // Both the Locale field and SetLocale are set, and UpdateConfiguration then pushes the
            // configuration into the resources, so strings loaded afterwards use the new locale.
            resources.Configuration.Locale = Java.Util.Locale.Default;
            resources.Configuration.SetLocale(Java.Util.Locale.Default);
            resources.UpdateConfiguration(resources.Configuration, resources.DisplayMetrics);
        }

        /// <summary>
        /// The language header is handled here with a dialog, not a fragment. Every header,
        /// including that one, then also goes to the base class.
        /// </summary>
        public override void OnHeaderClick(Header header, int position)
        {
            // The language header is identified by its resource id from the headers XML.
            if (header.Id == Resource.Id.header_language)
            {
                // The dialog labels come from languagesName, and the checked row is the index of
                // the stored value in languagesValue. FindIndex returns -1 when the value is
                // missing, so no row is checked. The two lists are read by the same index.
                AlertDialog.Builder builder = new AlertDialog.Builder(this).SetSingleChoiceItems(Global.languagesName.ToArray(), Global.languagesValue.FindIndex(l => l == Global.getSetting_Language()), (object sender, DialogClickEventArgs args) =>
                {
                    // The row the user tapped is mapped to its stored key through the same index.
                    // For example, row 2 stores languagesValue[2].
                    Global.setSetting_Language(Global.languagesValue[args.Which]);
                    (sender as AlertDialog).Dismiss();
                    // InvalidateHeaders makes the activity call OnBuildHeaders again, which
                    // redraws the language header with the icon of the new choice.
                    InvalidateHeaders();
                });
                builder.Show();
            }
            base.OnHeaderClick(header, position);
        }

        /// <summary>
        /// Headers come from the XML resource. Only the language header is changed afterwards,
        /// getting the flag icon of the stored language.
        /// </summary>
        public override void OnBuildHeaders(IList<Header> target)
        {
            LoadHeadersFromResource(Resource.Xml.preference_headers, target);
            foreach (Header header in target)
            {
                if (header.Id == Resource.Id.header_language)
                {
                    header.IconRes = getLanguageIcon(Global.getSetting_Language());
                }
            }
        }

        /// <summary>
        /// Android opens only fragments this method accepts. Here a name is accepted only if it
        /// equals the Java class name of a nested type deriving from PreferenceFragment. Names
        /// built by hand, as in Prefs5Fragment, must therefore match that Java name exactly.
        /// </summary>
        protected override bool IsValidFragment(string fragmentName)
        {
            return typeof(PreferenceWithHeadersActivity).GetNestedTypes()
                .Where(t => typeof(PreferenceFragment).IsAssignableFrom(t))
                .Any(t => Java.Lang.Class.FromType(t).Name == fragmentName);
        }

        /// <summary>
        /// The up arrow enabled here is handled by OnOptionsItemSelected.
        /// </summary>
        protected override void OnCreate(Bundle savedInstance)
        {
            base.OnCreate(savedInstance);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        /// <summary>
        /// Maps a stored language key to its flag icon. A null, empty or unknown key gives the
        /// English flag.
        /// </summary>
        private int getLanguageIcon(string lgValue)
        {
            switch (lgValue)
            {
                case "francais":
                    return Resource.Mipmap.fr;
                case "allemand":
                    return Resource.Mipmap.de;
                case "espagnol":
                    return Resource.Mipmap.es;
                case "italien":
                    return Resource.Mipmap.it;
                case "russe":
                    return Resource.Mipmap.ru;
                case "portugais":
                    return Resource.Mipmap.pt;
                default:
                    return Resource.Mipmap.en;
            }
        }

        /// <summary>
        /// Builds the text shown under a language entry. The value is lowercased before the lookup,
        /// so "Francais" finds the entry for "francais". An unknown value is shown as its
        /// lowercased raw text. When changed is true, a line break and the restart hint string are
        /// appended.
        /// </summary>
        private string GetLanguageSummary(string value, bool changed)
        {
            string summary = "";
            value = value.ToLower();
            int Id = Global.languagesValue.ToList<string>().IndexOf(value);
            if (Id < 0)
            {
                summary += value;
            }
            else
            {
                summary += Global.languagesName.ElementAt<string>(Id);
            }
            if (changed)
            {
                summary += System.Environment.NewLine + GetString(Resource.String.Setting_Help_Restart_Enter);
            }
            return summary;
        }

        /// <summary>
        /// The GPS screen: external GPS source, receiving antenna and its method, GPS filter,
        /// accuracy and antenna height. The nested Antenne and Methode types describe the entries
        /// held in Global.Antennas.
        /// </summary>
        public class Prefs1Fragment : PreferenceFragment
        {
            /// <summary>
            /// One antenna choice, identified by its key in Global.Antennas. Its methods are keyed
            /// by string in Methodes, and those keys become the entry values of the method list.
            /// </summary>
            public class Antenne
            {
                private readonly string _Fournisseur;
                private readonly string _ID;
                private readonly string _Name;
                /// <summary>
                /// Keys of this dictionary are the values stored by the method preference. The
                /// change handler selects key "0" after an antenna switch, so that key is looked up
                /// for any antenna whose method list is enabled.
                /// </summary>
                public Dictionary<string, Methode> Methodes;

                public Antenne(string ID, string Fournisseur, string Name)
                {
                    this._ID = ID;
                    this._Fournisseur = Fournisseur;
                    this._Name = Name;
                    Methodes = new Dictionary<string, Methode>();
                }
                public override string ToString()
                {
                    // The ID "-1" marks the entry that has no provider. Its label is the name
                    // alone, and the method list is disabled for it.
                    if (this._ID.Equals("-1"))
                    {
                        return this._Name;
                    }
                    else
                    {
                        return this._Fournisseur + " - " + this._Name;
                    }
                }
            }

            /// <summary>
            /// One method of an antenna. Its label is built as "Name - Value".
            /// </summary>
            public class Methode
            {
                public string _ID;
                public string _Name;
                public string _Value;

                public Methode(string ID,string Name,string Value) {
                    this._ID = ID;
                    this._Name = Name;
                    this._Value = Value;
                }
                public override string ToString()
                {
                    return this._Name + " - " + this._Value;
                }
            }


            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // The preferences must be loaded from XML before any FindPreference call, or those
                // lookups would find nothing.
                this.AddPreferencesFromResource(Resource.Xml.prefs_gps);

                //// Catalyst 
                Preference cat = FindPreference("configurecatalyst");
                // The click opens a separate activity in the same app for configuring that
                // receiver.
                cat.PreferenceClick += (object a, Preference.PreferenceClickEventArgs b) =>
                {
                    Intent intent = new Intent();
                    intent.SetClass( Context, typeof(CatalystFacadeDemo.Droid.MainActivity));
                    this.StartActivity(intent);
                };
                // The entry is removed unless the stored external GPS setting equals this exact
                // string. The comparison is case-sensitive.
                if (Global.getSetting_GpsExterne() != "Catalyst")
                {
                    PreferenceScreen.RemovePreference(cat);
                }

                // Fournisseur GPS Externe
                ListPreference gpsext = (ListPreference)FindPreference(Global.Pref_GpsExterne);
                // The summary starts with the raw stored value, and no restart hint at first
                // display.
                gpsext.Summary = getGpsExterneSummary(gpsext.Value, false);

                gpsext.PreferenceChange += OnGpsExternePreferenceChange;
				// The source can be edited only when the licence check returns a value above zero.
				// Otherwise the entry stays visible but disabled.
				gpsext.Enabled = LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0;

                //renseigne la liste des périphérique recherché
                if (BluetoothAdapter.DefaultAdapter != null && BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    ICollection<BluetoothDevice> ZeList = BluetoothAdapter.DefaultAdapter.BondedDevices;

                    foreach (BluetoothDevice ZeDevice in ZeList)
                    {
                        // Devices whose names start with any of the listed prefixes are left out.
                        // A name already in GpsValue is skipped, so opening this screen again adds
                        // no duplicates to the shared lists.
                        if (!ZeDevice.Name.StartsWith("RD8K") && !ZeDevice.Name.StartsWith("RDMRX") && !ZeDevice.Name.StartsWith("RD8100") && !ZeDevice.Name.StartsWith("81MXP") && !ZeDevice.Name.StartsWith("PCMx") && !Global.GpsValue.Contains(ZeDevice.Name))
                        {
                            // Paired devices are added once to the shared Global lists.
                            Global.GpsName.Add(ZeDevice.Name );
                            Global.GpsValue.Add(ZeDevice.Name);
                        }
                    }

                }
                // The lists are set after the summary and handler. GpsName and GpsValue are filled
                // in step, so entries and values keep the same order.
                gpsext.SetEntries(Global.GpsName.ToArray());
                gpsext.SetEntryValues(Global.GpsValue.ToArray());

                //// Antenne Réception GPS

                gpsext = (ListPreference)FindPreference("Antenne_GPS");
                // Labels come from Antenne.ToString and values from the dictionary keys. A
                // Dictionary enumerates Values and Keys in matching order, so label i belongs to
                // key i.
                string[] array = Global.Antennas.Values.ToList<Antenne>().ConvertAll<string>(p => { return p.ToString(); }).ToArray<string>();
                gpsext.SetEntries(array);
                gpsext.SetEntryValues(Global.Antennas.Keys.ToArray<string>());

                gpsext.PreferenceChange += OnAntenneGPSPreferenceChange;
                // The summary looks up the stored antenna key, so that key has to exist in
                // Global.Antennas.
                gpsext.Summary = Global.Antennas[gpsext.Value].ToString();

                ListPreference GPSM = (ListPreference)FindPreference("Methode_Antenne_GPS");
                // The method list is enabled only when the stored antenna is not the "-1" entry.
                GPSM.Enabled = !gpsext.Value.Equals("-1");
                // The method list is rebuilt from the stored antenna's Methodes. Labels use "Name
                // - Value", and the keys become the stored values.
                array = Global.Antennas[gpsext.Value].Methodes.Values.ToList<Methode>().ConvertAll<string>(p => { return p.ToString(); }).ToArray<string>();
                GPSM.SetEntries(array);
                GPSM.SetEntryValues(Global.Antennas[gpsext.Value].Methodes.Keys.ToArray<string>());

                GPSM.PreferenceChange += OnMethodeAntenneGPSPreferenceChange;
                // A disabled list keeps whatever summary the XML gave it. Only an enabled list is
                // looked up by its stored method key.
                if (GPSM.Enabled)
                {
                    GPSM.Summary = Global.Antennas[gpsext.Value].Methodes[GPSM.Value].ToString();
                }


                //// Filtre GPS

                gpsext = (ListPreference)FindPreference(Global.Pref_FiltreGps);

                gpsext.Summary = getFiltreGpsSummary(gpsext.Value);
                gpsext.PreferenceChange += OnFiltreGpsPreferenceChange;

                gpsext.SetEntries(Global.filtresName.ToArray());
                gpsext.SetEntryValues(Global.filtresValue.ToArray());

                // Gps precision
                EditTextPreference gpsprecision = (EditTextPreference)FindPreference(Global.Pref_PrecisionGPS);
                gpsprecision.Summary = getGpsPrecisionSummary(gpsprecision.Text);
                gpsprecision.PreferenceChange += OnGpsPrecisionPreferenceChange;

                //gps hauteur antenne
                EditTextPreference gpshauteur = (EditTextPreference)FindPreference(Global.Pref_HauteurAntenneGPS);
                gpshauteur.Summary = getGpsHauteurAntenneSummary(gpshauteur.Text);
                gpshauteur.PreferenceChange += OnGpsHauteurAntennePreferenceChange;
            }

            /// <summary>
            /// Android raises the change event before the new value is stored. For that reason the
            /// summary is read from e.NewValue, combined with the antenna that is already stored.
            /// </summary>
            private void OnMethodeAntenneGPSPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                ListPreference A = (ListPreference)FindPreference("Antenne_GPS");
                ListPreference GPSM = (ListPreference)FindPreference("Methode_Antenne_GPS");

                GPSM.Summary = Global.Antennas[A.Value].Methodes[e.NewValue.ToString()].ToString();
            }

            /// <summary>
            /// When the antenna changes, the method list is rebuilt for it and reset to the method
            /// keyed "0".
            /// </summary>
            private void OnAntenneGPSPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                ListPreference A = (ListPreference)FindPreference("Antenne_GPS");
                A.Summary = Global.Antennas[e.NewValue.ToString()].ToString();
                //activation du combo des méthodes sur réception gps
                ListPreference GPSM = (ListPreference)FindPreference("Methode_Antenne_GPS");
                // Selecting the "-1" entry disables the method list.
                GPSM.Enabled = !e.NewValue.Equals("-1");
                GPSM.SetEntries(Global.Antennas[e.NewValue.ToString()].Methodes.Values.ToList<Methode>().ConvertAll<string>(p => { return p.ToString(); }).ToArray<string>());
                GPSM.SetEntryValues(Global.Antennas[e.NewValue.ToString()].Methodes.Keys.ToArray<string>());
                // The stored method is reset so it stays valid for the new antenna. The summary
                // lookup below expects every enabled antenna to hold a method keyed "0".
                GPSM.Value = "0";
                if (GPSM.Enabled)
                {
                    GPSM.Summary = Global.Antennas[e.NewValue.ToString()].Methodes["0"].ToString();
                }
                else
                {
                    // A disabled method list shows an empty summary.
                    GPSM.Summary = "";
                }
            }

            private void OnGpsExternePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                ListPreference gpsext = (ListPreference)FindPreference(Global.Pref_GpsExterne);
                // The stored value is still the old one while the event runs. Comparing it with
                // the new value decides whether the restart hint is added.
                gpsext.Summary = getGpsExterneSummary(e.NewValue.ToString(), gpsext.Value != e.NewValue.ToString());
            }

            /// <summary>
            /// Returns the raw value, plus a line break and the restart hint when changed is true.
            /// </summary>
            private string getGpsExterneSummary(string value, bool changed)
            {
                string summary = value;
                if (changed)
                {
                    summary += System.Environment.NewLine + GetString(Resource.String.Setting_Help_Restart_Enter);
                }
                return summary;
            }

            /// <summary>
            /// Looks the value up in filtresValue and returns the matching entry of filtresName. An
            /// unmatched value is shown as raw text.
            /// </summary>
            private string getFiltreGpsSummary(string value)
            {
                int Id = Global.filtresValue.ToList<string>().IndexOf(value);
                if (Id < 0)
                {
                    return value;
                }
                return Global.filtresName.ElementAt<string>(Id);
            }

            private void OnFiltreGpsPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                ListPreference gpsfiltre = (ListPreference)FindPreference(Global.Pref_FiltreGps);
                gpsfiltre.Summary = getFiltreGpsSummary(e.NewValue.ToString());
            }

            /// <summary>
            /// Both "0" and empty or null mean no accuracy is set. Any other text, including "0.0",
            /// is put into the accuracy format string unchanged.
            /// </summary>
            private string getGpsPrecisionSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_Gps_Accuracy_None);
                }
                else
                {

                    return string.Format(GetString(Resource.String.Setting_Help_Gps_Precision), value);
                }
            }

            private void OnGpsPrecisionPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference gpsprecision = (EditTextPreference)FindPreference(Global.Pref_PrecisionGPS);
                gpsprecision.Summary = getGpsPrecisionSummary(e.NewValue.ToString());
            }

            /// <summary>
            /// "0" and empty or null show the not-set text. Other text is parsed as a decimal
            /// number.
            /// </summary>
            private string getGpsHauteurAntenneSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_null);
                }
                else
                {
                    // The invariant culture expects a dot as the decimal point, and the Currency
                    // style also allows thousands separators, a sign and parentheses. For example
                    // "1.80" becomes 1.80, while text that is not a number throws a
                    // FormatException. The parsed number is then formatted with the current
                    // culture.
                    decimal height = decimal.Parse(value, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture);
                    return string.Format(GetString(Resource.String.Setting_Help_Antenna_Height), height);
                }
            }

            private void OnGpsHauteurAntennePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference gpshauteur = (EditTextPreference)FindPreference(Global.Pref_HauteurAntenneGPS);
                gpshauteur.Summary = getGpsHauteurAntenneSummary(e.NewValue.ToString());
            }

        }
        /// <summary>
        /// The display screen: label choice, symbol, line, area and label sizes, projection, geoid
        /// and area unit.
        /// </summary>
        public class Prefs2Fragment : PreferenceFragment
        {
            /// <summary>
            /// Copies of the Global geoid names and values, taken in OnCreate and used by
            /// GetGeoideSummary.
            /// </summary>
            string[] arrayGeoidesName;
            string[] arrayGeoidesValue;
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_affichage);
                // Geoid names and values are parallel, as in Global.
                arrayGeoidesName = Global.geoidesName.ToArray();
                arrayGeoidesValue = Global.geoidesValue.ToArray();

                ListPreference EtiquetteChoice = (ListPreference)FindPreference(Global.Pref_EtiquetteChoice);
                // FindIndexOfValue returns -1 for a value that is not among the entries. In that
                // case the raw value is shown instead of an entry label.
                int etiquetteIndex = EtiquetteChoice.FindIndexOfValue(EtiquetteChoice.Value);
                EtiquetteChoice.Summary = etiquetteIndex < 0 ? EtiquetteChoice.Value : EtiquetteChoice.GetEntries()[etiquetteIndex];
                EtiquetteChoice.PreferenceChange += OnEtiquetteChoicePreferenceChange;

                EditTextPreference SymbolSize = (EditTextPreference)FindPreference(Global.Pref_SymbolSize);
                SymbolSize.Summary = this.GetSymbolSizeSummary(SymbolSize.Text);
                SymbolSize.PreferenceChange += OnSymbolSizePreferenceChange;

                EditTextPreference LineSize = (EditTextPreference)FindPreference(Global.Pref_LineSize);
                LineSize.Summary = this.GetLineSizeSummary(LineSize.Text);
                LineSize.PreferenceChange += OnLineSizePreferenceChange;

                EditTextPreference AreaSize = (EditTextPreference)FindPreference(Global.Pref_AreaSize);
                AreaSize.Summary = this.GetAreaSizeSummary(AreaSize.Text);
                AreaSize.PreferenceChange += OnAreaSizePreferenceChange;

                EditTextPreference EtiquetteSize = (EditTextPreference)FindPreference(Global.Pref_EtiquetteSize);
                EtiquetteSize.Summary = this.GetEtiquetteSizeSummary(EtiquetteSize.Text);
                EtiquetteSize.PreferenceChange += OnEtiquetteSizePreferenceChange;

                CustomProjectionListPreference Projection = (CustomProjectionListPreference)FindPreference(Global.Pref_Projection);
                // The summary is the text form of the stored projection object.
                Projection.Summary = Global.getSetting_Projection().ToString();
                Projection.PreferenceChange += OnProjectionPreferenceChange;

                CustomGeoideListPreference Geoide = (CustomGeoideListPreference)FindPreference(Global.Pref_Geoide);
                // The geoid summary is read from the Global setting, not from the preference's own
                // value.
                Geoide.Summary = GetGeoideSummary(Global.getSetting_Geoide());
                Geoide.PreferenceChange += OnGeoidePreferenceChange;

                // This preference's key is Global.AreaUnit, and its summary is the stored value as
                // it is.
                ListPreference AreaUnit = (ListPreference)FindPreference(Global.AreaUnit);
                AreaUnit.Summary = AreaUnit.Value;
                AreaUnit.PreferenceChange += OnAreaUnitPreferenceChange;
            }
            private void OnEtiquetteChoicePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                ListPreference EtiquetteChoice = (ListPreference)FindPreference(Global.Pref_EtiquetteChoice);
                // The label is looked up from the entries by the index of the new value.
                EtiquetteChoice.Summary = EtiquetteChoice.GetEntries()[EtiquetteChoice.FindIndexOfValue(e.NewValue.ToString())];
            }
            private void OnAreaSizePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference AreaSize = (EditTextPreference)FindPreference(Global.Pref_AreaSize);
                AreaSize.Summary = this.GetAreaSizeSummary(e.NewValue.ToString());
            }
            private void OnEtiquetteSizePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference EtiquetteSize = (EditTextPreference)FindPreference(Global.Pref_EtiquetteSize);
                EtiquetteSize.Summary = this.GetEtiquetteSizeSummary(e.NewValue.ToString());
            }
            private void OnLineSizePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference LineSize = (EditTextPreference)FindPreference(Global.Pref_LineSize);
                LineSize.Summary = this.GetLineSizeSummary(e.NewValue.ToString());
            }
            private void OnSymbolSizePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference SymbolSize = (EditTextPreference)FindPreference(Global.Pref_SymbolSize);
                SymbolSize.Summary = this.GetSymbolSizeSummary(e.NewValue.ToString());
            }
            /// <summary>
            /// The new value is deserialized into a projection through ProjectionManager, and its
            /// text form becomes the summary.
            /// </summary>
            private void OnProjectionPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                CustomProjectionListPreference Projection = (CustomProjectionListPreference)FindPreference(Global.Pref_Projection);
                Projection.Summary = ProjectionManager.Deserialize(e.NewValue.ToString()).ToString();
            }
            private void OnGeoidePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                CustomGeoideListPreference Geoide = (CustomGeoideListPreference)FindPreference(Global.Pref_Geoide);
                Geoide.Summary = GetGeoideSummary(e.NewValue.ToString());
            }
            /// <summary>
            /// The four size summaries share one pixel format string and insert the raw text, so
            /// empty text gives the format with an empty value.
            /// </summary>
            private string GetSymbolSizeSummary(string value)
            {
                return string.Format(GetString(Resource.String.Setting_Help_Size_En_Pixels), value);
            }
            private string GetLineSizeSummary(string value)
            {
                return string.Format(GetString(Resource.String.Setting_Help_Size_En_Pixels), value);
            }
            private string GetAreaSizeSummary(string value)
            {
                return string.Format(GetString(Resource.String.Setting_Help_Size_En_Pixels), value);
            }
            private string GetEtiquetteSizeSummary(string value)
            {
                return string.Format(GetString(Resource.String.Setting_Help_Size_En_Pixels), value);
            }
            /// <summary>
            /// The value is lowercased before the lookup, so the copied geoid values must be
            /// lowercase to match. An unmatched value is shown lowercased.
            /// </summary>
            private string GetGeoideSummary(string value)
            {
                value = value.ToLower();
                int Id = arrayGeoidesValue.ToList<string>().IndexOf(value);
                if (Id < 0)
                {
                    return value;
                }
                return arrayGeoidesName.ElementAt<string>(Id);
            }

            void OnAreaUnitPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {

                ListPreference AreaUnit = (ListPreference)FindPreference(Global.AreaUnit);

                // The area unit summary is just the new raw value.
                AreaUnit.Summary = e.NewValue.ToString();


            }

        }
        /// <summary>
        /// The GPS settings screen: update frequency and the level threshold, which are locked
        /// without a licence.
        /// </summary>
        public class Prefs3Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_gps_setting);
                //freq GPS
                EditTextPreference GpsF = (EditTextPreference)FindPreference(Global.Pref_FreqGPS);
                GpsF.Summary = getGpsFreqSummary(GpsF.Text);
                GpsF.PreferenceChange += OnGpsFreqPreferenceChange;

                EditTextPreference Bubble_level = (EditTextPreference)FindPreference("Ebubble_level");
                Bubble_level.Summary = getBubbleLevelSummary(Bubble_level.Text);
                Bubble_level.PreferenceChange += OnBubbleLevelChange;

                //désactivé réticule sans licence
                if (LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) <= 0)
                {
                    FindPreference("Ebubble").Enabled = false;
                    FindPreference("Ebubble").SetIcon(Resource.Mipmap.ic_lockmenu2);

                    FindPreference("Ebubble_level").Enabled = false;
                    FindPreference("Ebubble_level").SetIcon(Resource.Mipmap.ic_lockmenu2);
                }
            }

            private void OnBubbleLevelChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference Ebubblelvl = (EditTextPreference)FindPreference("Ebubble_level");
                Ebubblelvl.Summary = getBubbleLevelSummary(e.NewValue.ToString());
            }

            /// <summary>
            /// Puts the raw value into the level format string.
            /// </summary>
            private string getBubbleLevelSummary(string value)
            {
                return string.Format(GetString(Resource.String.Setting_help_bubble_level), value);
            }


            private void OnGpsFreqPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference GpsF = (EditTextPreference)FindPreference(Global.Pref_FreqGPS);
                GpsF.Summary = getGpsFreqSummary(e.NewValue.ToString());
            }



            /// <summary>
            /// Puts the raw frequency text into its format string, with no check on the number.
            /// </summary>
            private string getGpsFreqSummary(string value)
            {
                return string.Format(GetString(Resource.String.Setting_Help_Gps_Update_Freq), value);
            }
        }

        /// <summary>
        /// A screen of detector settings. Its first four entries are locked without a licence,
        /// while the diameter and depth-alert summaries are always kept up to date.
        /// </summary>
        public class Prefs4Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_rd8000);

                // The same licence test as on the other screens. Zero or less disables the four
                // entries and sets the lock icon on them.
                if (LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) <= 0)
                {
                    FindPreference("RD8000").Enabled = false;
                    FindPreference("RD8000").SetIcon(Resource.Mipmap.ic_lockmenu2);

                    FindPreference("RD8000_Auto").Enabled = false;
                    FindPreference("RD8000_Auto").SetIcon(Resource.Mipmap.ic_lockmenu2);

                    FindPreference("RD8000_DiametreCanalisation").Enabled = false;
                    FindPreference("RD8000_DiametreCanalisation").SetIcon(Resource.Mipmap.ic_lockmenu2);

                    FindPreference("RD8000_AlerteProfondeur").Enabled = false;
                    FindPreference("RD8000_AlerteProfondeur").SetIcon(Resource.Mipmap.ic_lockmenu2);
                }

                EditTextPreference Rd8000diam = (EditTextPreference)FindPreference(Global.Pref_RD8000_DiametreCanalisation_cm);
                Rd8000diam.Summary = getRd8000DiametreCanalisationSummary(Rd8000diam.Text);
                Rd8000diam.PreferenceChange += OnRd8000DiametreCanalisationPreferenceChange;

                EditTextPreference Rd8000Pro = (EditTextPreference)FindPreference(Global.Pref_RD8000_AlerteProfondeur_cm);
                Rd8000Pro.Summary = getRD8000_AlerteProfondeurSummary(Rd8000Pro.Text);
                Rd8000Pro.PreferenceChange += OnRD8000_AlerteProfondeurPreferenceChange;
            }

            /// <summary>
            /// "0" or empty means no depth alert, which shows its own text. Any other value goes
            /// into the alert format string as it is.
            /// </summary>
            private string getRD8000_AlerteProfondeurSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_rd8000_Alerteprofondeur_none);
                }
                else
                {
                    return string.Format(GetString(Resource.String.Setting_Help_rd8000_Alerteprofondeur), value);
                }
            }
            private void OnRD8000_AlerteProfondeurPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference Rd8000Pro = (EditTextPreference)FindPreference(Global.Pref_RD8000_AlerteProfondeur_cm);
                Rd8000Pro.Summary = getRD8000_AlerteProfondeurSummary(e.NewValue.ToString());
            }
            /// <summary>
            /// "0" or empty means no default diameter is set. Otherwise the raw value is shown in
            /// the format string.
            /// </summary>
            private string getRd8000DiametreCanalisationSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_No_Default_Diametre);
                }
                else
                {

                    return string.Format(GetString(Resource.String.Setting_Help_Set_Default_Diametre), value);
                }
            }
            private void OnRd8000DiametreCanalisationPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference Rd8000diam = (EditTextPreference)FindPreference(Global.Pref_RD8000_DiametreCanalisation_cm);
                Rd8000diam.Summary = getRd8000DiametreCanalisationSummary(e.NewValue.ToString());
            }

        }
        /// <summary>
        /// The software screen. Its two nested entries open the Prefs51Fragment and Prefs52Fragment
        /// screens inside this activity.
        /// </summary>
        public class Prefs5Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_logiciel);
                this.Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);

                // Both click handlers are attached before the first entry may be removed.
                PreferenceScreen.FindPreference("NESTED_KEY1").PreferenceClick += onkey1click;
                PreferenceScreen.FindPreference("NESTED_KEY2").PreferenceClick += onkey2click;
                // The first nested entry is kept only when the stored language is "francais".
                if (Global.getSetting_Language() != "francais")
                {
                    PreferenceScreen.RemovePreference(PreferenceScreen.FindPreference("NESTED_KEY1"));
                }
            }

            /// <summary>
            /// Builds a header by hand and passes it to the activity's OnHeaderClick, so the base
            /// class opens the fragment it names. That name must pass IsValidFragment.
            /// </summary>
            private void onkey1click(object sender, Preference.PreferenceClickEventArgs e)
            {
                Android.Preferences.PreferenceActivity.Header h = new PreferenceActivity.Header();
                h.Fragment = "com.telterex.obsanex.PreferenceWithHeadersActivity_Prefs51Fragment";
                h.TitleRes = Resource.String.Setting_Cat_Key1_title;
                (this.Activity as PreferenceWithHeadersActivity).OnHeaderClick(h, 0);
            }

            private void onkey2click(object sender, Preference.PreferenceClickEventArgs e)
            {
                Android.Preferences.PreferenceActivity.Header h = new PreferenceActivity.Header();
                h.Fragment = "com.telterex.obsanex.PreferenceWithHeadersActivity_Prefs52Fragment";
                h.TitleRes = Resource.String.Setting_Cat_Key2_title;
                (this.Activity as PreferenceWithHeadersActivity).OnHeaderClick(h, 0);
            }
        }
        /// <summary>
        /// A settings screen for one map tile service: account values, cache duration, and the size
        /// of its tile cache, with a button to clear it.
        /// </summary>
        public class Prefs51Fragment : PreferenceFragment
        {

            /// <summary>
            /// The tile cache for this service. It is opened in OnCreate and replaced after its
            /// file is deleted.
            /// </summary>
            private SqliteBitmapTileCache _tiledbGP;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // The cache is opened before the preferences so its size can be shown in the clean
                // entry's summary.
                _tiledbGP = new ThinkGeo.MapSuite.Android.SqliteBitmapTileCache(Global.TileCachePath + Global.TileCacheGPId, Global.TileCacheGPId);

                this.AddPreferencesFromResource(Resource.Xml.prefs_geoportail);
                this.Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);
                //clé geoportail
                EditTextPreference gpkey = (EditTextPreference)FindPreference("GeoPortailKey");
                // The summaries show the stored values as plain text, and each change handler
                // shows the new text.
                gpkey.Summary = Global.getGeoPortailData("GeoPortailKey"); ;
                gpkey.PreferenceChange += (object sender, Preference.PreferenceChangeEventArgs args) =>
                {
                    gpkey.Summary = args.NewValue.ToString();
                };
                //clé login
                EditTextPreference gplogin = (EditTextPreference)FindPreference("GeoPortailLogin");
                gplogin.Summary = Global.getGeoPortailData("GeoPortailLogin"); ;
                gplogin.PreferenceChange += (object sender, Preference.PreferenceChangeEventArgs args) =>
                {
                    gplogin.Summary = args.NewValue.ToString();
                };
                //clé password
                EditTextPreference gppass = (EditTextPreference)FindPreference("GeoPortailPass");
                gppass.Summary = Global.getGeoPortailData("GeoPortailPass"); ;
                gppass.PreferenceChange += (object sender, Preference.PreferenceChangeEventArgs args) =>
                {
                    gppass.Summary = args.NewValue.ToString();
                };
                //durée du cache
                EditTextPreference cache = (EditTextPreference)FindPreference(Global.Pref_CacheDurationGP);
                // "0" or empty shows the not-set text. Other values must parse as a decimal
                // number.
                cache.Summary = this.getCacheDurationSummary(cache.Text);
                cache.PreferenceChange += OnCacheDurationPreferenceChange;


                //clean GP Cache
                Preference Clean_Cache_GP = FindPreference("CleanCacheGP");
                Clean_Cache_GP.PreferenceClick += onCleanGPCacheClick;
                // The summary reports the current size of the cache database file.
                Clean_Cache_GP.Summary = getCleanCacheSummary(_tiledbGP);

                //infos GP Cache
                Preference Get_Infos = FindPreference("GetInformations");
                Get_Infos.PreferenceClick += onInfoGeoportail;    
            }
            private void onInfoGeoportail(object sender, Preference.PreferenceClickEventArgs e)
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse("http://www.geodata.example/geoportail.html");
                Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                StartActivity(intent);
            }
            /// <summary>
            /// Clears the cache, deletes its file if the file still exists, and opens a new cache
            /// on the same path so later calls use a fresh database.
            /// </summary>
            private void onCleanGPCacheClick(object sender, Preference.PreferenceClickEventArgs e)
            {
                _tiledbGP.ClearCache();
                if (System.IO.File.Exists(Global.TileCachePath + Global.TileCacheGPId))
                {
                    System.IO.File.Delete(Global.TileCachePath + Global.TileCacheGPId);
                    // After the delete, the field points to a new cache object. The summary below
                    // then measures that new file.
                    _tiledbGP = new ThinkGeo.MapSuite.Android.SqliteBitmapTileCache(Global.TileCachePath + Global.TileCacheGPId, Global.TileCacheGPId);
                }


                Preference Clean_Cache_GP = FindPreference("CleanCacheGP");
                // The summary is refreshed after clearing, so the user sees the new size straight
                // away.
                Clean_Cache_GP.Summary = this.getCleanCacheSummary(_tiledbGP);
            }

            /// <summary>
            /// Turns the cache file size into text with a unit. A missing file counts as 0 bytes
            /// and shows "0 B".
            /// </summary>
            private string getCleanCacheSummary(SqliteBitmapTileCache tiledb)
            {

                string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB" };

                double len = 0;
                if (System.IO.File.Exists(tiledb.DatabasePathFilename))
                {
                    FileInfo fi = new FileInfo(tiledb.DatabasePathFilename);
                    // get the length
                    len = fi.Length;
                }

                int order = 0;
                // Each loop divides by 1024 and moves one unit up, stopping at TB. For example,
                // 5,242,880 bytes becomes 5120, then 5, giving "5 MB"; 1023 bytes stays "1023 B".
                while (len >= 1024 && order < SizeSuffixes.Length - 1)
                {
                    order++;
                    len = len / 1024;
                }

                // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
                // show a single decimal place, and no space.
                String result = String.Format("{0:0.##} {1}", len, SizeSuffixes[order]);

                return string.Format(GetString(Resource.String.Setting_Help_CleanCache), result);

            }
            private string getCacheDurationSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_null);
                }
                else
                {
                    decimal cacheDuration = decimal.Parse(value, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture);
                    return string.Format(GetString(Resource.String.Setting_Help_CacheDuration), cacheDuration);
                }
            }
            /// <summary>
            /// The sender is the edited preference, so this one handler can serve any cache
            /// duration entry.
            /// </summary>
            private void OnCacheDurationPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference cache = sender as EditTextPreference;
                cache.Summary = getCacheDurationSummary(e.NewValue.ToString());
            }
        }
        /// <summary>
        /// The cache screen for several tile sources: each has a clean entry that shows its file
        /// size, and some have a duration entry.
        /// </summary>
        public class Prefs52Fragment : PreferenceFragment
        {
            /// <summary>
            /// One cache object per tile source. They are opened in OnCreate and used by the
            /// summaries and the clean handlers.
            /// </summary>
            SqliteBitmapTileCache _tiledbOsm;
            SqliteBitmapTileCache _tiledbOsmLayer;
            SqliteBitmapTileCache _tiledbGm0;
            SqliteBitmapTileCache _tiledbGm2;
            SqliteBitmapTileCache _tiledbWms;
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                _tiledbOsm = new SqliteBitmapTileCache(Global.TileCachePath + Global.TileCacheOsmId, Global.TileCacheOsmId);
                // A second cache at a fixed path. It is cleared together with the main OSM cache
                // but is not counted in that entry's size.
                _tiledbOsmLayer = new SqliteBitmapTileCache("/mnt/sdcard/MapSuiteData/TileCachesOSM_v799_layer", "OSM_v799_layer");

                _tiledbGm0 = new SqliteBitmapTileCache(Global.TileCachePath + Global.TileCacheGM0Id, Global.TileCacheGM0Id);
                _tiledbGm2 = new SqliteBitmapTileCache(Global.TileCachePath + Global.TileCacheGM2Id, Global.TileCacheGM2Id);

                _tiledbWms = new SqliteBitmapTileCache(Global.TileCachePath + Global.TileCacheWmsId, Global.TileCacheWmsId);


                // The caches are opened before the preferences load, because the summaries below
                // read their files.
                this.AddPreferencesFromResource(Resource.Xml.prefs_caches);
                this.Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);

                //durée du cache
                EditTextPreference cache = (EditTextPreference)FindPreference(Global.Pref_CacheDurationOSM);
                cache.Summary = this.getCacheDurationSummary(cache.Text);
                // The same handler serves all three duration entries, and it uses the sender to
                // tell them apart.
                cache.PreferenceChange += OnCacheDurationPreferenceChange;

                //clean OSM Cache
                Preference Clean_Cache_OSM = FindPreference("CleanCacheOSM");
                Clean_Cache_OSM.PreferenceClick += onCleanOSMCacheClick;
                Clean_Cache_OSM.Summary = this.getCleanCacheSummary(_tiledbOsm);

                //clean GM0
                Preference Clean_Cache_GM0 = FindPreference("CleanCacheGM0");
                Clean_Cache_GM0.PreferenceClick += onCleanGM0CacheClick;
                Clean_Cache_GM0.Summary = this.getCleanCacheSummary(_tiledbGm0);

                //durée du cache
                cache = (EditTextPreference)FindPreference(Global.Pref_CacheDurationGM2);
                cache.Summary = this.getCacheDurationSummary(cache.Text);
                cache.PreferenceChange += OnCacheDurationPreferenceChange;

                //clean GM2
                Preference Clean_Cache_GM2 = FindPreference("CleanCacheGM2");
                Clean_Cache_GM2.PreferenceClick += onCleanGM2CacheClick;
                Clean_Cache_GM2.Summary = this.getCleanCacheSummary(_tiledbGm2);

                //durée du cache
                cache = (EditTextPreference)FindPreference(Global.Pref_CacheDurationWMS);
                cache.Summary = this.getCacheDurationSummary(cache.Text);
                cache.PreferenceChange += OnCacheDurationPreferenceChange;

                //clean wms
                Preference Clean_Cache_WMS = FindPreference("CleanCacheWMS");
                Clean_Cache_WMS.PreferenceClick += onCleanWMSCacheClick;
                Clean_Cache_WMS.Summary = this.getCleanCacheSummary(_tiledbWms);
            }
            /// <summary>
            /// Unlike the single-service screen, these handlers only clear the cache. They neither
            /// delete the file nor reopen the cache, so the summary measures the file as it is
            /// after clearing.
            /// </summary>
            private void onCleanWMSCacheClick(object sender, Preference.PreferenceClickEventArgs e)
            {
                //// WMS
                _tiledbWms.ClearCache();

                Preference Clean_Cache_WMS = FindPreference("CleanCacheWMS");
                Clean_Cache_WMS.Summary = this.getCleanCacheSummary(_tiledbWms);
            }

            private void onCleanGM2CacheClick(object sender, Preference.PreferenceClickEventArgs e)
            {
                //// Google maps
                _tiledbGm2.ClearCache();


                Preference Clean_Cache_GM2 = FindPreference("CleanCacheGM2");
                Clean_Cache_GM2.Summary = this.getCleanCacheSummary(_tiledbGm2);
            }
            private void onCleanGM0CacheClick(object sender, Preference.PreferenceClickEventArgs e)
            {
                //// Google maps
                _tiledbGm0.ClearCache();

                Preference Clean_Cache_GM0 = FindPreference("CleanCacheGM0");
                Clean_Cache_GM0.Summary = this.getCleanCacheSummary(_tiledbGm0);
            }

            private void onCleanOSMCacheClick(object sender, Preference.PreferenceClickEventArgs e)
            {
                //// Open Street Map
                _tiledbOsm.ClearCache();
                // Both OSM caches are cleared, but the summary below measures only the main one.
                _tiledbOsmLayer.ClearCache();

                Preference Clean_Cache_OSM = FindPreference("CleanCacheOSM");
                Clean_Cache_OSM.Summary = this.getCleanCacheSummary(_tiledbOsm);
            }

            /// <summary>
            /// Works the same way as in Prefs51Fragment: a missing file shows "0 B", sizes are
            /// divided by 1024 up to TB, and at most two decimals are shown.
            /// </summary>
            private string getCleanCacheSummary(SqliteBitmapTileCache tiledb)
            {

                string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB" };

                double len = 0;
                if (System.IO.File.Exists(tiledb.DatabasePathFilename))
                {
                    FileInfo fi = new FileInfo(tiledb.DatabasePathFilename);
                    // get the length
                    len = fi.Length;
                }

                int order = 0;
                while (len >= 1024 && order < SizeSuffixes.Length - 1)
                {
                    order++;
                    len = len / 1024;
                }

                // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
                // show a single decimal place, and no space.
                String result = String.Format("{0:0.##} {1}", len, SizeSuffixes[order]);

                return string.Format(GetString(Resource.String.Setting_Help_CleanCache), result);

            }
            /// <summary>
            /// "0" or empty shows the not-set text. Other text is parsed with the invariant
            /// culture, so a dot is the decimal point.
            /// </summary>
            private string getCacheDurationSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_null);
                }
                else
                {
                    decimal cacheDuration = decimal.Parse(value, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture);
                    return string.Format(GetString(Resource.String.Setting_Help_CacheDuration), cacheDuration);
                }
            }
            /// <summary>
            /// Uses the sender because three duration entries share this handler.
            /// </summary>
            private void OnCacheDurationPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference cache = sender as EditTextPreference;
                cache.Summary = getCacheDurationSummary(e.NewValue.ToString());
            }
        }


        /// <summary>
        /// The laser screen, with a single height entry.
        /// </summary>
        public class Prefs6Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_laser);

                //hauteur laser
                EditTextPreference LaserHT = (EditTextPreference)FindPreference(Global.Pref_HauteurLaser);
                LaserHT.Summary = getHauteurLaserSummary(LaserHT.Text);
                LaserHT.PreferenceChange += OnHauteurLaserPreferenceChange;
            }

            /// <summary>
            /// "0" or empty means no height is set. Any other text is parsed as a decimal number.
            /// </summary>
            private string getHauteurLaserSummary(string value)
            {
                if (value == "0" || string.IsNullOrEmpty(value))
                {
                    return GetString(Resource.String.Setting_Help_null);
                }
                else
                {
                    // The Currency style with the invariant culture accepts "1.5" but throws a
                    // FormatException on text that is not a number.
                    decimal height = decimal.Parse(value, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture);

                    return string.Format(GetString(Resource.String.Setting_help_Laser_Height), height);
                }
            }

            private void OnHauteurLaserPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                EditTextPreference LaserHT = (EditTextPreference)FindPreference(Global.Pref_HauteurLaser);
                LaserHT.Summary = getHauteurLaserSummary(e.NewValue.ToString());
            }
        }
        /// <summary>
        /// The language screen: a list preference whose summary and flag icon follow the chosen
        /// language.
        /// </summary>
        public class Prefs7Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_language);

                //langue appli
                ListPreference Language = (ListPreference)FindPreference(Global.Pref_Language);
                // This calls the fragment's own GetLanguageSummary, with no restart hint on first
                // display.
                Language.Summary = GetLanguageSummary(Language.Value, false);
                Language.SetIcon(getLanguageIcon(Language.Value));
                Language.PreferenceChange += OnLanguagePreferenceChange;
                // Entries and values are set after the summary and icon. Both come from the
                // parallel Global language lists.
                Language.SetEntries(Global.languagesName.ToArray());
                Language.SetEntryValues(Global.languagesValue.ToArray());
            }

            /// <summary>
            /// Maps a language key to its flag, with English for any other value. It gives the same
            /// result as the activity's method of the same name.
            /// </summary>
            private int getLanguageIcon(string lgValue)
            {
                switch (lgValue)
                {
                    case "francais":
                        return Resource.Mipmap.fr;
                    case "allemand":
                        return Resource.Mipmap.de;
                    case "espagnol":
                        return Resource.Mipmap.es;
                    case "italien":
                        return Resource.Mipmap.it;
                    case "russe":
                        return Resource.Mipmap.ru;
                    case "portugais":
                        return Resource.Mipmap.pt;
                    default:
                        return Resource.Mipmap.en;
                }
            }
            private void OnLanguagePreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {

                ListPreference Language = (ListPreference)FindPreference(Global.Pref_Language);

                // Android stores the new value only after this event, so comparing the stored
                // value with the new one shows whether the language really changed. Only then is
                // the restart hint added.
                Language.Summary = GetLanguageSummary(e.NewValue.ToString(), Language.Value != e.NewValue.ToString());
                Language.SetIcon(getLanguageIcon(e.NewValue.ToString()));
            }
            /// <summary>
            /// Lowercases the value before looking it up in languagesValue, and falls back to the
            /// raw lowercased text. When changed is true, the restart hint is appended on a new
            /// line.
            /// </summary>
            private string GetLanguageSummary(string value, bool changed)
            {
                string summary = "";
                value = value.ToLower();
                int Id = Global.languagesValue.ToList<string>().IndexOf(value);
                if (Id < 0)
                {
                    summary += value;
                }
                else
                {
                    summary += Global.languagesName.ElementAt<string>(Id);
                }
                if (changed)
                {
                    summary += System.Environment.NewLine + GetString(Resource.String.Setting_Help_Restart_Enter);
                }
                return summary;
            }
        }
        /// <summary>
        /// The about screen: app version, device id, product key and contact actions.
        /// </summary>
        public class Prefs8Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_about);

                Preference version_infoPreference = FindPreference("versionPreference");
                // The version name is read from the installed package info of this app.
                version_infoPreference.Summary = "Version " + Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;

                // The licence checks read the product key with the device id.
                FindPreference("DeviceId").Summary = Global.DeviceId;
                EditTextPreference productKey = (EditTextPreference)FindPreference(Global.Pref_ProductKey);
                // The edit text is filled from the Global store, which may hold a value different
                // from the preference's own.
                productKey.Text = Global.getSetting_ProductKey();
                productKey.Summary = productKey.Text;
                productKey.PreferenceChange += OnProductKeyPreferenceChange;

                //Contact The Developer via email
                Preference MailMe = FindPreference("MailMe");
                MailMe.PreferenceClick += onMailMe;


                //Contact Tech Service via Phone Call
                Preference CallMe = FindPreference("CallMe");
                CallMe.PreferenceClick += onCallMe;

            }
            /// <summary>
            /// Writes the new key to the Global store as soon as it changes, so later licence
            /// checks read it, and shows it as the summary.
            /// </summary>
            private void OnProductKeyPreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                Global.setSetting_ProductKey(e.NewValue.ToString());
                FindPreference(Global.Pref_ProductKey).Summary = e.NewValue.ToString();
            }
            /// <summary>
            /// Opens an e-mail composer through ActionSend with a fixed recipient, an empty cc,
            /// subject and body, and the plain-text type.
            /// </summary>
            private void onMailMe(Object sender, Preference.PreferenceClickEventArgs e)
            {
                var email = new Intent(Android.Content.Intent.ActionSend);
                email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "support@geodata.example" });

                email.PutExtra(Android.Content.Intent.ExtraCc, new string[] { "" });
                email.PutExtra(Android.Content.Intent.ExtraSubject, "");

                email.SetType("text/plain");
                email.PutExtra(Android.Content.Intent.ExtraText, "");

                // No chooser is built and no check is made for an app that can handle the intent.
                this.StartActivity(email);

            }
            private void onCallMe(Object sender, Preference.PreferenceClickEventArgs e)
            {
                var uri = Android.Net.Uri.Parse("tel:0100000000");
                // ActionDial opens the dialer with the number filled in. The user still has to
                // place the call.
                Intent intent = new Intent(Intent.ActionDial, uri);
                this.StartActivity(intent);
            }
        }
        /// <summary>
        /// The maintenance screen, with one entry that depends on the licence and the maintenance
        /// date.
        /// </summary>
        public class Prefs9Fragment : PreferenceFragment
        {
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                this.AddPreferencesFromResource(Resource.Xml.prefs_about_maintenance);

                CheckBoxPreference shareDxf = (CheckBoxPreference)FindPreference("ExportEtPartageDxf");
                // The DXF export and share option is enabled only when the licence check is above
                // zero and the maintenance date read from the product key is later than a fixed
                // cutoff.
                shareDxf.Enabled = LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 10, 1);
            }
        }




		#endregion
	}
}
