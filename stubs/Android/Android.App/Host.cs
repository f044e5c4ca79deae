// Stands in for the Android device and OS: launches the app, runs the activity stack on one UI thread, prints what the
// user would see (toasts, dialogs, intents for other apps) and lets a start or a test act as the user (Execute).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static partial class Host
    {
        static readonly object _lock = new object();
        static readonly List<Exception> _errors = new List<Exception>();
        static readonly List<Activity> _stack = new List<Activity>();
        static readonly List<Dialog> _dialogs = new List<Dialog>();
        static Resources _resources;
        static Assembly _app;
        static string _packageName, _versionName = "1.0";

        /// <summary>Every line the device showed (toasts, dialogs, intents, errors), also written to standard output.</summary>
        public static event Action<string> Output;

        /// <summary>Exceptions that reached the UI thread's loop (the app would have crashed on a device).</summary>
        public static IList<Exception> Errors { get { lock (_errors) return _errors.ToArray(); } }

        public static Resources Resources
        {
            get
            {
                lock (_lock)
                {
                    if (_resources == null)
                    {
                        var res = FindResources(AppContext.BaseDirectory) ?? Path.Combine(AppContext.BaseDirectory, "Resources");
                        _resources = new Resources(null, res, Path.Combine(Path.GetDirectoryName(res), "Assets"));
                    }
                    return _resources;
                }
            }
        }

        /// <summary>
        /// Without a package from a manifest, the name is built from the assembly name, for example
        /// "com.myapp". On a device the package always comes from the manifest.
        /// </summary>
        public static string PackageName => _packageName ?? "com." + (_app?.GetName().Name ?? "app").ToLowerInvariant();

        internal static string VersionName => _versionName;

        /// <summary>The activity in front (top of the stack), null before launch.</summary>
        public static Activity FrontActivity { get { lock (_lock) return _stack.LastOrDefault(); } }

        /// <summary>The dialog in front (the last one shown and not dismissed), null when none.</summary>
        public static Dialog FrontDialog
        {
            get
            {
                lock (_lock)
                {
                    var front = _stack.LastOrDefault();
                    return _dialogs.LastOrDefault(d => d.Context == front || !(d.Context is Activity));
                }
            }
        }

        public static IList<Activity> Activities { get { lock (_lock) return _stack.ToArray(); } }

        internal static void Print(string line)
        {
            Console.WriteLine(line);
            Output?.Invoke(line);
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            lock (_errors) _errors.Add(e);
            Console.Error.WriteLine("exception: " + e);
            Output?.Invoke("exception: " + e.GetType().FullName + ": " + e.Message);
        }

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            switch (name)
            {
                case Context.LocationService: return Android.Locations.LocationManager.Instance;
                case Context.LayoutInflaterService: return LayoutInflater.From(context);
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                // Any other service name gives null here, including services a device provides,
                // such as connectivity or notifications.
                default: return null;
            }
        }

        // ---- UI thread

        /// <summary>Runs the action on the UI thread and waits for it (directly when already on it).</summary>
        public static void Run(Action action)
        {
            var looper = Looper.MainLooper;
            if (looper.IsCurrentThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                looper.Enqueue(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error.Message, error);
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until the UI thread has run everything queued, also what that queued in turn.</summary>
        public static void Idle()
        {
            for (int i = 0; i < 50; i++)
            {
                Run(() => { });
                if (Looper.MainLooper.Pending == 0) return;
            }
        }

        // ---- launch

        /// <summary>Launches the app: the [Application] class (if any) and its OnCreate, then the MainLauncher activity.</summary>
        public static void Launch(Assembly app)
        {
            if (Activities.Count > 0) Close();
            _app = app;
            lock (_errors) _errors.Clear();
            SharedPreferences.Reset();
            LoadReferences(app, new HashSet<string>());
            var dir = Path.GetDirectoryName(app.Location);
            var resDir = FindResources(dir) ?? FindResources(AppContext.BaseDirectory) ?? Path.Combine(dir, "Resources");
            var resourceClass = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null && t.GetNestedType("Layout") != null);
            lock (_lock) _resources = new Resources(resourceClass, resDir, Path.Combine(Path.GetDirectoryName(resDir), "Assets"));
            dir = Path.GetDirectoryName(resDir);
            var manifest = new[] { "AndroidManifest.xml", Path.Combine("Properties", "AndroidManifest.xml") }.Select(f => Path.Combine(dir, f)).FirstOrDefault(File.Exists);
            if (manifest != null)
            {
                var root = XDocument.Load(manifest).Root;
                _packageName = (string)root.Attribute("package");
                _versionName = (string)root.Attribute(Resources.AndroidNs + "versionName") ?? _versionName;
            }
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + app.GetName().Name);
            Run(() =>
            {
                var appType = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                if (appType != null)
                {
                    var application = (Application)Activator.CreateInstance(appType, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
                    Application.Context = application;
                    application.OnCreate();
                }
                StartActivity(null, new Intent(Application.Context, launcher) { Action = Intent.ActionMain }, -1);
            });
            Idle();
        }

        // The app's Resources folder in the output (Resources/, or src/Droid/Resources/ as the project copies it): a
        // folder named Resources that holds layout or values.
        static string FindResources(string dir)
        {
            if (dir == null || !Directory.Exists(dir)) return null;
            bool IsRes(string d) => Directory.Exists(Path.Combine(d, "values")) || Directory.Exists(Path.Combine(d, "layout"));
            var direct = Path.Combine(dir, "Resources");
            if (Directory.Exists(direct) && IsRes(direct)) return direct;
            return Directory.EnumerateDirectories(dir, "Resources", SearchOption.AllDirectories).Where(IsRes).OrderBy(d => d.Length).FirstOrDefault();
        }

        // Loads the assemblies the app names, so that layouts can name their classes (a device has them all).
        static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var r in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(r.FullName) || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib") continue;
                try { LoadReferences(Assembly.Load(r), seen); } catch (Exception) { }
            }
        }

        // ---- activities

        internal static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            var type = intent.Component;
            // An intent with no component class is only printed. It is never matched against the
            // app's own activities, so an implicit intent that a device would route to one of them
            // starts nothing here.
            if (type == null)
            {
                var inner = intent.Action == Intent.ActionChooser ? intent.Extras?.Get(Intent.ExtraIntent) as Intent : null;
                Print("intent: " + (inner != null ? inner.ToString() : intent.ToString()));
                return;
            }
            new Handler(Looper.MainLooper).Post(() =>
            {
                var previous = FrontActivity;
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                activity.Caller = caller ?? previous;
                activity.RequestCode = requestCode;
                var label = type.GetCustomAttribute<ActivityAttribute>()?.Label;
                // With no Label on the attribute, the title becomes the class name. On a device,
                // an activity without a label takes the application's label.
                activity.Title = label != null ? Resources.Text(label) : type.Name;
                previous?.Call("pause");
                lock (_lock) _stack.Add(activity);
                try
                {
                    activity.Call("create");
                    RunFragments(activity, f => f.OnActivityCreated(null));
                    if (activity.IsFinishing) return;
                    activity.Call("start");
                    RunFragments(activity, f => f.OnStart());
                    activity.Started = true;
                    activity.Call("resume");
                    RunFragments(activity, f => f.OnResume());
                    CreateOptionsMenu(activity);
                }
                finally
                {
                    previous?.Call("stop");
                }
            });
        }

        static void RunFragments(Activity activity, Action<Fragment> step)
        {
            foreach (var f in activity.FragmentManager.Fragments.Where(f => f.FromLayout).ToArray()) step(f);
        }

        internal static void CreateOptionsMenu(Activity activity)
        {
            var menu = new Menu();
            activity.OptionsMenu = menu;
            if (activity.OnCreateOptionsMenu(menu)) activity.OnPrepareOptionsMenu(menu);
        }

        /// <summary>Finishing pops the activity (later on the UI thread); the caller gets OnActivityResult and comes back to front.</summary>
        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                bool wasFront;
                lock (_lock)
                {
                    wasFront = _stack.LastOrDefault() == activity;
                    _stack.Remove(activity);
                    _dialogs.RemoveAll(d => d.Context == activity);
                }
                if (activity.Started) activity.Call("pause");
                var caller = activity.Caller;
                // The caller gets OnActivityResult and restarts only if the finished activity was
                // in front and the caller is now in front. On a device, a pending result is
                // delivered whenever the caller next resumes.
                if (wasFront && caller != null && FrontActivity == caller)
                {
                    if (activity.RequestCode >= 0) caller.Call("result", data: activity.ResultData, requestCode: activity.RequestCode, result: activity.ResultCode);
                    caller.Call("restart");
                    caller.Call("start");
                    caller.Call("resume");
                }
                if (activity.Started) activity.Call("stop");
                activity.FragmentManager.DetachAll();
                activity.Call("destroy");
                activity.IsDestroyed = true;
                if (FrontActivity == null) Print("app: closed");
            });
        }

        internal static void AttachFragments(Activity activity, View root)
        {
            foreach (var holder in root.AllViews().OfType<FragmentPlaceholder>().Where(h => !h.Attached).ToArray())
            {
                holder.Attached = true;
                var type = Resources.FindType(holder.ClassName) ?? throw new InvalidOperationException("fragment class not found: " + holder.ClassName);
                var fragment = (Fragment)Activator.CreateInstance(type);
                fragment.FromLayout = true;
                activity.FragmentManager.Fragments.Add(fragment);
                fragment.Id = holder.Id;
                var view = fragment.AttachFromLayout(activity, holder);
                if (view != null) holder.AddView(view);
            }
        }

        // ---- dialogs

        internal static void ShowDialog(Dialog dialog)
        {
            lock (_lock) _dialogs.Add(dialog);
            Print("dialog: " + dialog.Describe());
        }

        internal static void DismissDialog(Dialog dialog)
        {
            lock (_lock) _dialogs.Remove(dialog);
        }
    }
}
