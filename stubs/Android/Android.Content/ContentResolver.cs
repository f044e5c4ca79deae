// Stands in for Android.Content.ContentResolver and Android.Database.ICursor (Mono.Android): queries over the device's
// media store find nothing (no media provider), so a query gives an empty cursor.
using System;
using Android.Database;

namespace Android.Content
{
    public partial class ContentResolver : Java.Lang.Object
    {
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => new EmptyCursor();

        sealed class EmptyCursor : Java.Lang.Object, ICursor
        {
            public bool MoveToFirst() => false;
            public int GetColumnIndex(string columnName) => -1;
            public string GetString(int columnIndex) => throw new Android.Database.CursorIndexOutOfBoundsException("Index 0 requested, with a size of 0");
            public void Close() { }
        }
    }
}
