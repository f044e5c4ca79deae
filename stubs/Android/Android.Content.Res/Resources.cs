// Stands in for Android.Content.Res.Resources and AssetManager (Mono.Android). Values, layouts, menus and xml are read
// from the app's Resources folder (copied beside the app assembly), assets from its Assets folder; ids and names come
// from the app's Resource class by reflection. File names are matched without regard to case (aapt lower-cases them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly string _resDir;
        // kind (lower case, e.g. "string", "layout", "id") -> name -> id, and id -> (kind, name)
        readonly Dictionary<string, Dictionary<string, int>> _ids = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<int, (string Kind, string Name)> _names = new Dictionary<int, (string, string)>();
        readonly Dictionary<string, Dictionary<string, XElement>> _values = new Dictionary<string, Dictionary<string, XElement>>();

        internal Resources(Type resourceClass, string resDir, string assetsDir)
        {
            _resDir = resDir;
            Assets = new AssetManager(assetsDir);
            AddIds(typeof(Android.Resource), true);
            if (resourceClass != null) AddIds(resourceClass, false);
        }

        public AssetManager Assets { get; }
        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            // Only the locale is copied and the metrics argument is ignored, while Android updates
            // the whole configuration and the display metrics. Clearing the value cache makes the
            // next lookup read the new locale's folder.
            if (config != null && config != Configuration) Configuration.Locale = config.Locale;
            lock (_values) _values.Clear();
        }

        void AddIds(Type resourceClass, bool framework)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                var kind = KindOf(nested.Name);
                if (!_ids.TryGetValue(kind, out var map)) _ids[kind] = map = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)f.GetValue(null);
                    var name = framework ? "android:" + FrameworkName(f.Name) : f.Name;
                    map[name] = value;
                    if (!_names.ContainsKey(value) || !framework) _names[value] = (kind, name);
                }
            }
        }

        // Resource class nested names -> resource kinds as written in xml (@string/, @anim/ ...)
        static string KindOf(string nested)
        {
            switch (nested)
            {
                case "Animation": return "anim";
                case "Dimension": return "dimen";
                case "Attribute": return "attr";
                case "Boolean": return "bool";
                default: return nested.ToLowerInvariant();
            }
        }

        // SimpleListItem1 -> simple_list_item_1
        static string FrameworkName(string name) => Regex.Replace(Regex.Replace(name, "(?<=[a-z])([A-Z0-9])", "_$1"), "(?<=[A-Za-z])([0-9])", "$1").ToLowerInvariant();

        /// <summary>The id of a resource given as `kind/name`, `@kind/name`, `@+id/name` or `@android:kind/name` (0 when unknown).</summary>
        public int IdOf(string kind, string name)
        {
            if (!_ids.TryGetValue(kind, out var map)) return 0;
            if (map.TryGetValue(name, out var id)) return id;
            var m = map.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase));
            return m.Key != null ? m.Value : 0;
        }

        internal int Reference(string value)
        {
            var m = Regex.Match(value ?? "", @"^@\+?(android:)?([a-z]+)/([A-Za-z0-9_.]+)$");
            return m.Success ? IdOf(m.Groups[2].Value, (m.Groups[1].Success ? "android:" : "") + m.Groups[3].Value) : 0;
        }

        /// <summary>The name of a resource id (e.g. "mapView"), null when unknown.</summary>
        public string NameOf(int id) => _names.TryGetValue(id, out var n) ? n.Name : null;

        /// <summary>
        /// For a framework id the name keeps its android: prefix. Android's getResourceEntryName
        /// gives the entry name alone, such as simple_list_item_1.
        /// </summary>
        public string GetResourceEntryName(int resid) => NameOf(resid) ?? throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));

        // values: name -> element, per kind; the locale's values-<lang> folder overrides the default one.
        XElement Value(string kind, int id)
        {
            if (!_names.TryGetValue(id, out var n)) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return Value(kind, n.Name) ?? throw new NotFoundException("Resource " + kind + "/" + n.Name + " not found");
        }

        XElement Value(string kind, string name)
        {
            if (name.StartsWith("android:")) return FrameworkValue(kind, name.Substring(8));
            // Only the language picks a values-<lang> folder. Region, night, API level and the
            // other qualifiers that Android matches are not looked at.
            var lang = Configuration.Locale?.Language;
            return (lang != null ? Values("values-" + lang).GetValueOrDefault(kind + "/" + name) : null)
                ?? Values("values").GetValueOrDefault(kind + "/" + name);
        }

        static XElement FrameworkValue(string kind, string name)
        {
            // Only android:string/ok and android:string/cancel exist here. Any other framework
            // value gives null, so looking it up throws NotFoundException, which Android does not
            // do for a real framework resource.
            switch (kind + "/" + name)
            {
                case "string/ok": return new XElement("string", "OK");
                case "string/cancel": return new XElement("string", "Cancel");
                default: return null;
            }
        }

        Dictionary<string, XElement> Values(string folder)
        {
            lock (_values)
            {
                if (_values.TryGetValue(folder, out var map)) return map;
                map = new Dictionary<string, XElement>();
                var dir = FindDir(folder);
                if (dir != null)
                    foreach (var file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                        foreach (var e in XDocument.Load(file).Root.Elements())
                        {
                            var kind = e.Name.LocalName;
                            if (kind == "item") kind = (string)e.Attribute("type");
                            if (kind == "string-array" || kind == "integer-array") kind = "array";
                            if (kind == "plurals" || kind == null) continue;
                            map[kind + "/" + (string)e.Attribute("name")] = e;
                        }
                return _values[folder] = map;
            }
        }

        string FindDir(string name) =>
            Directory.Exists(_resDir) ? Directory.GetDirectories(_resDir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase)) : null;

        /// <summary>The file of a file resource (layout, menu, xml, raw, drawable ...), null when absent.</summary>
        internal string FileOf(string folder, int id)
        {
            if (!_names.TryGetValue(id, out var n)) return null;
            var dir = FindDir(folder);
            return dir == null ? null : Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), n.Name, StringComparison.OrdinalIgnoreCase));
        }

        internal XElement LoadXml(string folder, int id)
        {
            var file = FileOf(folder, id) ?? throw new NotFoundException("Resource " + folder + " #0x" + id.ToString("x") + " (" + NameOf(id) + ") not found");
            return XDocument.Load(file).Root;
        }

        /// <summary>A text attribute: a @string/ reference is resolved, other text is kept.</summary>
        internal string Text(string value)
        {
            if (value == null) return null;
            if (value.StartsWith("@string/") || value.StartsWith("@android:string/"))
            {
                var id = Reference(value);
                return id != 0 ? GetString(id) : value;
            }
            return value.StartsWith("\\@") || value.StartsWith("\\?") ? value.Substring(1) : value;
        }

        string StringOf(XElement e)
        {
            var raw = string.Concat(e.Nodes().Select(n => n is XText t ? t.Value : n is XElement x ? x.Value : ""));
            var r = Reference(raw.Trim());
            if (r != 0 && raw.Trim().StartsWith("@")) return GetString(r);
            return Unescape(raw);
        }

        // Android string rules: quoted text keeps its spaces; elsewhere runs of white space become one space; \n \t \' \" \\ \@ \? escapes.
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            bool quoted = false, space = false;
            s = s.Trim();
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    var n = s[++i];
                    sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                    space = false;
                }
                else if (c == '"') quoted = !quoted;
                else if (!quoted && char.IsWhiteSpace(c)) { if (!space) sb.Append(' '); space = true; }
                else { sb.Append(c); space = false; }
            }
            return sb.ToString();
        }

        public string GetString(int id) => StringOf(Value("string", id));

        public string GetString(int id, params Java.Lang.Object[] formatArgs) => Java.Lang.String.Format(GetString(id), formatArgs);

        public string[] GetStringArray(int id) => Value("array", id).Elements("item").Select(StringOf).ToArray();

        /// <summary>A dimension in pixels (the stand-in's screen has 1 px per dp and sp).</summary>
        public float GetDimension(int id)
        {
            var m = Regex.Match(StringOf(Value("dimen", id)), @"^(-?[0-9.]+)\s*([a-z]*)$");
            var v = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return m.Groups[2].Value == "in" ? v * 160f : m.Groups[2].Value == "mm" ? v * 160f / 25.4f : m.Groups[2].Value == "pt" ? v * 160f / 72f : v;
        }

        public partial class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        // ---- layouts and menus

        internal View InflateLayout(Context context, int layoutId)
        {
            var builtIn = Android.Resource.Layout.Make(context, layoutId);
            if (builtIn != null) return builtIn;
            var root = LoadXml("layout", layoutId);
            // A merge root's children go into a new FrameLayout. Android's inflater instead needs
            // a parent to attach them to and throws InflateException without one.
            if (root.Name.LocalName == "merge")
            {
                var frame = new FrameLayout(context);
                foreach (var child in root.Elements()) AddChild(context, frame, child);
                return frame;
            }
            return Build(context, root);
        }

        void AddChild(Context context, ViewGroup parent, XElement e)
        {
            var name = e.Name.LocalName;
            if (name == "requestFocus" || name == "tag") return;
            if (name == "merge") { foreach (var c in e.Elements()) AddChild(context, parent, c); return; }
            var child = Build(context, e);
            if (child != null) parent.AddView(child);
        }

        View Build(Context context, XElement e)
        {
            var name = e.Name.LocalName;
            View view;
            if (name == "include")
            {
                var id = Reference((string)e.Attribute("layout"));
                view = InflateLayout(context, id);
            }
            else if (name == "fragment")
            {
                var cls = (string)e.Attribute(AndroidNs + "name") ?? (string)e.Attribute("class");
                view = new FragmentPlaceholder(context, cls);
            }
            else
            {
                if (name == "view") name = (string)e.Attribute("class");
                view = Create(context, name, e);
            }
            Apply(view, e);
            if (view is ViewGroup group && name != "include")
                foreach (var c in e.Elements()) AddChild(context, group, c);
            return view;
        }

        static readonly Dictionary<string, Type> _viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A type by its full name (any case) in the loaded assemblies, or by its short name in the stand-in.</summary>
        internal static Type FindType(string name)
        {
            lock (_viewTypes)
            {
                if (_viewTypes.TryGetValue(name, out var t)) return t;
                var candidates = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                foreach (var c in candidates)
                {
                    t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                        .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(x => x != null); } })
                        .FirstOrDefault(x => string.Equals(x.FullName, c, StringComparison.OrdinalIgnoreCase));
                    if (t != null) break;
                }
                return _viewTypes[name] = t;
            }
        }

        /// <summary>
        /// When a class cannot be found or built, this returns a plain View or FrameLayout, where
        /// Android's inflater throws InflateException.
        /// </summary>
        static View Create(Context context, string name, XElement e)
        {
            var type = FindType(name);
            var attrs = new AttributeSet(e);
            if (type != null && typeof(View).IsAssignableFrom(type))
            {
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                if (ctor != null) return (View)ctor.Invoke(new object[] { context, attrs });
                ctor = type.GetConstructor(new[] { typeof(Context) });
                if (ctor != null) return (View)ctor.Invoke(new object[] { context });
            }
            // A class the stand-in does not know: a plain view (a group when it has children).
            return e.HasElements ? new FrameLayout(context) : new View(context);
        }

        /// <summary>
        /// Only the attributes below are read. Android applies every attribute the view's class
        /// defines, such as padding, gravity and textSize.
        /// </summary>
        void Apply(View view, XElement e)
        {
            string A(string n) => (string)e.Attribute(AndroidNs + n);
            var id = A("id");
            if (id != null) view.Id = Reference(id);
            var visibility = A("visibility");
            if (visibility == "gone") view.Visibility = ViewStates.Gone;
            else if (visibility == "invisible") view.Visibility = ViewStates.Invisible;
            if (A("enabled") == "false") view.Enabled = false;
            if (A("tag") != null) view.Tag = Text(A("tag"));
            if (view is TextView tv)
            {
                if (A("text") != null) tv.Text = Text(A("text"));
                if (A("hint") != null) tv.Hint = Text(A("hint"));
            }
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(A("layout_width")), Size(A("layout_height")));
            var choice = A("choiceMode");
            if (choice != null && view is AbsListView alv)
                alv.ChoiceMode = choice == "singleChoice" ? ChoiceMode.Single : choice == "multipleChoice" ? ChoiceMode.Multiple
                    : choice == "multipleChoiceModal" ? ChoiceMode.MultipleModal : ChoiceMode.None;
            if (view is CompoundButton cb && A("checked") == "true") cb.Checked = true;
            if (view is LinearLayout ll && A("orientation") == "vertical") ll.Orientation = Orientation.Vertical;
            if (view is ProgressBar pb)
            {
                if (A("max") != null) pb.Max = int.Parse(A("max"), CultureInfo.InvariantCulture);
                if (A("progress") != null) pb.Progress = int.Parse(A("progress"), CultureInfo.InvariantCulture);
            }
            var entries = A("entries");
            if (entries != null && view is AdapterView av)
            {
                var items = GetStringArray(Reference(entries));
                if (av is Spinner sp) sp.Adapter = new ArrayAdapter(view.Context, Android.Resource.Layout.SimpleSpinnerItem, items);
                else if (av is ListView lv) lv.Adapter = new ArrayAdapter(view.Context, Android.Resource.Layout.SimpleListItem1, items);
            }
        }

        /// <summary>A layout size: match_parent/fill_parent, wrap_content, or a number of dp/px/sp.</summary>
        static int Size(string value)
        {
            // Units are dropped, so 12sp and 12dp both give 12, and a @dimen reference or a
            // missing value gives wrap_content. Android converts units by density and resolves
            // references.
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            var digits = new string((value ?? "").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            return digits.Length == 0 ? ViewGroup.LayoutParams.WrapContent : (int)float.Parse(digits, CultureInfo.InvariantCulture);
        }

        internal void InflateMenu(Context context, int menuId, IMenu menu) => FillMenu(context, LoadXml("menu", menuId), menu, 0);

        void FillMenu(Context context, XElement menuElement, IMenu menu, int groupId)
        {
            foreach (var e in menuElement.Elements())
            {
                string A(string n) => (string)e.Attribute(AndroidNs + n);
                if (e.Name.LocalName == "group")
                {
                    FillMenu(context, e, menu, Reference(A("id")));
                    continue;
                }
                if (e.Name.LocalName != "item") continue;
                var sub = e.Element("menu");
                IMenuItem item;
                if (sub != null)
                {
                    var sm = ((Menu)menu).AddSubMenu(Text(A("title")));
                    item = sm.Item;
                    ((MenuItem)item).ItemId = Reference(A("id"));
                    FillMenu(context, sub, sm, 0);
                }
                else item = menu.Add(groupId, Reference(A("id")), 0, Text(A("title")));
                if (A("enabled") == "false") item.SetEnabled(false);
                if (A("visible") == "false") item.SetVisible(false);
                if (A("icon") != null) item.SetIcon(Reference(A("icon")));
                var actionLayout = A("actionLayout");
                if (actionLayout != null) ((MenuItem)item).SetActionView(InflateLayout(context, Reference(actionLayout)));
            }
        }
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    public partial class AssetManager : Java.Lang.Object
    {
        readonly string _dir;

        internal AssetManager(string dir) { _dir = dir; }

        string PathOf(string name) => Path.Combine(_dir, name.Replace('/', Path.DirectorySeparatorChar));

        public Stream Open(string fileName) =>
            File.Exists(PathOf(fileName)) ? File.OpenRead(PathOf(fileName)) : throw new Java.IO.FileNotFoundException(fileName);

        public string[] List(string path)
        {
            var dir = PathOf(path ?? "");
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>The attributes of a layout element, given to a view's (Context, IAttributeSet) constructor.</summary>
    internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly XElement _e;
        public AttributeSet(XElement e) { _e = e; }
        public string GetAttributeValue(string namespaceUri, string name) =>
            (string)_e.Attribute(namespaceUri == null ? (XName)name : XName.Get(name, namespaceUri));
    }

    /// <summary>A layout's &lt;fragment&gt;: the host puts the fragment's view in it when the layout becomes an activity's content.</summary>
    internal sealed class FragmentPlaceholder : FrameLayout
    {
        public FragmentPlaceholder(Context context, string className) : base(context) { ClassName = className; }
        public string ClassName { get; }
        public bool Attached { get; set; }
    }
}
