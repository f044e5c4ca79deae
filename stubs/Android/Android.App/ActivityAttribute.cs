// Stands in for Android.App.ActivityAttribute (Mono.Android): what the manifest would say about an activity.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
    }
}
