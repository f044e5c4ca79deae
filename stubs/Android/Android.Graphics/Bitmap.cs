// Stands in for Android.Graphics Bitmap, BitmapFactory, Canvas, Paint and drawables (Mono.Android): they hand on to
// SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed partial class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));

        /// <summary>As on Android, a decoded (immutable) bitmap asked for at its own size is handed back itself.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            src.Width == dstWidth && src.Height == dstHeight ? src : new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType),
                filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));

        public override void Dispose() { Sk?.Dispose(); Sk = null; }

        public sealed partial class Config : Java.Lang.Object
        {
            Config(string name) { Name = name; }
            public string Name { get; }
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
        }

    }

    public static partial class BitmapFactory
    {
        public partial class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Decode(ms.ToArray(), null);
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) => Task.Run(() => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null);

        // With InJustDecodeBounds only the size is read (no bitmap); InSampleSize divides both sides.
        static Bitmap Decode(byte[] data, Options opts)
        {
            using (var codec = SKCodec.Create(new MemoryStream(data)))
            {
                if (codec == null) return null;
                if (opts != null)
                {
                    // Any sample size divides both sides here, so 3 turns a 300-pixel side into
                    // 100, while Android first rounds the sample size down to a power of two, so 3
                    // acts as 2 and gives 150.
                    var sample = Math.Max(1, opts.InSampleSize);
                    opts.OutWidth = codec.Info.Width / (opts.InJustDecodeBounds ? 1 : sample);
                    opts.OutHeight = codec.Info.Height / (opts.InJustDecodeBounds ? 1 : sample);
                    if (opts.InJustDecodeBounds) return null;
                }
                var bmp = SKBitmap.Decode(data);
                if (bmp == null) return null;
                var s = Math.Max(1, opts?.InSampleSize ?? 1);
                if (s > 1)
                {
                    var scaled = bmp.Resize(new SKImageInfo(Math.Max(1, bmp.Width / s), Math.Max(1, bmp.Height / s)), new SKSamplingOptions(SKFilterMode.Linear));
                    bmp.Dispose();
                    bmp = scaled;
                }
                return new Bitmap(bmp);
            }
        }
    }

}
