// Stands in for Java.Lang.Object (Mono.Android): an array of Java objects carried as one object (filter results), and
// read back as strings.
namespace Java.Lang
{
    public partial class Object
    {
        public static implicit operator Object(Object[] value) => value == null ? null : new Boxed(value);
        public static explicit operator string[](Object value) => (value as Boxed)?.Value is Object[] a ? System.Array.ConvertAll(a, o => o?.ToString()) : null;
    }
}
