// Stands in for Android.Content.Context (Mono.Android): the app's environment (services, looper, resources, preferences).
using System;
using Android.OS;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";

        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual Java.Lang.Object GetSystemService(string name) => Android.App.Host.GetSystemService(this, name);

        public virtual string PackageName => Android.App.Host.PackageName;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        /// <summary>
        /// This returns the context itself, where an Android ContextWrapper returns the context it
        /// wraps.
        /// </summary>
        public virtual Context BaseContext => this;
        public virtual Android.Content.Res.Resources Resources => Android.App.Host.Resources;
        public virtual Android.Content.Res.AssetManager Assets => Android.App.Host.Resources.Assets;
        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        /// <summary>Outside an activity: an explicit intent starts on top of the front activity, others are printed.</summary>
        public virtual void StartActivity(Intent intent) => Android.App.Host.StartActivity(null, intent, -1);

    }

    public partial class ContextWrapper : Context
    {
    }
}
