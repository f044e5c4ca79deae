// Stands in for Android.Content.Intent (Mono.Android): an action, data, a target class and typed extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public partial class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        readonly Bundle _extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Component = other.Component;
            foreach (var kv in other._extras.Values) _extras.Values[kv.Key] = kv.Value;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        /// <summary>The activity class the intent starts (null for an implicit intent).</summary>
        public Type Component { get; set; }
        public Bundle Extras => _extras.IsEmpty ? null : _extras;

        public Intent SetClass(Context packageContext, Type type) { Component = type; return this; }
        /// <summary>
        /// Data is kept here, while Android's setType clears any data set before.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var i = new Intent(ActionChooser);
            i._extras.Values[ExtraIntent] = target;
            i._extras.Values["android.intent.extra.TITLE"] = title;
            return i;
        }

        Intent Put(string name, object value) { _extras.Values[name] = value; return this; }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value?.ToList());
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value?.ToList());

        public string GetStringExtra(string name) => _extras.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => _extras.GetInt(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => _extras.GetDouble(name, defaultValue);
        public string[] GetStringArrayExtra(string name) => _extras.GetStringArray(name);
        public IList<string> GetStringArrayListExtra(string name) => _extras.GetStringArrayList(name);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.Get(name) as Java.Lang.Object;

        /// <summary>`action data extras`, as the host prints an intent no activity of the app takes.</summary>
        public override string ToString()
        {
            // This gives action, data, type and extras joined by spaces, unlike Android's Intent {
            // act=... } form.
            var parts = new List<string> { Action ?? "" };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            if (!_extras.IsEmpty) parts.Add(_extras.ToString());
            return string.Join(" ", parts);
        }
    }

}
