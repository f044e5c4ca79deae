// Stands in for Android.Preferences.PreferenceManager (Mono.Android): the default shared preferences.
namespace Android.Preferences
{
    public static partial class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            Android.Content.SharedPreferences.Get(context.PackageName + "_preferences");
    }
}
