/*
 * Prepares the app at launch, in a fixed order. It binds the settings store and language, builds
 * the device id and creates the data folders. It copies and loads the projection list, builds the
 * antenna catalogue from the shipped asset, and refills the value/label lists the settings screens
 * offer. Every list is cleared before it is filled, so calling Init again rebuilds the same
 * content rather than adding duplicates.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Preferences;
using Android.Provider;
using ObsaNex.Core.AltitudeGrid;
using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;
using static ObsaNex.Droid.Activities.PreferenceWithHeadersActivity.Prefs1Fragment;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Start of the app: settings store, device id, data folders and shipped data, projections and the
    /// lists the settings screens offer.
    /// </summary>
    internal static class StartUp
    {
        internal static void Init(Activity activity)
        {
            Global.Init(PreferenceManager.GetDefaultSharedPreferences(activity), activity);
            PreferenceWithHeadersActivity.ApplyLanguage(activity.Resources);
            // the licence check reads the id as four hexadecimal groups
            string id = Settings.Secure.GetString(activity.ContentResolver, Settings.Secure.AndroidId).PadLeft(16, '0');
            // Padding to 16 characters and cutting four 4-character groups turns, for example,
            // "1a2b3c4d5e6f708" into "01a2-b3c4-d5e6-f708"; an id longer than 16 characters keeps
            // only its first 16.
            Global.DeviceId = string.Join("-", Enumerable.Range(0, 4).Select(i => id.Substring(i * 4, 4)));

            // CreateDirectory does nothing for a folder that already exists, so this is harmless
            // on every start.
            foreach (var folder in new[] { Global.GetProjectFolder, Global.GetDicoFolder, Global.GetFontsFolder, Global.GetExportFolder, Global.GetGeoidesFolder })
            {
                Directory.CreateDirectory(folder);
            }
            // The asset is copied only when the file is absent, so an existing projections file,
            // edited or not, is never overwritten.
            if (!File.Exists(Global.GetProjectionsFile))
            {
                using (var asset = activity.Assets.Open("Projections.txt"))
                using (var file = File.Create(Global.GetProjectionsFile))
                {
                    asset.CopyTo(file);
                }
            }
            // Loaded at most once per process: a later Init finds the static list filled and keeps
            // it.
            if (ProjectionManager.Projections.Count == 0)
            {
                ProjectionManager.Load(Global.GetProjectionsFile);
            }

            // Cleared first because a second Init would otherwise add the same keys again.
            Global.Antennas.Clear();
            // Entry "-1" with its single method "0" is the "no antenna" choice and is always
            // present ahead of the shipped ones.
            var none = new Antenne("-1", "", "-");
            none.Methodes.Add("0", new Methode("0", "-", "0"));
            Global.Antennas.Add("-1", none);
            // shipped list: one line a method, "antenna id;supplier;name;method id;method name;offset (m)"
            using (var reader = new StreamReader(activity.Assets.Open("Antennas.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = line.Split(';');
                    if (line.StartsWith("#") || f.Length < 6) continue;
                    // An antenna is created from the first line that names its id; supplier and
                    // name on later lines for the same id are ignored.
                    if (!Global.Antennas.ContainsKey(f[0])) Global.Antennas.Add(f[0], new Antenne(f[0], f[1], f[2]));
                    Global.Antennas[f[0]].Methodes.Add(f[3], new Methode(f[3], f[4], f[5]));
                }
            }

            // Each list starts with an empty value labelled "-" that stands for no choice.
            Fill(Global.geoidesValue, Global.geoidesName, "", "-");
            foreach (var mnt in Directory.GetFiles(Global.GetGeoidesFolder, "*.mnt"))
            {
                Global.geoidesValue.Add(Path.GetFileName(mnt));
                // The stored value is the file name, while the label is the Name read from the
                // grid file itself.
                Global.geoidesName.Add(new MntGrid(mnt, true).Name);
            }
            Fill(Global.filtresValue, Global.filtresName, "", "-");
            // Distinct drops enum members that share a numeric value, so each mode appears once.
            foreach (var mode in Enum.GetValues(typeof(GpsInfo.DiffentialMode)).Cast<GpsInfo.DiffentialMode>().Distinct())
            {
                Global.filtresValue.Add(mode.ToString());
                Global.filtresName.Add(new GpsInfo { DGps = (int)mode }.DiffModeString(activity));
            }
            // Stored values are the French keys and labels are each language's own name.
            Fill(Global.languagesValue, Global.languagesName, "anglais", "English", "francais", "Français", "allemand", "Deutsch",
                "espagnol", "Español", "italien", "Italiano", "portugais", "Português", "russe", "Русский");
            Fill(Global.GpsValue, Global.GpsName, activity.GetString(Resource.String.pref_Gps_Default), "GPS", "Catalyst", "Catalyst");
        }

        /// <summary>
        /// Reads pairs as value, label, value, label…; an odd count throws on the last missing
        /// label.
        /// </summary>
        private static void Fill(System.Collections.Generic.List<string> values, System.Collections.Generic.List<string> names, params string[] pairs)
        {
            values.Clear();
            names.Clear();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                values.Add(pairs[i]);
                names.Add(pairs[i + 1]);
            }
        }
    }
}
