// Stands in for Android.Preferences (Mono.Android): preferences read from Resources/xml, kept in the default shared
// preferences (a default value is stored when the preference is first shown, as Android does); a click opens the
// preference's dialog; the host's `text`/`check`/`click` act on a preference by its key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
    public partial class Preference : Java.Lang.Object
    {
        public Preference(Context context) { Context = context; }

        public Preference(Context context, IAttributeSet attrs) : this(context)
        {
            // Only key, title, summary, defaultValue, enabled and persistent are read; Android
            // also reads attributes such as dependency, order and layout, which are ignored here.
            string A(string n) => attrs?.GetAttributeValue("http://schemas.android.com/apk/res/android", n);
            Key = A("key");
            Title = Host.Resources.Text(A("title"));
            Summary = Host.Resources.Text(A("summary"));
            DefaultValue = Host.Resources.Text(A("defaultValue"));
            if (A("enabled") == "false") Enabled = false;
            if (A("persistent") == "false") Persistent = false;
        }

        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public virtual string Summary { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>False when the preference keeps its value itself (android:persistent="false"), not in the store.</summary>
        public bool Persistent { get; set; } = true;
        internal string DefaultValue;

        public ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        /// <summary>
        /// The icon is ignored, while Android shows it beside the preference.
        /// </summary>
        public void SetIcon(int iconResId) { }

        /// <summary>Asks the change listener; false when it refuses the new value.</summary>
        protected bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null) return true;
            var e = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, e);
            return e.Handled;
        }

        protected bool ShouldPersist() => Key != null && Persistent;

        protected bool PersistString(string value)
        {
            if (!ShouldPersist()) return false;
            SharedPreferences.Edit().PutString(Key, value).Commit();
            return true;
        }

        protected string GetPersistedString(string defaultReturnValue) =>
            ShouldPersist() ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistBoolean(bool value)
        {
            if (!ShouldPersist()) return false;
            SharedPreferences.Edit().PutBoolean(Key, value).Commit();
            return true;
        }

        protected bool GetPersistedBoolean(bool defaultReturnValue) =>
            ShouldPersist() ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;

        /// <summary>Called when the preference is shown: loads the stored value, or stores the default.</summary>
        internal virtual void OnAttached() { }

        protected virtual void OnClick() { }

        /// <summary>A tap on the preference, as the user would: the click listeners, then the preference's own action.</summary>
        public bool PerformClick()
        {
            if (!Enabled) return false;
            // The click listener runs first here, and a handled result skips OnClick; Android
            // calls onClick first and then the listener.
            if (PreferenceClick != null)
            {
                var e = new PreferenceClickEventArgs(true, this);
                PreferenceClick(this, e);
                if (e.Handled) return true;
            }
            OnClick();
            return true;
        }

        /// <summary>The value the host shows for the preference (null when it holds none).</summary>
        internal virtual string ValueText => null;

        /// <summary>Sets the value as the user would through the preference's dialog (the change listener may refuse).</summary>
        internal virtual bool SetValueByUser(string value) => false;

        public partial class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
        }

        public partial class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
    }

    public partial class PreferenceGroup : Preference
    {
        readonly List<Preference> _children = new List<Preference>();

        public PreferenceGroup(Context context) : base(context) { }
        public PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool AddPreference(Preference preference)
        {
            // The same preference added twice is listed twice here, while Android's
            // PreferenceGroup keeps a single entry and still returns true.
            _children.Add(preference);
            preference.OnAttached();
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            if (_children.Remove(preference)) return true;
            // Nested groups are searched as well, while Android's PreferenceGroup removes only its
            // own direct children.
            return _children.OfType<PreferenceGroup>().Any(g => g.RemovePreference(preference));
        }

        /// <summary>
        /// The group's own key is not compared, so searching for it gives null unless a child has
        /// that key; Android returns the group itself in that case.
        /// </summary>
        public Preference FindPreference(string key)
        {
            foreach (var p in _children)
            {
                if (p.Key == key) return p;
                if (p is PreferenceGroup g && g.FindPreference(key) is Preference found) return found;
            }
            return null;
        }

        /// <summary>Every preference below the group, in order.</summary>
        internal IEnumerable<Preference> All() => _children.SelectMany(p => new[] { p }.Concat(p is PreferenceGroup g ? g.All() : Enumerable.Empty<Preference>()));
    }

    public partial class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context) : base(context) { }
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class TwoStatePreference : Preference
    {
        bool _checked;

        public TwoStatePreference(Context context) : base(context) { }
        public TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => _checked;
            set { _checked = value; PersistBoolean(value); }
        }

        internal override void OnAttached()
        {
            if (ShouldPersist() && SharedPreferences.Contains(Key)) _checked = GetPersistedBoolean(false);
            else Checked = DefaultValue == "true";
        }

        protected override void OnClick() => SetValueByUser((!Checked).ToString());

        internal override string ValueText => Checked ? "true" : "false";

        internal override bool SetValueByUser(string value)
        {
            var v = value.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (!CallChangeListener(v)) return false;
            Checked = v;
            return true;
        }
    }

    public partial class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context) : base(context) { }
        public CheckBoxPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A preference whose click opens a dialog; the dialog's buttons close it (OnDialogClosed).</summary>
    public partial class DialogPreference : Preference
    {
        public DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Dialog Dialog { get; private set; }

        protected virtual View OnCreateDialogView() => null;

        protected virtual void OnDialogClosed(bool positiveResult) { }

        internal virtual void PrepareDialog(AlertDialog.Builder builder) { }

        protected override void OnClick() => ShowDialog();

        internal void ShowDialog()
        {
            var builder = new AlertDialog.Builder(Context).SetTitle(Title);
            var view = OnCreateDialogView();
            if (view != null)
            {
                builder.View = view;
            }
            // The OK button is added after PrepareDialog, so a list dialog keeps it, while
            // Android's ListPreference removes the positive button.
            PrepareDialog(builder);
            var positive = false;
            builder.SetPositiveButton(Host.Resources.GetString(Android.Resource.String.Ok), (s, e) => positive = true);
            builder.SetNegativeButton(Host.Resources.GetString(Android.Resource.String.Cancel), (s, e) => { });
            Dialog = builder.Create();
            Dialog.DismissEvent += (s, e) => { OnDialogClosed(positive); Dialog = null; };
            Dialog.Show();
        }
    }

    public partial class EditTextPreference : DialogPreference
    {
        string _text;

        public EditTextPreference(Context context) : this(context, null) { }
        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs) { EditText = new EditText(context) { Id = Android.Resource.Id.Edit }; }

        public EditText EditText { get; }

        public string Text
        {
            get => _text;
            set { _text = value; PersistString(value); }
        }

        internal override void OnAttached()
        {
            if (ShouldPersist() && SharedPreferences.Contains(Key)) _text = GetPersistedString(null);
            else if (DefaultValue != null) Text = DefaultValue;
        }

        protected override View OnCreateDialogView()
        {
            EditText.Text = Text;
            return EditText;
        }

        protected override void OnDialogClosed(bool positiveResult)
        {
            if (positiveResult) SetValueByUser(EditText.Text);
        }

        internal override string ValueText => Text;

        internal override bool SetValueByUser(string value)
        {
            if (!CallChangeListener(value)) return false;
            Text = value;
            return true;
        }
    }

    public partial class ListPreference : DialogPreference
    {
        string _value;
        string[] _entries = new string[0];
        string[] _entryValues = new string[0];

        public ListPreference(Context context) : this(context, null) { }

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string A(string n) => attrs?.GetAttributeValue("http://schemas.android.com/apk/res/android", n);
            if (A("entries") != null) _entries = Host.Resources.GetStringArray(Host.Resources.Reference(A("entries")));
            if (A("entryValues") != null) _entryValues = Host.Resources.GetStringArray(Host.Resources.Reference(A("entryValues")));
        }

        public string Value
        {
            get => _value;
            set { _value = value; PersistString(value); }
        }

        public void SetEntries(string[] entries) => _entries = entries ?? new string[0];
        public void SetEntryValues(string[] entryValues) => _entryValues = entryValues ?? new string[0];
        public string[] GetEntries() => _entries;
        public int FindIndexOfValue(string value) => value == null ? -1 : Array.IndexOf(_entryValues, value);

        internal override void OnAttached()
        {
            if (ShouldPersist() && SharedPreferences.Contains(Key)) _value = GetPersistedString(null);
            else if (DefaultValue != null) Value = DefaultValue;
        }

        /// <summary>The entries as a single-choice list: picking one sets the value (if the listener accepts) and closes.</summary>
        internal override void PrepareDialog(AlertDialog.Builder builder)
        {
            builder.SetSingleChoiceItems(_entries, FindIndexOfValue(_value), (s, e) =>
            {
                SetValueByUser(_entryValues[e.Which]);
                ((Dialog)s).Dismiss();
            });
        }

        internal override string ValueText => _value;

        internal override bool SetValueByUser(string value)
        {
            if (!CallChangeListener(value)) return false;
            Value = value;
            return true;
        }
    }

    /// <summary>Builds preferences from a Resources/xml file: element name = class (stand-in or full name), attributes read by the class.</summary>
    internal static class PreferenceInflater
    {
        public static PreferenceScreen Inflate(Context context, int xmlResId, PreferenceScreen into)
        {
            var root = Host.Resources.LoadXml("xml", xmlResId);
            var screen = into ?? new PreferenceScreen(context, new Android.Content.Res.AttributeSet(root));
            Fill(context, screen, root);
            return screen;
        }

        static void Fill(Context context, PreferenceGroup group, XElement element)
        {
            foreach (var e in element.Elements())
            {
                var name = e.Name.LocalName;
                var type = Android.Content.Res.Resources.FindType(name.Contains('.') ? name : "Android.Preferences." + name)
                    ?? throw new InvalidOperationException("preference class not found: " + name);
                var p = (Preference)Activator.CreateInstance(type, context, new Android.Content.Res.AttributeSet(e));
                group.AddPreference(p);
                if (p is PreferenceGroup g) Fill(context, g, e);
            }
        }
    }

    public partial class PreferenceFragment : Fragment
    {
        public PreferenceScreen PreferenceScreen { get; set; }

        public void AddPreferencesFromResource(int preferencesResId) =>
            PreferenceScreen = PreferenceInflater.Inflate(Activity, preferencesResId, PreferenceScreen);

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            new ListView(Activity) { Id = Android.Resource.Id.List };
    }

    public partial class PreferenceActivity : ListActivity
    {
        internal const string ShowFragment = ":android:show_fragment";
        readonly List<Header> _headers = new List<Header>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var fragmentName = Intent?.GetStringExtra(ShowFragment);
            if (fragmentName != null)
            {
                if (!IsValidFragment(fragmentName)) throw new InvalidOperationException("Subclasses of PreferenceActivity must override isValidFragment(String) to verify that the Fragment class is valid! " + GetType().Name + " has not checked if fragment " + fragmentName + " is valid.");
                var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
                    .First(t => typeof(Fragment).IsAssignableFrom(t) && (t.FullName == fragmentName || Java.Lang.Class.FromType(t).Name == fragmentName));
                var content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
                SetContentView(content);
                FragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, (Fragment)Activator.CreateInstance(type), null).Commit();
                return;
            }
            InvalidateHeaders();
        }

        public virtual void OnBuildHeaders(IList<Header> target) { }

        public virtual void OnHeaderClick(Header header, int position)
        {
            if (header.Fragment != null)
                StartActivity(new Intent(this, GetType()).PutExtra(ShowFragment, header.Fragment));
            else if (header.Intent != null)
                StartActivity(header.Intent);
        }

        protected virtual bool IsValidFragment(string fragmentName) => false;

        /// <summary>Rebuilds the header list (the rows of the activity's list).</summary>
        public void InvalidateHeaders()
        {
            _headers.Clear();
            OnBuildHeaders(_headers);
            // The rows show only the titles, while Android's header list also shows each header's
            // summary and icon.
            var titles = _headers.Select(h => h.Title ?? (h.TitleRes != 0 ? GetString(h.TitleRes) : "")).ToArray();
            ListAdapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleListItem1, titles);
        }

        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            if (position >= 0 && position < _headers.Count) OnHeaderClick(_headers[position], position);
        }

        public void LoadHeadersFromResource(int resid, IList<Header> target)
        {
            // Only the attributes of each header are read; Android also reads its intent and extra
            // child elements into the header's Intent and fragment arguments, which are ignored
            // here.
            foreach (var e in Host.Resources.LoadXml("xml", resid).Elements().Where(e => e.Name.LocalName == "header"))
            {
                string A(string n) => (string)e.Attribute(Android.Content.Res.Resources.AndroidNs + n);
                var h = new Header { Fragment = A("fragment"), Summary = Host.Resources.Text(A("summary")) };
                if (A("id") != null) h.Id = Host.Resources.Reference(A("id"));
                if (A("icon") != null) h.IconRes = Host.Resources.Reference(A("icon"));
                var title = A("title");
                if (title != null && title.StartsWith("@")) h.TitleRes = Host.Resources.Reference(title); else h.Title = title;
                target.Add(h);
            }
        }

        public partial class Header : Java.Lang.Object
        {
            public long Id { get; set; } = -1;
            public int IconRes { get; set; }
            public string Fragment { get; set; }
            public int TitleRes { get; set; }
            public string Title { get; set; }
            public string Summary { get; set; }
            public Intent Intent { get; set; }
        }
    }
}
