// Stands in for Android.App.Application (Mono.Android): the app's process-wide context.
using System;
using Android.Content;

namespace Android.App
{
    public partial class Application : ContextWrapper
    {
        static Context _context;

        public Application() { }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>The application context: the launched [Application] object, or a plain one when none was launched.</summary>
        public static Context Context
        {
            get { return _context ??= new Application(); }
            internal set { _context = value; }
        }

        public virtual void OnCreate() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class ApplicationAttribute : Attribute
    {
    }
}
