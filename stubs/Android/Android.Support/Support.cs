// Stands in for Android.Support.* (Android support libraries): FileProvider, LocalBroadcastManager,
// FloatingActionButton.
using System;
using Android.Content;
using Android.Util;

namespace Android.Support.V4.Content
{
    public partial class FileProvider : Java.Lang.Object
    {
        /// <summary>A content:// URI naming the file under the provider's authority (as the app's provider_paths allow).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/root" + System.IO.Path.GetFullPath(file.Path));
    }

    public partial class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager _instance = new LocalBroadcastManager();

        public static LocalBroadcastManager GetInstance(Context context) => _instance;

        public bool SendBroadcast(Intent intent) => true;
    }
}

namespace Android.Support.Design.Widget
{
    public partial class FloatingActionButton : Android.Widget.ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void Show() => Visibility = Android.Views.ViewStates.Visible;
        public void Hide() => Visibility = Android.Views.ViewStates.Gone;
    }
}

namespace Android.Support.V7.App
{
    /// <summary>AppCompat's activity (the app only names the namespace).</summary>
    public partial class AppCompatActivity : Android.App.Activity
    {
    }
}
