// Stands in for Android.Net.Uri (Mono.Android): a parsed URI string.
using System;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) { _text = text; }

        /// <summary>
        /// A null string is kept here, whereas Android's Uri.parse throws NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }
}
