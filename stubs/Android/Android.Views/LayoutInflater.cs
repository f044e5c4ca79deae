// Stands in for Android.Views.LayoutInflater and Window (Mono.Android): layouts are read from Resources/layout.
using System;
using Android.Content;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Android.App.Host.Resources.InflateLayout(Context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            // With attachToRoot false, the root is ignored here, while Android uses it to give the
            // inflated view its layout parameters.
            return view;
        }
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        Progress = 2,
        IndeterminateProgress = 5,
        ActionBar = 8,
    }

    public partial class Window : Java.Lang.Object
    {
        readonly Action<string> _setTitle;

        public Window(Action<string> setTitle) { _setTitle = setTitle; }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public View DecorView { get; internal set; }

        /// <summary>
        /// Always true, whatever the feature, in this stub.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetTitle(string title) => _setTitle?.Invoke(title);
    }

    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public int WindowAnimations { get; set; }
    }
}
