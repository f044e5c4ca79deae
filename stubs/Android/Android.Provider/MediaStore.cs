// Stands in for Android.Provider (Mono.Android): MediaStore names and Settings.Secure (AndroidId from the machine id).
using System;

namespace Android.Provider
{
    public static partial class MediaStore
    {
        public static partial class Images
        {
            public static partial class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static partial class InterfaceConsts
                {
                    public const string Data = "_data";
                }
            }
        }
    }

    public static partial class Settings
    {
        public static partial class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>AndroidId: 16 hex digits from the machine id (/etc/machine-id), as a device gives one per device.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name other than AndroidId gives null and the resolver is ignored in this
                // stub, unlike Android, which reads the named setting through the resolver.
                if (name != AndroidId) return null;
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (System.IO.File.Exists(f))
                    {
                        var id = System.IO.File.ReadAllText(f).Trim();
                        if (id.Length >= 16) return id.Substring(0, 16).ToLowerInvariant();
                    }
                var h = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName));
                return Convert.ToHexString(h, 0, 8).ToLowerInvariant();
            }
        }
    }
}
