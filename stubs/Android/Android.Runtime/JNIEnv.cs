// Stands in for Android.Runtime.JNIEnv and JValue (Mono.Android): the JNI calls the app makes to reach a hidden Java
// method, answered by reflection on the stand-in objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Runtime
{
    public static partial class JNIEnv
    {
        static readonly Dictionary<IntPtr, string> _methods = new Dictionary<IntPtr, string>();

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature)
        {
            // The class and signature are ignored and each call hands out a new id, so a missing
            // method fails only later, at CallObjectMethod, while JNI fails at lookup.
            lock (_methods)
            {
                var id = new IntPtr(0x7000 + _methods.Count + 1);
                _methods[id] = name;
                return id;
            }
        }

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            var target = Java.Lang.Object.GetObject<Java.Lang.Object>(jobject, JniHandleOwnership.DoNotTransfer);
            string name;
            lock (_methods) name = _methods[jmethod];
            var method = target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .First(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == parms.Length);
            var args = method.GetParameters().Select((p, i) => Convert.ChangeType(parms[i].Value, p.ParameterType)).ToArray();
            var result = (Java.Lang.Object)method.Invoke(target, args);
            return result?.Handle ?? IntPtr.Zero;
        }
    }

    public partial struct JValue
    {
        internal readonly object Value;
        public JValue(int value) { Value = value; }
        public JValue(long value) { Value = value; }
        public JValue(bool value) { Value = value; }
        public JValue(IntPtr value) { Value = value; }
    }
}
