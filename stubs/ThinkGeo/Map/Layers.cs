// Stands in for the ThinkGeo.MapSuite.Layers layers the map uses (ThinkGeo MapSuite): in-memory feature layers, raster
// layers placed by a world file, and tile and WMS layers that keep their settings and fetch nothing. A layer is asked
// for its features or image of an extent when the map refreshes; nothing is drawn on the screen.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using SkiaSharp;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Layers
{
    public enum ThreadSafetyLevel { Unsafe = 0, Safe = 1 }

    public abstract partial class Layer
    {
        public virtual bool HasBoundingBox => false;

        public virtual RectangleShape GetBoundingBox() => null;

        public ThreadSafetyLevel GetThreadSafetyLevel() => GetThreadSafetyLevelCore();

        protected virtual ThreadSafetyLevel GetThreadSafetyLevelCore() => ThreadSafetyLevel.Unsafe;

        /// <summary>Asks the layer for what it shows in the extent (opening it first); nothing is drawn.</summary>
        public void Draw(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            if (!IsOpen) Open();
            DrawCore(worldExtent, canvasWidth, canvasHeight);
        }

        protected virtual void DrawCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight) { }
    }

    public abstract partial class FeatureLayer
    {
        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();

        /// <summary>The features the last refresh asked for.</summary>
        public Collection<Feature> DrawnFeatures { get; private set; } = new Collection<Feature>();

        public override bool HasBoundingBox => true;

        public override RectangleShape GetBoundingBox()
        {
            if (!IsOpen) Open();
            return ExtentHelper.GetBoundingBoxOfItems(FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns));
        }

        protected override void DrawCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            var drawn = new Collection<Feature>();
            foreach (var f in FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns))
                if (worldExtent == null || f.GetShape() == null || f.GetShape().Intersects(worldExtent)) drawn.Add(f);
            DrawnFeatures = drawn;
        }
    }

    /// <summary>Features kept in memory (InternalFeatures, by id).</summary>
    public partial class InMemoryFeatureSource : FeatureSource
    {
        public InMemoryFeatureSource() { }

        public GeoCollection<Feature> InternalFeatures { get; } = new GeoCollection<Feature>();

        public Collection<FeatureSourceColumn> Columns { get; } = new Collection<FeatureSourceColumn>();

        protected override Collection<Feature> GetAllFeaturesCore() => new Collection<Feature>(InternalFeatures.ToList());

        protected override Collection<FeatureSourceColumn> GetColumnsCore() => new Collection<FeatureSourceColumn>(Columns.ToList());

        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            var result = new TransactionResult();
            foreach (var id in transactions.DeleteBuffer)
                if (InternalFeatures.Remove(id)) result.TotalSuccessCount++; else result.TotalFailureCount++;
            foreach (var edit in transactions.EditBuffer.Values)
            {
                if (InternalFeatures.Contains(edit.Id)) { InternalFeatures[edit.Id] = edit; result.TotalSuccessCount++; }
                else result.TotalFailureCount++;
            }
            foreach (var add in transactions.AddBuffer)
            {
                InternalFeatures.Add(add.Key, add.Value);
                result.TotalSuccessCount++;
            }
            return result;
        }
    }

    public partial class InMemoryFeatureLayer : FeatureLayer
    {
        public InMemoryFeatureLayer()
        {
            FeatureSource = new InMemoryFeatureSource();
        }

        public new InMemoryFeatureSource FeatureSource
        {
            get => (InMemoryFeatureSource)base.FeatureSource;
            set => base.FeatureSource = value;
        }

        public GeoCollection<Feature> InternalFeatures => FeatureSource.InternalFeatures;

        public Collection<FeatureSourceColumn> Columns => FeatureSource.Columns;

        public void Clear() => InternalFeatures.Clear();
    }

    /// <summary>An image source: its size, its place (bounding box) and the image of an extent.</summary>
    public abstract partial class RasterSource
    {
        public bool IsOpen { get; private set; }

        public void Open() { OpenCore(); IsOpen = true; }
        public void Close() { CloseCore(); IsOpen = false; }

        protected virtual void OpenCore() { }
        protected virtual void CloseCore() { }

        public int GetImageWidth() => GetImageWidthCore();
        public int GetImageHeight() => GetImageHeightCore();
        public RectangleShape GetBoundingBox() => GetBoundingBoxCore();
        public GeoImage GetImage(RectangleShape worldExtent, int canvasWidth, int canvasHeight) => GetImageCore(worldExtent, canvasWidth, canvasHeight);

        protected abstract int GetImageWidthCore();
        protected abstract int GetImageHeightCore();
        protected abstract RectangleShape GetBoundingBoxCore();
        protected abstract GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight);
    }

    /// <summary>
    /// A jpg/png/tif/... image placed by its world file (.jgw, .pgw, .tfw, .wld... : pixel width, two rotation terms,
    /// pixel height, upper-left x and y). TIFF is read through LibTiff, the other formats through SkiaSharp; the image
    /// of an extent is the part of the picture in it, on a canvas of the screen's size.
    /// </summary>
    public partial class NativeImageRasterSource : RasterSource
    {
        private int _width, _height;
        private RectangleShape _boundingBox;
        private SKBitmap _pixels;

        public NativeImageRasterSource(string imagePathFilename) { PathFilename = imagePathFilename; }

        public string PathFilename { get; set; }

        private bool IsTiff => Path.GetExtension(PathFilename).StartsWith(".tif", StringComparison.OrdinalIgnoreCase);

        protected override void OpenCore()
        {
            if (IsTiff)
            {
                using (var tiff = Tiff.Open(PathFilename, "r"))
                {
                    if (tiff != null) { _width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(); _height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt(); }
                }
            }
            else
            {
                using (var codec = SKCodec.Create(PathFilename))
                {
                    if (codec != null) { _width = codec.Info.Width; _height = codec.Info.Height; }
                }
            }
            var world = WorldFile(PathFilename);
            if (world == null) return;
            var v = File.ReadAllLines(world).Where(l => l.Trim().Length > 0).Take(6).Select(l => double.Parse(l.Trim(), CultureInfo.InvariantCulture)).ToArray();
            _boundingBox = new RectangleShape(new PointShape(v[4], v[5]), new PointShape(v[4] + _width * v[0], v[5] + _height * v[3]));
        }

        protected override void CloseCore()
        {
            _pixels?.Dispose();
            _pixels = null;
        }

        /// <summary>The world file beside the image: extension's first and last letters + "w", or "w" added, or .wld.</summary>
        private static string WorldFile(string path)
        {
            string ext = Path.GetExtension(path);
            var candidates = new List<string>();
            if (ext.Length >= 3) candidates.Add(Path.ChangeExtension(path, ext.Substring(1, 1) + ext.Substring(ext.Length - 1) + "w"));
            candidates.Add(path + "w");
            candidates.Add(Path.ChangeExtension(path, ".wld"));
            return candidates.FirstOrDefault(File.Exists);
        }

        /// <summary>The whole picture, decoded when first asked for.</summary>
        private SKBitmap Decode()
        {
            if (!IsTiff) return SKBitmap.Decode(PathFilename);
            using (var tiff = Tiff.Open(PathFilename, "r"))
            {
                var raster = new int[_width * _height];
                if (tiff == null || !tiff.ReadRGBAImageOriented(_width, _height, raster, Orientation.TOPLEFT)) return null;
                // LibTiff packs A, B, G, R from the high byte: in memory R, G, B, A, as Rgba8888 (little-endian)
                var bmp = new SKBitmap(_width, _height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                Marshal.Copy(raster, 0, bmp.GetPixels(), raster.Length);
                return bmp;
            }
        }

        protected override int GetImageWidthCore() => _width;
        protected override int GetImageHeightCore() => _height;
        protected override RectangleShape GetBoundingBoxCore() => _boundingBox;

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            var canvas = new SKBitmap(Math.Max(1, canvasWidth), Math.Max(1, canvasHeight), SKColorType.Rgba8888, SKAlphaType.Premul);
            if (_boundingBox != null && _boundingBox.Intersects(worldExtent) && (_pixels ??= Decode()) != null)
            {
                double sx = canvasWidth / worldExtent.Width, sy = canvasHeight / worldExtent.Height;
                var place = new SKRect((float)((_boundingBox.UpperLeftPoint.X - worldExtent.UpperLeftPoint.X) * sx), (float)((worldExtent.UpperLeftPoint.Y - _boundingBox.UpperLeftPoint.Y) * sy),
                    (float)((_boundingBox.LowerRightPoint.X - worldExtent.UpperLeftPoint.X) * sx), (float)((worldExtent.UpperLeftPoint.Y - _boundingBox.LowerRightPoint.Y) * sy));
                using (var c = new SKCanvas(canvas)) c.DrawBitmap(_pixels, place);
            }
            return new GeoImage(canvas);
        }
    }

    public abstract partial class RasterLayer : Layer
    {
        public RasterSource ImageSource { get; set; }

        /// <summary>The image the last refresh asked for.</summary>
        public GeoImage DrawnImage { get; private set; }

        protected override void OpenCore() => ImageSource.Open();
        protected override void CloseCore() => ImageSource.Close();

        public override bool HasBoundingBox => true;

        public override RectangleShape GetBoundingBox()
        {
            if (!IsOpen) Open();
            return ImageSource.GetBoundingBox();
        }

        protected override void DrawCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            DrawnImage?.Dispose();
            DrawnImage = ImageSource.GetImage(worldExtent, canvasWidth, canvasHeight);
        }
    }

    public partial class NativeImageRasterLayer : RasterLayer
    {
        public NativeImageRasterLayer(string imagePathFilename)
        {
            Name = Path.GetFileNameWithoutExtension(imagePathFilename);
            ImageSource = new NativeImageRasterSource(imagePathFilename);
        }
    }

    /// <summary>A cache of map tiles.</summary>
    public abstract partial class TileCache
    {
        protected TileCache(string cacheId) { CacheId = cacheId; }
        public string CacheId { get; set; }
        public abstract void ClearCache();
    }

    public enum GoogleMapsMapType { RoadMap = 0, Satellite = 1, Hybrid = 2, Terrain = 3 }

    /// <summary>A base map of tiles from a server; it keeps its settings and fetches nothing.</summary>
    public abstract partial class TileServerLayer : Layer
    {
    }

    public partial class OpenStreetMapLayer : TileServerLayer
    {
        public OpenStreetMapLayer() { Name = "OpenStreetMap"; }
    }

    public partial class GoogleMapsLayer : TileServerLayer
    {
        public GoogleMapsLayer() { Name = "GoogleMaps"; }
        public GoogleMapsMapType MapType { get; set; }
    }

    /// <summary>A WMS layer: server, version, layer and style names and request parameters; it fetches nothing.</summary>
    public partial class WmsRasterLayer : TileServerLayer
    {
        public WmsRasterLayer(Uri uri) { Uri = uri; Name = uri.ToString(); }
        public Uri Uri { get; set; }
        public Collection<string> ActiveLayerNames { get; } = new Collection<string>();
        public Collection<string> ActiveStyleNames { get; } = new Collection<string>();
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public string Crs { get; set; }
        public int MaxWidth { get; set; }
    }
}
