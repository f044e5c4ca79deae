// Stands in for netDxf.Vector3 and netDxf.AciColor (netDxf): a 3D point and an AutoCAD colour index.
using System;
using System.Collections.Generic;

namespace netDxf
{
    public partial struct Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }
    }

    /// <summary>An AutoCAD colour index (ACI); a true colour becomes the nearest index.</summary>
    public partial class AciColor
    {
        public short Index { get; }

        public AciColor(short index)
        {
            Index = index;
        }

        public AciColor(System.Drawing.Color color)
        {
            // Only the nearest index is kept here; netDxf's AciColor built from RGB values also
            // keeps them as a true colour.
            Index = Nearest(color.R, color.G, color.B);
        }

        public static AciColor ByLayer => new AciColor(256);

        private static List<(short, int, int, int)> _palette;

        private static short Nearest(int r, int g, int b)
        {
            // 7 is AutoCAD's "black or white" colour (drawn against the background).
            if ((r == 0 && g == 0 && b == 0) || (r == 255 && g == 255 && b == 255)) return 7;
            if (_palette == null) _palette = Palette();
            short best = 7;
            long bestD = long.MaxValue;
            foreach (var (i, pr, pg, pb) in _palette)
            {
                long d = (long)(r - pr) * (r - pr) + (long)(g - pg) * (g - pg) + (long)(b - pb) * (b - pb);
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        /// <summary>The standard ACI palette: 1-9 fixed, 10-249 by hue (15° steps), value and half saturation, 250-255 greys.</summary>
        private static List<(short, int, int, int)> Palette()
        {
            var p = new List<(short, int, int, int)>
            {
                (1, 255, 0, 0), (2, 255, 255, 0), (3, 0, 255, 0), (4, 0, 255, 255), (5, 0, 0, 255), (6, 255, 0, 255),
                (8, 65, 65, 65), (9, 128, 128, 128)
            };
            double[] values = { 1, 1, 0.65, 0.65, 0.5, 0.5, 0.3, 0.3, 0.15, 0.15 };
            for (short i = 10; i < 250; i++)
            {
                double h = (i / 10 - 1) * 15.0, v = values[i % 10], s = (i % 2 == 0) ? 1 : 0.5;
                double c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
                double r = 0, g = 0, b = 0;
                if (h < 60) { r = c; g = x; } else if (h < 120) { r = x; g = c; } else if (h < 180) { g = c; b = x; }
                else if (h < 240) { g = x; b = c; } else if (h < 300) { r = x; b = c; } else { r = c; b = x; }
                p.Add((i, (int)((r + m) * 255), (int)((g + m) * 255), (int)((b + m) * 255)));
            }
            int[] greys = { 51, 80, 105, 130, 190, 255 };
            for (short i = 250; i < 256; i++) p.Add((i, greys[i - 250], greys[i - 250], greys[i - 250]));
            return p;
        }
    }
}
