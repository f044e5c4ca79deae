using System.Linq;
using ObsaNex.file.agi;
using ObsaNex.file.fdi;
using ThinkGeo.MapSuite.Drawing;

namespace ObsaNex.Droid
{
    /// <summary>
    /// "Colour of the object when not filled in": a class whose dictionary has an attribute with UseNullColor draws the
    /// entities where that attribute is empty in the attribute's NullColor.
    /// </summary>
    public static class DiccoHelper
    {
        private static fdiAttribute NullConditionAttribute(fdiClass fc)
        {
            return fc?.Attributes.FirstOrDefault(a => a.UseNullColor);
        }

        public static bool HasCondition(fdiClass fc)
        {
            return NullConditionAttribute(fc) != null;
        }

        public static GeoColor getNullConditionColor(fdiClass fc)
        {
            var color = NullConditionAttribute(fc).NullColor;
            return GeoColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static bool MatchNullCondition(fdiClass fc, agiEntity entity)
        {
            string value;
            return !entity.Attrib.TryGetValue(NullConditionAttribute(fc).Name, out value) || string.IsNullOrEmpty(value);
        }
    }
}
