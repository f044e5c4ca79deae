// Stands in for Android.Util (Mono.Android): IAttributeSet (a layout element's attributes), DisplayMetrics,
// SparseBooleanArray.
using System.Collections.Generic;
using System.Linq;

namespace Android.Util
{
    public partial interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A fixed 1080 pixels in this stub, where Android fills it in from the device's display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
    }

    public partial class SparseBooleanArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, bool> _values = new SortedDictionary<int, bool>();

        public void Put(int key, bool value) => _values[key] = value;
        public bool Get(int key) => _values.TryGetValue(key, out var v) && v;
        public void Clear() => _values.Clear();
        public int Size() => _values.Count;
        public int KeyAt(int index) => _values.Keys.ElementAt(index);
        public bool ValueAt(int index) => _values.Values.ElementAt(index);
    }
}
