// Stands in for Java.Util (Mono.Android): Locale and UUID.
using System;
using System.Globalization;

namespace Java.Util
{
    public partial class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, "") { }

        /// <summary>
        /// Java throws NullPointerException on a null argument; this stub takes it as empty.
        /// </summary>
        public Locale(string language, string country) { Language = (language ?? "").ToLowerInvariant(); Country = (country ?? "").ToUpperInvariant(); }

        public string Language { get; }
        public string Country { get; }

        public static Locale English { get; } = new Locale("en");
        public static Locale French { get; } = new Locale("fr");
        public static Locale German { get; } = new Locale("de");
        public static Locale Italian { get; } = new Locale("it");
        public static Locale France { get; } = new Locale("fr", "FR");
        public static Locale CanadaFrench { get; } = new Locale("fr", "CA");

        static Locale _default;

        /// <summary>The machine's culture at first (as a device's language), then what the app sets.</summary>
        public static Locale Default
        {
            get
            {
                if (_default == null)
                {
                    var c = CultureInfo.CurrentUICulture;
                    var parts = c.Name.Split('-');
                    _default = new Locale(parts[0].Length == 0 ? "en" : parts[0], parts.Length > 1 ? parts[1] : "");
                }
                return _default;
            }
            set { _default = value; }
        }

        public override bool Equals(object obj) => obj is Locale l && l.Language == Language && l.Country == Country;
        public override int GetHashCode() => (Language + "_" + Country).GetHashCode();
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }

    public sealed partial class UUID : Java.Lang.Object
    {
        readonly Guid _value;
        UUID(Guid value) { _value = value; }
        /// <summary>
        /// A malformed string throws FormatException here, where Java throws
        /// IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));
        public override string ToString() => _value.ToString();
        public override bool Equals(object obj) => obj is UUID u && u._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }
}
