/*
 * Loads a JPEG 2000 raster and its georeferencing, then serves map-extent crops of it as Android
 * bitmaps. LoadFile reads the origin and pixel steps from a .jgw world file next to the image.
 * Failing that, it uses the control points of a .tab file, and failing that, GML text near the
 * start of the .jp2 itself. It then opens the image and caches its world extent. GetScaledBitmap
 * relies on the extent and file name that LoadFile stores, so LoadFile must run first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Android.Graphics;
using BitMiracle.Jpeg2k;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Shapes;
using Math = System.Math;

namespace ObsaNex.Droid.CustomLayer.jp2
{
    [Serializable]
    public class CustomJpeg2000RasterWrapper
    {
        /// <summary>
        /// GetWorldFile uses offsetX1 as the world width of one pixel and offsetY2 as its height,
        /// negative when y decreases downward.
        /// </summary>
        private float offsetX1;
        private float offsetY1;
        private float offsetX2;
        private float offsetY2;
        private string _jpeg2000filename;
        /// <summary>
        /// World coordinates of the image's upper-left corner. If both are still zero after
        /// parsing, LoadFile treats the position as missing.
        /// </summary>
        private float posX;
        private float posY;
        /// <summary>
        /// Set by the first LoadFile call. GetScaledBitmap converts view extents to source pixels
        /// against it.
        /// </summary>
        private RectangleShape originalExtent;
        private int _originalWidth;
        private int _originalHeight;

        public GeoImage LoadFile(string jpeg2000filename)
        {
            _jpeg2000filename = jpeg2000filename;

            //Test world file
            if (File.Exists(jpeg2000filename.Replace(".jp2", ".jgw")))
            {
                //0.5 0.0000000 0.0000000 -0.5 1185824.25 4265744.25
                try
                {
                    // The sidecar path comes from a case-sensitive replace of ".jp2", so an image
                    // named x.JP2 finds no .jgw or .tab and falls through to the GML search.
                    var lines = File.ReadAllLines(jpeg2000filename.Replace(".jp2", ".jgw"));

                    // World-file lines hold the x pixel size, two rotation terms, the y pixel
                    // size, then the x and y of the upper-left pixel. With the sample above,
                    // offsetX1 is 0.5, offsetY2 is -0.5 and the origin is (1185824.25,
                    // 4265744.25). A file with fewer than six lines throws
                    // IndexOutOfRangeException.
                    offsetX1 = float.Parse(lines[0].Trim(), CultureInfo.InvariantCulture);
                    offsetY1 = float.Parse(lines[1].Trim(), CultureInfo.InvariantCulture);
                    offsetX2 = float.Parse(lines[2].Trim(), CultureInfo.InvariantCulture);
                    offsetY2 = float.Parse(lines[3].Trim(), CultureInfo.InvariantCulture);
                    posX     = float.Parse(lines[4].Trim(), CultureInfo.InvariantCulture);
                    posY     = float.Parse(lines[5].Trim(), CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    throw ex;

                }
            }
            //Test tab file
            else if (File.Exists(jpeg2000filename.Replace(".jp2", ".tab")))
            {
                try
                {
                    // Each pattern picks the control point with one label. Groups x1/y1 hold world
                    // coordinates and x2/y2 hold pixel coordinates. World values must be digits, a
                    // dot and digits with no sign. A label that does not match leaves empty
                    // groups, and float.Parse then throws FormatException.
                    var fulltab = File.ReadAllText(jpeg2000filename.Replace(".jp2", ".tab"));

                    //(1185162.250000,4267521.250000) (0,0) Label "Pt 1",
                    var match1 = Regex.Match(fulltab, @"\((?<x1>\d+\.\d+),(?<y1>\d+\.\d+)\)\s+\((?<x2>\d+),(?<y2>\d+)\)\sLabel \""Pt 1\""");

                    //(1187898.250000,4267519.250000) (11026,0) Label "Pt 2",
                    var match2 = Regex.Match(fulltab, @"\((?<x1>\d+\.\d+),(?<y1>\d+\.\d+)\)\s+\((?<x2>\d+),(?<y2>\d+)\)\sLabel \""Pt 2\""");

                    //(1187898.250000,4264869.250000) (11026,8551) Label "Pt 3",
                    var match3 = Regex.Match(fulltab, @"\((?<x1>\d+\.\d+),(?<y1>\d+\.\d+)\)\s+\((?<x2>\d+),(?<y2>\d+)\)\sLabel \""Pt 3\""");

                    //(1185162.250000,4264871.250000) (0,8551) Label "Pt 4",
                    var match4 = Regex.Match(fulltab, @"\((?<x1>\d+\.\d+),(?<y1>\d+\.\d+)\)\s+\((?<x2>\d+),(?<y2>\d+)\)\sLabel \""Pt 4\""");

                    var x_upper1 = float.Parse(match1.Groups["x1"].Value, CultureInfo.InvariantCulture);
                    var y_upper1 = float.Parse(match1.Groups["y1"].Value, CultureInfo.InvariantCulture);

                    var x_upper2 = float.Parse(match2.Groups["x1"].Value, CultureInfo.InvariantCulture);
                    var y_upper2 = float.Parse(match2.Groups["y1"].Value, CultureInfo.InvariantCulture);

                    var x_lower1 = float.Parse(match3.Groups["x1"].Value, CultureInfo.InvariantCulture);
                    var y_lower1 = float.Parse(match3.Groups["y1"].Value, CultureInfo.InvariantCulture);

                    var x1_top = float.Parse(match1.Groups["x2"].Value, CultureInfo.InvariantCulture);
                    var y1_top = float.Parse(match1.Groups["y2"].Value, CultureInfo.InvariantCulture);

                    var x2_top = float.Parse(match2.Groups["x2"].Value, CultureInfo.InvariantCulture);
                    var y2_top = float.Parse(match2.Groups["y2"].Value, CultureInfo.InvariantCulture);

                    var x2_bottom = float.Parse(match3.Groups["x2"].Value, CultureInfo.InvariantCulture);
                    var y2_bottom = float.Parse(match3.Groups["y2"].Value, CultureInfo.InvariantCulture);


                    // Point 1 to point 2 runs along the top edge. With the samples, offsetX1 =
                    // (1187898.25 - 1185162.25) / (11026 - 0) ≈ 0.248 world units per pixel.
                    // offsetY1 divides by a zero pixel difference, because both points sit on row
                    // 0.
                    offsetX1 = (x_upper2 - x_upper1) / (x2_top - x1_top);
                    offsetY1 = (y_upper2 - y_upper1) / (y2_top - y1_top);

                    // Point 2 to point 3 runs down the right edge. With the samples, offsetY2 =
                    // (4264869.25 - 4267519.25) / (8551 - 0) ≈ -0.31. offsetX2 is 0 / 0 there,
                    // which gives NaN.
                    offsetX2 = (x_lower1 - x_upper2) / (x2_bottom - x2_top);
                    offsetY2 = (y_lower1 - y_upper2) / (y2_bottom - y2_top);
                    


                    // Point 1 is taken as the upper-left corner of the image.
                    posX = float.Parse(match1.Groups["x1"].Value, CultureInfo.InvariantCulture);
                    posY = float.Parse(match1.Groups["y1"].Value, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
               
            }
            else
            {
                // With no sidecar file, the .jp2 is read as text. Its first lines are joined with
                // no separator so the regexes can search for embedded GML.
                string cml_content = "";

                using (var sr = new StreamReader(jpeg2000filename))
                {
                    string line;
                    //Search in the 1000 first lines.
                    int linenb = 0;
                    while ((line = sr.ReadLine() )!= null)
                    {
                        cml_content += line;
                        // The test runs before the increment, so reading stops after 1002 lines.
                        if (linenb++ > 1000)
                            break;
                    }
                }

                // Takes the first number pair, separated by whitespace or a comma, that directly
                // precedes a closing gml:pos or gml:coordinates tag, and uses it as the origin.
                var cm = Regex.Match(cml_content, @"(\d+\.?\d*)(?:\s|,)(\d+\.?\d*)((</gml:pos>)|(</gml:coordinates>))");

                if (cm.Success)
                {
                    posX = float.Parse(cm.Groups[1].Value, CultureInfo.InvariantCulture);
                    posY = float.Parse(cm.Groups[2].Value, CultureInfo.InvariantCulture);
                }

                // Exactly two matches are required: the first supplies offsetX1/offsetY1 and the
                // second offsetX2/offsetY2. Any other count leaves the offsets as they were.
                var cms = Regex.Matches(cml_content, @"(-?\d+\.?\d*) (-?\d+\.?\d*)</gml:offsetVector>");

                if (cms.Count == 2)
                {
                    offsetX1 = float.Parse(cms[0].Groups[1].Value, CultureInfo.InvariantCulture);
                    offsetY1 = float.Parse(cms[0].Groups[2].Value, CultureInfo.InvariantCulture);

                    offsetX2 = float.Parse(cms[1].Groups[1].Value, CultureInfo.InvariantCulture);
                    offsetY2 = float.Parse(cms[1].Groups[2].Value, CultureInfo.InvariantCulture);
                }

                // A second pass accepts the three-value comma form and keeps the first two values
                // of each. When both forms yield two matches, this pass overwrites the first.
                cms = Regex.Matches(cml_content, @"(-?\d+\.?\d*),(-?\d+\.?\d*),(-?\d+\.?\d*)</gml:offsetVector>");

                if (cms.Count == 2)
                {
                    offsetX1 = float.Parse(cms[0].Groups[1].Value, CultureInfo.InvariantCulture);
                    offsetY1 = float.Parse(cms[0].Groups[2].Value, CultureInfo.InvariantCulture);

                    offsetX2 = float.Parse(cms[1].Groups[1].Value, CultureInfo.InvariantCulture);
                    offsetY2 = float.Parse(cms[1].Groups[2].Value, CultureInfo.InvariantCulture);
                }
            }

            // Rejects the load when no source supplied an origin. A genuine origin at (0, 0) is
            // rejected the same way.
            if (posX == 0 && posY == 0)
            {
                throw new Exception("JP2_NO_POSITION");
            }


            try
            {
                // The decoder licence is set before any J2kImage is constructed.
                LicenseManager.SetLicense("YOUR-JPEG2000-LICENSE-KEY", "licensee@company.example");
                var image = new GeoImage(new J2kImage(jpeg2000filename));
                // On the first load originalExtent is still null, so GetWorldFile computes it from
                // the image size. A wrapper loaded a second time keeps the extent from its first
                // load.
                this.originalExtent = this.GetWorldFile(image);
                return image;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the width on the first call and caches it. A cached zero counts as unread, so a
        /// later call reads the width again.
        /// </summary>
        public int GetWidth(GeoImage image)
        {
            if (_originalWidth == 0)
            {
                _originalWidth = (image.NativeImage as J2kImage).Width;
                
            }

            return _originalWidth;
        }

        public int GetHeight(GeoImage image)
        {
            if (_originalHeight == 0)
            {
                _originalHeight = (image.NativeImage as J2kImage).Height;
            }

            return _originalHeight;
        }

        /// <summary>
        /// The extent runs from the origin to the origin plus size × pixel step. For example, a
        /// 1000×800 image at (1185824.25, 4265744.25) with steps 0.5 and -0.5 spans x up to
        /// 1186324.25 and y down to 4265344.25.
        /// </summary>
        public RectangleShape GetWorldFile(GeoImage image)
        {
            if (originalExtent != null)
                return originalExtent;

            if (image != null)
            {
                var jimage = image.NativeImage as J2kImage;
                return new RectangleShape(new PointShape(posX, posY), new PointShape(posX + jimage.Width * offsetX1, posY + jimage.Height * offsetY2));
            }
            else
                return null;
        }

        public void Close(GeoImage image)
        {
            image.Dispose();
        }

        /// <summary>
        /// Returns a bitmap sized for the part of the canvas that the image covers. The caller owns
        /// the bitmap.
        /// </summary>
        public Bitmap GetScaledBitmap(GeoImage image, RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            var originalWidth = (image.NativeImage as J2kImage).Width;
            var originalHeight = (image.NativeImage as J2kImage).Height;

            // World offsets become source pixels through the pixels-per-unit ratio. top counts
            // downward from the image's top edge, hence the reversed subtraction. Example: a
            // 1000-pixel image spanning 500 units, viewed from 100 units right of its left edge,
            // gives left = 100 × 1000 / 500 = 200.
            int left = (int)((worldExtent.UpperLeftPoint.X - originalExtent.UpperLeftPoint.X) * originalWidth / originalExtent.Width);
            int top = (int)((originalExtent.UpperLeftPoint.Y - worldExtent.UpperLeftPoint.Y) * originalHeight / originalExtent.Height);

            int width = (int)(worldExtent.Width * originalWidth / originalExtent.Width);
            int height = (int)(worldExtent.Height * originalHeight / originalExtent.Height);

            // Clamps the window to the image. First, overhang past the right or bottom edge is
            // trimmed. Then a negative left or top is moved to zero and the size shrinks by the
            // same amount. Example: left -50 with width 300 becomes left 0 with width 250.
            if ((left + width) > originalWidth)
            {
                width = originalWidth - left;
            }
            if ((top + height) > originalHeight)
            {
                height = originalHeight - top;
            }
            if (left < 0)
            {
                width += left;
                left = 0;
            }
            if (top < 0)
            {
                height += top;
                top = 0;
            }

            // The count of resolution levels to skip grows with the square root of source pixels
            // per canvas pixel. For example, 4000 source pixels across a 1000-pixel canvas gives
            // (int)√4 = 2. Results above 3 get one extra level, so a ratio of 16 gives 5. The
            // total is capped at 7.
            int levelsToDiscard = (int)Math.Pow(((worldExtent.Width * originalWidth / originalExtent.Width) / canvasWidth), 0.5);


            if (levelsToDiscard > 3)
                levelsToDiscard++;

            if (levelsToDiscard > 7)
                levelsToDiscard = 7;

            // One layer when zoomed out, a quarter at levelsToDiscard 1, half at 0. Integer division: 10
            // layers give 2 or 5.
            int quality_layer = 1;

            if (levelsToDiscard == 1)
                quality_layer = (image.NativeImage as J2kImage).DefaultTileInfo.QualityLayerCount / 4;
            else if (levelsToDiscard == 0)
                quality_layer = (image.NativeImage as J2kImage).DefaultTileInfo.QualityLayerCount / 2;

            var openOptions = new J2kOpenOptions
            {
                ResolutionLevelsToDiscard = levelsToDiscard,
                QualityLayersToKeep = quality_layer,
                IgnoreColorInformation = true
            };

            // Each call reopens the file with these options. This decoder is separate from the
            // GeoImage kept for size and extent.
            using (J2kImage jimage = new J2kImage(_jpeg2000filename, openOptions))
            {
                J2kImageData imageData = jimage.DecodeArea(left, top, width, height, new J2kDecodingOptions());

                using (var stream = new MemoryStream())
                {
                    imageData.Save(stream, J2kOutputFormat.Png);
                    stream.Seek(0, SeekOrigin.Begin);

                    var bitmap = BitmapFactory.DecodeStream(stream);

                    // Scales the decoded window to the canvas at the view's scale. Example: a
                    // window clipped to 250 of the view's 300 source pixels, drawn on a 900-pixel
                    // canvas, gives ceil(900 × 250 / 300) = 750.
                    int scaledwidth = (int)Math.Ceiling(canvasWidth * width / (worldExtent.Width * originalWidth / originalExtent.Width));
                    int scaledheight = (int)Math.Ceiling(canvasHeight * height / (worldExtent.Height * originalHeight / originalExtent.Height));

                    // filter false scales by nearest neighbour. At the same size the decoded
                    // bitmap itself comes back, and it is then kept.
                    var scaledImage = Bitmap.CreateScaledBitmap(bitmap, scaledwidth, scaledheight, false);
                    if (scaledImage != bitmap)
                        bitmap.Dispose();

                    return scaledImage;
                }
            }
        }
    }
}
