// Stands in for Android.OS parcels (Mono.Android): what a parcelable type writes and reads.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public partial interface IParcelableCreator
    {
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1,
    }

    public partial class Parcel : Java.Lang.Object
    {
        readonly List<object> _values = new List<object>();
        int _read;
        public void WriteString(string val) => _values.Add(val);
        public string ReadString() => (string)_values[_read++];
    }
}
