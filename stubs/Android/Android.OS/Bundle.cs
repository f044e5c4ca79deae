// Stands in for Android.OS.Bundle (Mono.Android): a typed key/value map. Values read from text (GPS file extras) are
// converted on reading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;

        public string GetString(string key) => GetString(key, null);
        /// <summary>
        /// A stored int or bool comes back as text here (PutInt 5 then GetString gives "5"), while
        /// Android gives null for a value of another type.
        /// </summary>
        public string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : defaultValue;

        public bool IsEmpty => Values.Count == 0;

        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));

        public float GetFloat(string key) => GetFloat(key, 0f);
        public float GetFloat(string key, float defaultValue) => Read(key, defaultValue, s => float.Parse(s, CultureInfo.InvariantCulture));

        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);

        public double GetDouble(string key, double defaultValue) => Read(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));
        public string[] GetStringArray(string key) => ReadArray(key, s => s);
        public IList<string> GetStringArrayList(string key) =>
            Values.TryGetValue(key, out var v) ? (v as IList<string>) ?? (v as string[])?.ToList() : null;

        public int[] GetIntArray(string key) => ReadArray(key, s => int.Parse(s, CultureInfo.InvariantCulture));
        public bool[] GetBooleanArray(string key) => ReadArray(key, bool.Parse);

        T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            if (!Values.TryGetValue(key, out var v) || v == null) return defaultValue;
            if (v is T t) return t;
            // Text that does not parse throws FormatException here, while Android's typed getters
            // return the default for a value of another type.
            if (v is string s) return parse(s.Trim());
            if (v is IConvertible) return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
            return defaultValue;
        }

        T[] ReadArray<T>(string key, Func<string, T> parse)
        {
            if (!Values.TryGetValue(key, out var v) || v == null) return null;
            if (v is T[] a) return a;
            if (v is string s) return s.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => parse(x.Trim())).ToArray();
            return null;
        }

        public override string ToString() =>
            "{" + string.Join(", ", Values.Select(kv => kv.Key + "=" + Format(kv.Value))) + "}";

        internal static string Format(object v) =>
            v is string s ? s : v is System.Collections.IEnumerable e ? "[" + string.Join(",", e.Cast<object>().Select(Format)) + "]"
            : Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    public partial interface IParcelable
    {
    }
}
