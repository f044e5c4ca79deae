using System;
using System.ComponentModel;

namespace MultiLang
{
    /// <summary>
    /// Localised texts by string id. No translation table ships with the app, so the text given
    /// with the id is returned.
    /// </summary>
    public static class ml
    {
        public static string ml_string(int StringID, string Text)
        {
            return Text;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ml_Category : CategoryAttribute
    {
        public ml_Category(int StringID, string Text) : base(ml.ml_string(StringID, Text)) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ml_DisplayName : DisplayNameAttribute
    {
        public ml_DisplayName(int StringID, string Text) : base(ml.ml_string(StringID, Text)) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ml_Description : DescriptionAttribute
    {
        public ml_Description(int StringID, string Text) : base(ml.ml_string(StringID, Text)) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ml_DefaultValue : DefaultValueAttribute
    {
        public ml_DefaultValue(int StringID, string Text) : base(ml.ml_string(StringID, Text)) { }
    }
}

namespace ObsaNex.file.fdi
{
    /// <summary>
    /// Inside this namespace the name MultiLang means the resource class of MultiLang.designer.cs,
    /// so the qualified uses (MultiLang.ml_Category, MultiLang.ml.ml_string) find these nested names.
    /// </summary>
    internal partial class MultiLang
    {
        internal static class ml
        {
            public static string ml_string(int StringID, string Text) { return global::MultiLang.ml.ml_string(StringID, Text); }
        }

        internal class ml_Category : global::MultiLang.ml_Category { public ml_Category(int StringID, string Text) : base(StringID, Text) { } }

        internal class ml_DisplayName : global::MultiLang.ml_DisplayName { public ml_DisplayName(int StringID, string Text) : base(StringID, Text) { } }

        internal class ml_Description : global::MultiLang.ml_Description { public ml_Description(int StringID, string Text) : base(StringID, Text) { } }
    }
}
