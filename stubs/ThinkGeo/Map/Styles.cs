// Stands in for ThinkGeo.MapSuite.Styles (ThinkGeo MapSuite): point, line, area, text and value styles as plain data.
// Draw hands the features to nothing (the stand-in draws nothing).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Styles
{
    public abstract partial class Style
    {
        /// <summary>
        /// Draw has an empty body in this stub and renders nothing, unlike MapSuite, where a style
        /// draws the given features onto the canvas.
        /// </summary>
        public void Draw(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }

    public enum PointType { Symbol = 0, Bitmap = 1, Character = 2 }

    public enum PointSymbolType { Circle = 0, Square = 1, Triangle = 2, Cross = 3, Star = 4, Diamond = 5 }

    public partial class PointStyle : Style
    {
        public PointStyle() { }

        public PointStyle(GeoFont characterFont, int characterIndex, GeoSolidBrush characterSolidBrush)
        {
            PointType = PointType.Character;
            CharacterFont = characterFont;
            CharacterIndex = characterIndex;
            CharacterSolidBrush = characterSolidBrush;
        }

        public PointStyle(PointSymbolType symbolType, GeoSolidBrush symbolSolidBrush, GeoPen symbolPen, int symbolSize)
        {
            PointType = PointType.Symbol;
            SymbolType = symbolType;
            SymbolSolidBrush = symbolSolidBrush;
            SymbolPen = symbolPen;
            SymbolSize = symbolSize;
        }

        public PointType PointType { get; set; }
        public PointSymbolType SymbolType { get; set; }
        public GeoSolidBrush SymbolSolidBrush { get; set; }
        public GeoPen SymbolPen { get; set; }
        public float SymbolSize { get; set; }
        public GeoFont CharacterFont { get; set; }
        public int CharacterIndex { get; set; }
        public GeoSolidBrush CharacterSolidBrush { get; set; }
        public float XOffsetInPixel { get; set; }
        public float YOffsetInPixel { get; set; }
    }

    public partial class LineStyle : Style
    {
        public LineStyle() { }
        public GeoPen OuterPen { get; set; }
    }

    public partial class AreaStyle : Style
    {
        public AreaStyle() { }
        public GeoSolidBrush FillSolidBrush { get; set; }
        public GeoPen OutlinePen { get; set; }
    }

    public static partial class AreaStyles
    {
        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor) => new AreaStyle { FillSolidBrush = new GeoSolidBrush(fillColor) };
    }

    public enum LabelOverlappingRule { NoOverlapping = 0, AllowOverlapping = 1 }

    public enum LabelDuplicateRule { OneDuplicateLabelPerQuadrant = 0, NoDuplicateLabels = 1, UnlimitedDuplicateLabels = 2 }

    public enum PointPlacement { Center = 0, UpperCenter = 1, LowerCenter = 2, CenterLeft = 3, CenterRight = 4 }

    public partial class TextStyle : Style
    {
        public TextStyle(string textColumnName, GeoFont textFont, GeoSolidBrush textSolidBrush)
        {
            TextColumnName = textColumnName;
            Font = textFont;
            TextSolidBrush = textSolidBrush;
        }

        public string TextColumnName { get; set; }
        public GeoFont Font { get; set; }
        public GeoSolidBrush TextSolidBrush { get; set; }
        public LabelOverlappingRule OverlappingRule { get; set; }
        public LabelDuplicateRule DuplicateRule { get; set; }
        public PointPlacement PointPlacement { get; set; }
        public float XOffsetInPixel { get; set; }
        public float YOffsetInPixel { get; set; }
    }

    /// <summary>Draws each feature with the style of the item whose value equals the feature's value in ColumnName.</summary>
    public partial class ValueStyle : Style
    {
        public string ColumnName { get; set; }
        public Collection<ValueItem> ValueItems { get; } = new Collection<ValueItem>();
    }

    public partial class ValueItem
    {
        public ValueItem(string value, Style style) { Value = value; Style = style; }
        public string Value { get; set; }
        public Style Style { get; set; }
    }
}
