// Stands in for Android.Runtime (Mono.Android): the binding attributes and cast/iteration helpers.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public partial class GeneratedEnumAttribute : Attribute
    {
    }

    public static partial class Extensions
    {
        public static IEnumerable<T> ToEnumerable<T>(this Java.Lang.IIterable source)
        {
            var it = source.Iterator();
            while (it.MoveNext())
                yield return (T)it.Current;
        }

        public static T JavaCast<T>(this object instance) where T : class
        {
            if (instance == null) return null;
            // Only an object whose CLR type already is T casts here; Mono.Android can also make a
            // new wrapper for a Java object of that Java type.
            if (instance is T t) return t;
            throw new InvalidCastException(instance.GetType().FullName + " is not " + typeof(T).FullName);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }
}
