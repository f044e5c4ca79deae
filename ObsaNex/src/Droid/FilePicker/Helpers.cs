/*
 * Extension helpers for the file picker: a layout inflater lookup, attribute tests that treat null
 * or missing entries as false, and OpenBrowser, which builds the intent whose extras
 * FileListActivity reads in OnCreate.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using System;
using System.IO;

namespace ObsaNex.Droid.FilePicker
{
    public static class Helpers
    {
        public static LayoutInflater GetLayoutInflater(this Context context)
        {
            // GetSystemService returns a Java object, so it is cast to LayoutInflater through
            // JavaCast.
            return context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
        }

        /// <summary>
        /// Returns true if the FileSystemInfo instance has the attribute directory
        /// </summary>
        /// <param name="fsi"></param>
        /// <returns></returns>
        public static bool IsDirectory(this FileSystemInfo fsi)
        {
            // Null or missing entries give false, so an entry deleted after listing counts as
            // neither folder, file nor visible.
            if (fsi == null || !fsi.Exists)
            {
                return false;
            }

            return (fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public static bool IsFile(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
            {
                return false;
            }

            return !IsDirectory(fsi);
        }

        public static bool IsVisible(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
            {
                return false;
            }

            var hidden = (fsi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
            return !hidden;
        }

        /// <summary>
        /// Only builds the intent; the caller starts it and reads the "FileNames" string array from
        /// the result. history preselects paths, and a null title falls back to the activity's
        /// default.
        /// </summary>
        public static Intent OpenBrowser(this Context context, bool showParent, string initialFolder, string SearchPattern, bool selectMultiFile, bool selectMultiFileAcrossDir, bool selectMultiDir, bool enablefeature, String[] history=null, string title = null)
        {
            Intent ii = new Intent();
            ii.SetClass(context, typeof(FileListActivity));
            ii.PutExtra("Title", title);
            ii.PutExtra("InitialFolder", initialFolder);
            ii.PutExtra("SearchPattern", SearchPattern);
            ii.PutExtra("ShowParent", showParent);
            ii.PutExtra("EnableFeature", enablefeature);

            ii.PutExtra("CheckboxFile", selectMultiFile);
            ii.PutExtra("CheckboxFileAcrossDir", selectMultiFileAcrossDir);
            ii.PutExtra("CheckboxDir", selectMultiDir);
            ii.PutExtra("FileNames", history);

            return ii;
        }
    }
}
