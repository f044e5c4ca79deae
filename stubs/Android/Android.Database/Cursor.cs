// Stands in for Android.Database (Mono.Android): ICursor, CursorIndexOutOfBoundsException.
using System;

namespace Android.Database
{
    public partial interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    public partial class CursorIndexOutOfBoundsException : Exception
    {
        public CursorIndexOutOfBoundsException(string message) : base(message) { }
    }
}
