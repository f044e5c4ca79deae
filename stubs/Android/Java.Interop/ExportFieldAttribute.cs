// Stands in for Java.Interop.ExportFieldAttribute (Mono.Android): marks a static method as a Java field.
using System;

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public partial class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
