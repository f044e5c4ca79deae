using System;
using System.IO;
using Android.App;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.CustomLayer.jp2;
using ThinkGeo.MapSuite.Shapes;
using Xunit;

namespace ObsaNex.Tests.Screens
{
    /// <summary>A13 background maps: a JPEG 2000 image placed by its world file.</summary>
    public partial class ScreensTests
    {
        // a green 16 x 16 JPEG 2000 image with one reduced resolution
        private const string Jp2 = "AAAADGpQICANCocKAAAAFGZ0eXBqcDIgAAAAAGpwMiAAAAAtanAyaAAAABZpaGRyAAAAEAAAABAAAwcHAAAAAAAPY29scgEAAAAAABAAAACkanAyY/9P/1EALwAAAAAAEAAAABAAAAAAAAAAAAAAABAAAAAQAAAAAAAAAAAAAwcBAQcBAQcBAf9SAAwAAAABAQEEBAAB/1wAB0BASEhQ/2QAJQABQ3JlYXRlZCBieSBPcGVuSlBFRyB2ZXJzaW9uIDIuNS4w/5AACgAAAAAAKQAB/5PPtBQRUFSjb9+AKBFQVKNv34AoEVBUo2+AgID/2Q==";

        [Fact]
        public void Jpeg2000Background_DecodedAtTheSizeItIsDrawn_TheMapGetsTheImage()
        {
            var jp2 = Path.Combine(AppFolder, "ortho.jp2");
            File.WriteAllBytes(jp2, Convert.FromBase64String(Jp2));
            // one map unit a pixel, upper left corner at 1000, 2000
            File.WriteAllText(Path.Combine(AppFolder, "ortho.jgw"), "1\n0\n0\n-1\n1000\n2000\n");
            OpenBackground(jp2);

            // 2.1 image pixels a screen pixel: the half-resolution 8 x 8 decode is drawn at its own size
            var layer = (CustomJpeg2000RasterLayer)MapActivity.TheMap.BkgOverlay.Layers["ortho.jp2"];
            Host.Run(() =>
            {
                var map = MapActivity.TheMap.AndroidMap;
                var args = map.GetMapArguments();
                map.CurrentExtent = new RectangleShape(1008 - 1.05 * args.ScreenWidth, 1992 + 1.05 * args.ScreenHeight, 1008 + 1.05 * args.ScreenWidth, 1992 - 1.05 * args.ScreenHeight);
                map.Refresh();
            });

            var image = (Android.Graphics.Bitmap)layer.DrawnImage.NativeImage;
            Assert.Equal("8x8", image.Width + "x" + image.Height);
            Assert.Empty(Host.Errors);
        }
    }
}
