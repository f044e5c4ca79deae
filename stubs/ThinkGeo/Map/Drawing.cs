// Stands in for ThinkGeo.MapSuite.Drawing (ThinkGeo MapSuite): colours, brushes, pens, fonts and images as plain data,
// and a canvas that keeps what it is given and draws nothing.
using System;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Drawing
{
    public enum RandomColorType { All = 0 }

    public partial struct GeoColor
    {
        public GeoColor(int alpha, int red, int green, int blue)
        {
            AlphaComponent = (byte)alpha; RedComponent = (byte)red; GreenComponent = (byte)green; BlueComponent = (byte)blue;
        }

        public GeoColor(int alpha, GeoColor fromColor) : this(alpha, fromColor.RedComponent, fromColor.GreenComponent, fromColor.BlueComponent)
        {
        }

        public byte AlphaComponent { get; set; }
        public byte RedComponent { get; set; }
        public byte GreenComponent { get; set; }
        public byte BlueComponent { get; set; }

        public static GeoColor FromArgb(int alpha, int red, int green, int blue) => new GeoColor(alpha, red, green, blue);
        public static GeoColor FromArgb(int alpha, GeoColor baseColor) => new GeoColor(alpha, baseColor);

        private static readonly Random _random = new Random();

        /// <summary>
        /// The colorType argument is ignored, so every call returns a fully opaque colour with red,
        /// green and blue each drawn from 0 to 255; MapSuite's GetRandomGeoColor uses the type to
        /// narrow the colours it picks.
        /// </summary>
        public static GeoColor GetRandomGeoColor(RandomColorType colorType)
        {
            lock (_random)
                return new GeoColor(255, _random.Next(256), _random.Next(256), _random.Next(256));
        }

        public override string ToString() => "#" + AlphaComponent.ToString("X2") + RedComponent.ToString("X2") + GreenComponent.ToString("X2") + BlueComponent.ToString("X2");

        public static partial class SimpleColors
        {
            public static GeoColor Black => new GeoColor(255, 0, 0, 0);
        }

        public static partial class StandardColors
        {
            public static GeoColor Black => new GeoColor(255, 0, 0, 0);
            public static GeoColor Red => new GeoColor(255, 255, 0, 0);
            public static GeoColor Orange => new GeoColor(255, 255, 165, 0);
            public static GeoColor PaleGoldenrod => new GeoColor(255, 238, 232, 170);
        }
    }

    public partial class GeoSolidBrush
    {
        public GeoSolidBrush() { }
        public GeoSolidBrush(GeoColor color) { Color = color; }
        public GeoColor Color { get; set; }
    }

    public partial class GeoPen
    {
        public GeoPen() : this(GeoColor.SimpleColors.Black, 1) { }
        public GeoPen(GeoColor color) : this(color, 1) { }
        public GeoPen(GeoColor color, float width) { Color = color; Width = width; }
        public GeoColor Color { get; set; }
        public float Width { get; set; }
    }

    public partial class GeoFont
    {
        public GeoFont(string fontName, float size) { FontName = fontName; Size = size; }
        public string FontName { get; set; }
        public float Size { get; set; }
    }

    /// <summary>An image: a size and the platform image it wraps (a Bitmap, a decoder's image...).</summary>
    public partial class GeoImage : IDisposable
    {
        public GeoImage(int width, int height) { Width = width; Height = height; }
        public GeoImage(object nativeImage) { NativeImage = nativeImage; }
        public int Width { get; set; }
        public int Height { get; set; }
        public object NativeImage { get; set; }

        public void Dispose()
        {
            (NativeImage as IDisposable)?.Dispose();
            NativeImage = null;
        }
    }

    /// <summary>A canvas over an image and a world extent; it keeps them and draws nothing.</summary>
    public abstract partial class GeoCanvas
    {
        public object NativeImage { get; private set; }
        public RectangleShape CurrentWorldExtent { get; private set; }
        public GeographyUnit MapUnit { get; private set; }
        public bool IsDrawing { get; private set; }

        public void BeginDrawing(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit)
        {
            NativeImage = nativeImage; CurrentWorldExtent = worldExtent; MapUnit = drawingMapUnit; IsDrawing = true;
        }

        public void EndDrawing() { IsDrawing = false; }
    }

    public partial class PlatformGeoCanvas : GeoCanvas
    {
        public PlatformGeoCanvas() { }
    }
}

namespace ThinkGeo.MapSuite.Styles
{
    public partial class SimpleCandidate
    {
    }
}
