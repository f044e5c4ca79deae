// Stands in for Java.Lang.Object (Mono.Android): an array of Java objects carried as one object (filter results).
namespace Java.Lang
{
    public partial class Object
    {
        public static implicit operator Object(Object[] value) => value == null ? null : new Boxed(value);
    }
}
