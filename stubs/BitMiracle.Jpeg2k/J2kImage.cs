// Stands in for BitMiracle.Jpeg2k (BitMiracle JPEG 2000 decoder): opens a .jp2/.j2k file and decodes a window of it,
// handing the decoding on to Sdcb.SimdCodecs.Jpeg2000; the decoded window is written out as PNG.
using System;
using System.IO;
using System.IO.Compression;
using Sdcb.SimdCodecs.Jpeg2000;

namespace BitMiracle.Jpeg2k
{
    public static partial class LicenseManager
    {
        /// <summary>The decoder used here needs no licence; the key is only kept.</summary>
        public static void SetLicense(string key, string owner)
        {
            Key = key;
            Owner = owner;
        }

        internal static string Key { get; private set; }
        internal static string Owner { get; private set; }
    }

    public partial class J2kOpenOptions
    {
        public int ResolutionLevelsToDiscard { get; set; }
        public int QualityLayersToKeep { get; set; }
        public bool IgnoreColorInformation { get; set; }
    }

    public partial class J2kDecodingOptions
    {
    }

    public partial class J2kTileInfo
    {
        public int QualityLayerCount { get; internal set; }
    }

    public enum J2kOutputFormat { Png, Bmp, Tiff }

    public partial class J2kImage : IDisposable
    {
        private byte[] _data;
        private readonly J2kOpenOptions _options;
        private readonly Jpeg2000Info _info;

        public int Width => _info.Width;
        public int Height => _info.Height;
        public J2kTileInfo DefaultTileInfo { get; }

        public J2kImage(string path) : this(path, new J2kOpenOptions())
        {
        }

        public J2kImage(string path, J2kOpenOptions options)
        {
            _data = File.ReadAllBytes(path);
            _options = options ?? new J2kOpenOptions();
            _info = Jpeg2000Decoder.ReadInfo(_data);
            DefaultTileInfo = new J2kTileInfo { QualityLayerCount = ReadLayerCount(_data) };
        }

        /// <summary>
        /// Decodes the window (x, y, width, height), given in full-resolution pixels, at the resolution the open
        /// options ask for: each discarded level halves the result's sides.
        /// </summary>
        public J2kImageData DecodeArea(int x, int y, int width, int height, J2kDecodingOptions options)
        {
            if (_data == null) throw new ObjectDisposedException(nameof(J2kImage));
            int reduce = Math.Max(0, Math.Min(_options.ResolutionLevelsToDiscard, _info.DecompositionLevels));
            var img = Jpeg2000Decoder.Decode(_data, reduce);
            byte[] all = img.To8Bit();
            int c = img.Components, f = 1 << reduce;
            int x0 = Math.Max(0, x / f), y0 = Math.Max(0, y / f);
            int x1 = Math.Min(img.Width, (int)Math.Ceiling((x + (double)width) / f));
            int y1 = Math.Min(img.Height, (int)Math.Ceiling((y + (double)height) / f));
            int w = Math.Max(0, x1 - x0), h = Math.Max(0, y1 - y0);
            var pixels = new byte[w * h * c];
            for (int row = 0; row < h; row++)
                Buffer.BlockCopy(all, ((y0 + row) * img.Width + x0) * c, pixels, row * w * c, w * c);
            return new J2kImageData(w, h, c, pixels);
        }

        /// <summary>Number of quality layers from the COD marker of the codestream's main header (1 when it is not found).</summary>
        private static int ReadLayerCount(byte[] d)
        {
            int start = 0;
            while (start + 4 < d.Length && !(d[start] == 0xFF && d[start + 1] == 0x4F && d[start + 2] == 0xFF && d[start + 3] == 0x51)) start++;
            for (int i = start; i + 8 < d.Length; i++)
            {
                if (d[i] == 0xFF && d[i + 1] == 0x52)
                    return Math.Max(1, (d[i + 6] << 8) | d[i + 7]);
            }
            return 1;
        }

        public void Dispose()
        {
            _data = null;
        }
    }

    /// <summary>Decoded 8-bit pixels, row by row, the components of each pixel together.</summary>
    public partial class J2kImageData
    {
        public int Width { get; }
        public int Height { get; }
        public int ComponentCount { get; }
        private readonly byte[] _pixels;

        internal J2kImageData(int width, int height, int components, byte[] pixels)
        {
            Width = width;
            Height = height;
            ComponentCount = components;
            _pixels = pixels;
        }

        public void Save(Stream stream, J2kOutputFormat format)
        {
            if (format != J2kOutputFormat.Png) throw new NotSupportedException(format.ToString());
            WritePng(stream);
        }

        /// <summary>PNG, 8 bits: grey, grey+alpha, RGB or RGBA by component count (more than four: the first three).</summary>
        private void WritePng(Stream s)
        {
            int c = ComponentCount > 4 ? 3 : ComponentCount;
            byte colourType = c == 1 ? (byte)0 : c == 2 ? (byte)4 : c == 3 ? (byte)2 : (byte)6;
            s.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)Width);
            WriteBE(ihdr, 4, (uint)Height);
            ihdr[8] = 8; ihdr[9] = colourType;
            Chunk(s, "IHDR", ihdr);
            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                {
                    var line = new byte[1 + Width * c];
                    for (int y = 0; y < Height; y++)
                    {
                        for (int x = 0; x < Width; x++)
                            Buffer.BlockCopy(_pixels, (y * Width + x) * ComponentCount, line, 1 + x * c, c);
                        z.Write(line, 0, line.Length);
                    }
                }
                Chunk(s, "IDAT", raw.ToArray());
            }
            Chunk(s, "IEND", new byte[0]);
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFF, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFF;
            var tail = new byte[4];
            WriteBE(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte[] b, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        private static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }
    }
}
