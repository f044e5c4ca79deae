// Stands in for Android.Content.ISharedPreferences and Android.Preferences.PreferenceManager (Mono.Android). All
// preference sets persist in one file, <data folder>/shared_prefs.txt (data folder = ANDROID_DATA_DIR, default
// ~/.android-standin/data), written on Commit/Apply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Content
{
    public partial interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object _lock = new object();
        static Dictionary<string, SharedPreferences> _sets;
        static string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal static string DataDir
        {
            get
            {
                var d = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
                if (string.IsNullOrEmpty(d))
                    d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android-standin", "data");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        internal static SharedPreferences Get(string name)
        {
            lock (_lock)
            {
                var file = Path.Combine(DataDir, "shared_prefs.txt");
                if (_sets == null || _file != file) Load(file);
                if (!_sets.TryGetValue(name, out var p)) _sets[name] = p = new SharedPreferences();
                return p;
            }
        }

        /// <summary>Forgets what was read, so the next use reads the file again (a new process on a device).</summary>
        internal static void Reset()
        {
            lock (_lock) _sets = null;
        }

        // One line per value: set<TAB>key<TAB>type<TAB>value, with \ escapes for tab, newline and backslash.
        static void Load(string file)
        {
            _file = file;
            _sets = new Dictionary<string, SharedPreferences>();
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
            {
                var f = line.Split('\t');
                if (f.Length != 4) continue;
                if (!_sets.TryGetValue(Unescape(f[0]), out var p)) _sets[Unescape(f[0])] = p = new SharedPreferences();
                var v = Unescape(f[3]);
                object value;
                switch (f[2])
                {
                    case "b": value = v == "true"; break;
                    case "i": value = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "l": value = long.Parse(v, CultureInfo.InvariantCulture); break;
                    case "f": value = float.Parse(v, CultureInfo.InvariantCulture); break;
                    case "set": value = v.Length == 0 ? new List<string>() : v.Split('\u001f').ToList(); break;
                    default: value = v; break;
                }
                p._values[Unescape(f[1])] = value;
            }
        }

        static void Save()
        {
            var sb = new StringBuilder();
            foreach (var set in _sets)
                foreach (var kv in set.Value._values)
                {
                    string t, v;
                    switch (kv.Value)
                    {
                        case bool b: t = "b"; v = b ? "true" : "false"; break;
                        case int i: t = "i"; v = i.ToString(CultureInfo.InvariantCulture); break;
                        case long l: t = "l"; v = l.ToString(CultureInfo.InvariantCulture); break;
                        case float x: t = "f"; v = x.ToString("R", CultureInfo.InvariantCulture); break;
                        case ICollection<string> c: t = "set"; v = string.Join("\u001f", c); break;
                        default: t = "s"; v = Convert.ToString(kv.Value, CultureInfo.InvariantCulture); break;
                    }
                    sb.Append(Escape(set.Key)).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(t).Append('\t').Append(Escape(v)).Append('\n');
                }
            var tmp = _file + ".tmp";
            File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
            File.Move(tmp, _file, true);
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        T Read<T>(string key, T defValue)
        {
            lock (_lock)
            {
                if (!_values.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                throw new Java.Lang.ClassCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
            }
        }

        public bool Contains(string key) { lock (_lock) return _values.ContainsKey(key); }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly List<Action<Dictionary<string, object>>> _changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { _changes.Add(d => d[key] = value); return this; }

            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { _changes.Add(d => d.Remove(key)); return this; }

            /// <summary>
            /// Changes are applied in the order they were made, then the whole file is rewritten.
            /// The result is always true, and a failed write throws instead of returning false as
            /// on Android.
            /// </summary>
            public bool Commit()
            {
                lock (_lock)
                {
                    foreach (var c in _changes) c(_prefs._values);
                    _changes.Clear();
                    Save();
                }
                return true;
            }

        }
    }
}
