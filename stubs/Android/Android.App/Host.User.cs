// Stands in for the device's user: the commands a start or a test gives, acting on the front screen (see README):
// menu, up, click, longclick, text, check, item, tap, press, drag, button, back, screen, wait, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Preferences;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static partial class Host
    {
        /// <summary>A view that shows a map (the map stand-in's MapView), for `tap`, `press`, `drag` and `screen`.</summary>
        public interface IMapView
        {
            /// <summary>Where a WGS84 position is on the view, through the map's current projection (null when it is off the view).</summary>
            float[] ScreenPointOf(double lon, double lat);

            /// <summary>What the map shows, a line each (printed under the view).</summary>
            IEnumerable<string> Describe();
        }

        /// <summary>Acts one command line on the front screen, then waits until the UI thread is idle.</summary>
        public static void Execute(string line)
        {
            var parts = (line ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            var cmd = parts[0];
            var arg = parts.Length > 1 ? parts[1] : null;
            var rest = parts.Length > 2 ? parts[2] : null;
            try
            {
                switch (cmd)
                {
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg ?? "1", CultureInfo.InvariantCulture)));
                        break;
                    case "screen":
                        Idle();
                        Print(Run(Screen));
                        break;
                    case "quit":
                        Close();
                        return;
                    default:
                        Run(() => Act(cmd, arg, rest));
                        break;
                }
            }
            catch (Exception e)
            {
                Report(e);
            }
            Idle();
        }

        static void Act(string cmd, string arg, string rest)
        {
            var activity = FrontActivity;
            var dialog = FrontDialog;
            switch (cmd)
            {
                case "menu":
                {
                    var item = (activity?.OptionsMenu as Menu)?.AllItems().FirstOrDefault(i => i.ItemId == IdOf(arg));
                    if (item == null) { Print("no menu item: " + arg); return; }
                    if (!item.IsEnabled || !item.IsVisible || dialog != null) return;
                    activity.OnMenuItemSelected(0, item);
                    return;
                }
                case "button":
                {
                    if (!(dialog is AlertDialog ad)) { Print("no dialog"); return; }
                    var which = arg == "positive" ? DialogButtonType.Positive : arg == "negative" ? DialogButtonType.Negative : arg == "neutral" ? DialogButtonType.Neutral : (DialogButtonType)0;
                    if (!ad.PressButton(which)) Print("no button: " + arg);
                    return;
                }
                case "up":
                    // the action bar's up arrow, a menu item of its own (android.R.id.home), when the screen shows it
                    if (activity == null || dialog != null || !activity.ActionBar.HomeAsUp) return;
                    activity.OnMenuItemSelected(0, new MenuItem(0, Android.Resource.Id.Home, "Up"));
                    return;
                case "back":
                    if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); return; }
                    activity?.OnBackPressed();
                    return;
            }
            // a view (or a preference, by its key) of the front dialog or activity
            var view = FindView(arg);
            var pref = view == null ? FindPreference(arg) : null;
            if (cmd == "item")
            {
                // `item <position>` picks in the front dialog's list
                if (rest == null && int.TryParse(arg, out _)) { rest = arg; view = null; }
                var pos = int.Parse(rest ?? "-1", CultureInfo.InvariantCulture);
                if (view is AdapterView list)
                {
                    if (!list.Enabled || !IsShown(list)) return;
                    if (pos < 0 || pos >= list.Count) { Print("no item " + pos + " in " + arg); return; }
                    if (list is Spinner sp) sp.SetSelection(pos);
                    else list.PerformItemClick(list.GetRowView(pos), pos, list.GetItemIdAtPosition(pos));
                }
                else if (view is AutoCompleteTextView ac) ac.PerformItemClick(pos);
                else if (dialog is AlertDialog ad) { if (!ad.PickItem(pos)) Print("no item " + pos); }
                else Print("no list: " + arg);
                return;
            }
            if (view == null && pref == null) { Print("no view: " + arg); return; }
            if (pref != null)
            {
                if (!pref.Enabled) return;
                switch (cmd)
                {
                    case "click": pref.PerformClick(); break;
                    case "text":
                    case "check": pref.SetValueByUser(rest ?? ""); break;
                }
                return;
            }
            if (!view.Enabled || !IsShown(view)) return;
            switch (cmd)
            {
                case "click": view.PerformClick(); break;
                case "longclick": view.PerformLongClick(); break;
                case "text":
                    if (view is TextView tv) tv.Text = rest ?? "";
                    else if (view is DatePicker dp && DateTime.TryParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) dp.UpdateDate(d.Year, d.Month - 1, d.Day);
                    else Print("not a text view: " + arg);
                    break;
                case "check":
                    var value = string.Equals(rest, "true", StringComparison.OrdinalIgnoreCase);
                    if (view is CompoundButton cb) { if (cb.Checked != value) cb.PerformClick(); }
                    else Print("not a checkable view: " + arg);
                    break;
                case "tap":
                case "press":
                case "drag":
                    Touch(view, cmd, rest);
                    break;
                default:
                    Print("unknown command: " + cmd);
                    break;
            }
        }

        /// <summary>The id of a name in the app's Resource.Id (or Android's), or a number.</summary>
        public static int IdOf(string name)
        {
            if (name == null) return 0;
            if (int.TryParse(name, out var n)) return n;
            var id = Resources.IdOf("id", name);
            return id != 0 ? id : Resources.IdOf("id", "android:" + name);
        }

        static IEnumerable<View> Roots()
        {
            var dialog = FrontDialog;
            if (dialog != null)
            {
                if (dialog.ContentView != null) yield return dialog.ContentView;
                yield break;
            }
            var a = FrontActivity;
            if (a?.ContentView != null) yield return a.ContentView;
            if (a != null)
                foreach (var f in a.FragmentManager.Fragments.Where(f => f.View != null && f.View.Parent == null && !(f is DialogFragment)))
                    yield return f.View;
        }

        /// <summary>A finger on a map at WGS84 positions, or on another view at its own x y: down and up (held a second
        /// for `press`), or down, move and up for `drag` (lon lat lon2 lat2, or x y x2 y2).</summary>
        static void Touch(View view, string cmd, string rest)
        {
            var c = (rest ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (c.Length != (cmd == "drag" ? 4 : 2)) { Print("usage: " + cmd + " <view> <lon|x> <lat|y>" + (cmd == "drag" ? " <lon2|x2> <lat2|y2>" : "")); return; }
            Func<double, double, float[]> at = view is IMapView map ? map.ScreenPointOf : (x, y) => new[] { (float)x, (float)y };
            var from = at(c[0], c[1]);
            var to = cmd == "drag" ? at(c[2], c[3]) : from;
            if (from == null || to == null) { Print("not on the map: " + rest); return; }
            long t = Environment.TickCount64;
            view.DispatchTouchEvent(MotionEvent.Obtain(t, t, MotionEventActions.Down, from[0], from[1], 0));
            if (cmd == "drag") view.DispatchTouchEvent(MotionEvent.Obtain(t, t + 200, MotionEventActions.Move, to[0], to[1], 0));
            view.DispatchTouchEvent(MotionEvent.Obtain(t, t + (cmd == "press" ? 1000 : 100), MotionEventActions.Up, to[0], to[1], 0));
        }

        /// <summary>A view of the front screen by name: its id, content description or `<Type>#<n>` (the n-th view of that
        /// type, from 0, in tree order), or `<list>[<row>]/<name>` (a view of the row the list shows at that position).</summary>
        static View FindView(string name) => FindIn(Roots(), name);

        static View FindIn(IEnumerable<View> roots, string name)
        {
            if (name == null) return null;
            var row = Regex.Match(name, @"^([^/\[]+)\[(\d+)\]/(.+)$");
            if (row.Success)
            {
                var pos = int.Parse(row.Groups[2].Value, CultureInfo.InvariantCulture);
                if (!(FindIn(roots, row.Groups[1].Value) is AdapterView list) || pos >= list.Count) return null;
                return FindIn(new[] { list.GetRowView(pos) }, row.Groups[3].Value);
            }
            var id = IdOf(name);
            // else a view by the name `screen` gives it: its content description (a field made in code) or `<Type>#<n>`
            return (id == 0 ? null : roots.Select(r => r.FindViewById(id)).FirstOrDefault(v => v != null))
                ?? TypeNames(roots).FirstOrDefault(n => n.Value == name).Key;
        }

        /// <summary>The name of every view of the roots: its content description, else `<Type>#<n>`.</summary>
        static Dictionary<View, string> TypeNames(IEnumerable<View> roots)
        {
            var names = new Dictionary<View, string>(ReferenceEqualityComparer.Instance);
            var counts = new Dictionary<string, int>();
            foreach (var v in roots.SelectMany(r => r.AllViews()))
            {
                var type = v.GetType().Name;
                counts.TryGetValue(type, out var n);
                names[v] = v.ContentDescription ?? type + "#" + n;
                counts[type] = n + 1;
            }
            return names;
        }

        static IEnumerable<PreferenceScreen> PreferenceScreens() =>
            FrontDialog != null ? Enumerable.Empty<PreferenceScreen>()
            : (FrontActivity?.FragmentManager.Fragments.OfType<PreferenceFragment>().Select(f => f.PreferenceScreen).Where(s => s != null) ?? Enumerable.Empty<PreferenceScreen>());

        static Preference FindPreference(string key) => PreferenceScreens().Select(s => s.FindPreference(key)).FirstOrDefault(p => p != null);

        static bool IsShown(View v)
        {
            for (; v != null; v = v.Parent as View)
                if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        /// <summary>The front screen as text: activity, title, shown views with ids (and texts), lists, preferences,
        /// enabled menu items, the front dialog.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var a = FrontActivity;
            if (a == null) return "activity: none";
            sb.Append("activity: ").Append(a.GetType().FullName).Append('\n');
            sb.Append("title: ").Append(a.Title).Append('\n');
            var roots = new List<View>();
            if (a.ContentView != null) roots.Add(a.ContentView);
            roots.AddRange(a.FragmentManager.Fragments.Where(f => f.View != null && f.View.Parent == null && !(f is DialogFragment)).Select(f => f.View));
            var names = TypeNames(roots);
            foreach (var r in roots) DescribeViews(r, sb, "", names);
            foreach (var s in a.FragmentManager.Fragments.OfType<PreferenceFragment>().Select(f => f.PreferenceScreen).Where(s => s != null))
                foreach (var p in s.All().Where(p => !(p is PreferenceGroup)))
                {
                    sb.Append("preference: ").Append(p.Key).Append(' ').Append(p.GetType().Name).Append(" \"").Append(p.Title).Append('"');
                    if (p.ValueText != null) sb.Append(" = ").Append(p.ValueText);
                    if (!string.IsNullOrEmpty(p.Summary)) sb.Append(" (").Append(p.Summary.Replace("\n", " ")).Append(')');
                    if (!p.Enabled) sb.Append(" [disabled]");
                    sb.Append('\n');
                }
            if (a.OptionsMenu is Menu menu)
                foreach (var item in EnabledItems(menu))
                    sb.Append("menu: ").Append(Resources.NameOf(item.ItemId) ?? item.ItemId.ToString()).Append(" \"").Append(item.TitleFormatted).Append("\"\n");
            var dialog = FrontDialog;
            if (dialog != null)
            {
                sb.Append("dialog: ").Append(dialog.Describe()).Append('\n');
                if (dialog.ContentView != null) DescribeViews(dialog.ContentView, sb, "  ", TypeNames(new[] { dialog.ContentView }));
            }
            return sb.ToString().TrimEnd('\n');
        }

        static IEnumerable<MenuItem> EnabledItems(Menu menu)
        {
            foreach (var item in menu.Items.Where(i => i.IsVisible && i.IsEnabled))
            {
                yield return item;
                if (item.SubMenu is Menu sub)
                    foreach (var s in EnabledItems(sub)) yield return s;
            }
        }

        static void DescribeViews(View root, StringBuilder sb, string indent, Dictionary<View, string> names)
        {
            if (root.Visibility != ViewStates.Visible) return;
            bool hasId = root.Id != View.NoId && root.Id != 0;
            // a view without id is shown by its type and place, unless it only lays out others
            if (hasId || !(root is ViewGroup) || root is AdapterView || root is DatePicker)
            {
                sb.Append(indent).Append("view: ").Append(hasId ? Resources.NameOf(root.Id) ?? root.Id.ToString() : names[root]).Append(' ').Append(root.GetType().Name);
                if (root is TextView tv && tv.Text.Length > 0) sb.Append(" \"").Append(tv.Text.Replace("\n", "\\n")).Append('"');
                if (root is CompoundButton cb) sb.Append(cb.Checked ? " [checked]" : " [unchecked]");
                if (root is DatePicker dp) sb.Append(' ').Append(new DateTime(dp.Year, dp.Month + 1, dp.DayOfMonth).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                if (root is ProgressBar pb) sb.Append(" [").Append(pb.Progress).Append('/').Append(pb.Max).Append(']');
                if (!root.Enabled) sb.Append(" [disabled]");
                sb.Append('\n');
                if (root is IMapView map)
                    foreach (var line in map.Describe()) sb.Append(indent).Append("  ").Append(line).Append('\n');
                if (root is AutoCompleteTextView ac && ac.Adapter != null)
                {
                    // the suggestions (the first 20)
                    for (int i = 0; i < Math.Min(ac.Adapter.Count, 20); i++)
                        sb.Append(indent).Append("  item ").Append(i).Append(": ").Append(ac.Adapter.GetItem(i)).Append('\n');
                    if (ac.Adapter.Count > 20) sb.Append(indent).Append("  (").Append(ac.Adapter.Count).Append(" items)\n");
                }
                if (root is AdapterView list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        string row;
                        View v = null;
                        try
                        {
                            v = list.GetRowView(i);
                            row = v == null ? "" : string.Join(" | ", v.AllViews().OfType<TextView>().Where(t => IsShownIn(t, v) && t.Text.Length > 0).Select(t => t.Text.Replace("\n", "\\n")));
                        }
                        catch (Exception e) { row = "(" + e.GetType().Name + ")"; }
                        var mark = list is AbsListView al && al.ChoiceMode != ChoiceMode.None && al.IsItemChecked(i) ? " [checked]"
                            : list is Spinner && list.SelectedItemPosition == i ? " [selected]" : "";
                        sb.Append(indent).Append("  item ").Append(i).Append(": ").Append(row).Append(mark).Append('\n');
                        // the row's own views (`<list>[<row>]/<view>`), unless the row is one text
                        if (v != null && !(v is TextView)) DescribeViews(v, sb, indent + "    ", TypeNames(new[] { v }));
                    }
                    return;
                }
            }
            if (root is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++) DescribeViews(g.GetChildAt(i), sb, indent, names);
        }

        static bool IsShownIn(View v, View root)
        {
            for (; v != null && v != root; v = v.Parent as View)
                if (v.Visibility != ViewStates.Visible) return false;
            return root.Visibility == ViewStates.Visible;
        }

        /// <summary>Closes every activity (what stopping the app does), so the app can be launched again.</summary>
        public static void Close()
        {
            Run(() =>
            {
                lock (_lock) _dialogs.Clear();
                foreach (var a in Activities.Reverse())
                {
                    lock (_lock) _stack.Remove(a);
                    a.IsFinishing = true;
                    void Step(Action step) { try { step(); } catch (Exception e) { Report(e); } }
                    if (a.Started) { Step(() => a.Call("pause")); Step(() => a.Call("stop")); }
                    Step(() => a.FragmentManager.DetachAll());
                    Step(() => a.Call("destroy"));
                    a.IsDestroyed = true;
                }
            });
            Android.Locations.LocationManager.Instance.Reset();
            Android.Bluetooth.BluetoothAdapter.Reset();
            Idle();
        }
    }
}
