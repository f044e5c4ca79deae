// Stands in for Java.Lang (Mono.Android): Object (the base of every Java-side object, here a plain .NET object with a
// handle the JNI stand-in can find it by), String, ICharSequence, Class, IRunnable, IIterable, ClassCastException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        static readonly Dictionary<IntPtr, WeakReference<Object>> _handles = new Dictionary<IntPtr, WeakReference<Object>>();
        static long _nextHandle = 0x1000;
        IntPtr _handle;

        public Object() { }

        /// <summary>
        /// The handle and ownership are ignored, so the object does not wrap the given Java
        /// instance. In Xamarin this constructor binds the wrapper to that handle.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>A handle unique to this object (what JNI would give), registered so GetObject finds the object again.</summary>
        public IntPtr Handle
        {
            get
            {
                lock (_handles)
                {
                    if (_handle == IntPtr.Zero)
                    {
                        _handle = new IntPtr(System.Threading.Interlocked.Increment(ref _nextHandle));
                        _handles[_handle] = new WeakReference<Object>(this);
                    }
                    return _handle;
                }
            }
        }

        public Class Class => Class.FromType(GetType());

        public static T GetObject<T>(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : Object
        {
            lock (_handles)
                return _handles.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? (T)o : null;
        }

        /// <summary>
        /// Empty in this stub, unlike Xamarin, where Dispose releases the object's JNI reference.
        /// </summary>
        public virtual void Dispose() { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(long value) => new Boxed(value);
        public static implicit operator Object(float value) => new Boxed(value);
        public static implicit operator Object(double value) => new Boxed(value);
        public static implicit operator Object(bool value) => new Boxed(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => Convert.ToInt32(((Boxed)value).Value);
        public static explicit operator long(Object value) => Convert.ToInt64(((Boxed)value).Value);
        public static explicit operator double(Object value) => Convert.ToDouble(((Boxed)value).Value);
        public static explicit operator bool(Object value) => (bool)((Boxed)value).Value;
    }

    /// <summary>A .NET value carried where Java wants an object (what Mono.Android does with Java.Lang.Integer etc.).</summary>
    public partial class Boxed : Object
    {
        public Boxed(object value) { Value = value; }
        public object Value { get; }
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Boxed b ? Equals(Value, b.Value) : Equals(Value, obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public partial interface ICharSequence : IEnumerable<char>
    {
    }

    public sealed partial class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value ?? ""; }
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s ? s._value == _value : obj is string t && t == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _value.GetEnumerator();

        /// <summary>Java's String.format: %[index$][flags][width][.precision](s|d|f|x|c|b|%|n).</summary>
        public static string Format(string format, params Object[] args)
        {
            int next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([a-zA-Z%])", m =>
            {
                var conv = m.Groups[5].Value;
                if (conv == "%") return "%";
                if (conv == "n") return "\n";
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                // An index past the arguments yields null here, which %s prints as "null". Java
                // throws MissingFormatArgumentException instead.
                var arg = args != null && index < args.Length ? args[index] : null;
                object v = arg is Boxed b ? b.Value : arg?.ToString();
                var flags = m.Groups[2].Value;
                var prec = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : -1;
                string s;
                switch (char.ToLowerInvariant(conv[0]))
                {
                    case 'd': s = Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(flags.Contains(",") ? "N0" : "D", CultureInfo.InvariantCulture); break;
                    case 'f': s = Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString((flags.Contains(",") ? "N" : "F") + (prec < 0 ? 6 : prec), CultureInfo.InvariantCulture); break;
                    case 'e': s = Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString("e" + (prec < 0 ? 6 : prec), CultureInfo.InvariantCulture); break;
                    case 'x': s = Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString("x"); break;
                    case 'b': s = v == null ? "false" : v is bool bo ? (bo ? "true" : "false") : "true"; break;
                    // Any conversion letter not handled above falls through to plain text. Java
                    // throws UnknownFormatConversionException for letters it does not know.
                    default: s = v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture); if (prec >= 0 && s.Length > prec) s = s.Substring(0, prec); break;
                }
                if (flags.Contains("+") && "df".Contains(conv) && !s.StartsWith("-")) s = "+" + s;
                if (m.Groups[3].Success)
                {
                    var w = int.Parse(m.Groups[3].Value);
                    s = flags.Contains("-") ? s.PadRight(w) : flags.Contains("0") ? s.PadLeft(w, '0') : s.PadLeft(w);
                }
                return char.IsUpper(conv[0]) ? s.ToUpperInvariant() : s;
            });
        }
    }

    public sealed partial class Class : Object
    {
        readonly Type _type;
        Class(Type type) { _type = type; }

        public static Class FromType(Type type) => new Class(type);

        /// <summary>The Java name Xamarin gives a .NET class: the Name of its [Activity] if given; a nested class is
        /// its outer class's name, '_', its own name; else the namespace in lower case, '.', the class name.</summary>
        public string Name => JavaName(_type);

        static string JavaName(Type t)
        {
            var a = (Android.App.ActivityAttribute)Attribute.GetCustomAttribute(t, typeof(Android.App.ActivityAttribute), false);
            if (a?.Name != null) return a.Name;
            if (t.DeclaringType != null) return JavaName(t.DeclaringType) + "_" + t.Name;
            return (t.Namespace == null ? "" : t.Namespace.ToLowerInvariant() + ".") + t.Name;
        }

    }

    public partial class ClassCastException : Exception
    {
        public ClassCastException() { }
        public ClassCastException(string message) : base(message) { }
    }

    public partial interface IIterable
    {
        System.Collections.IEnumerator Iterator();
    }

    public partial interface IRunnable
    {
        void Run();
    }
}
