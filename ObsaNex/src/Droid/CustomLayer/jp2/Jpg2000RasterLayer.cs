/*
 * Connects the JPEG 2000 wrapper to the map engine. The layer installs a custom raster source, and
 * that source forwards open, close, size, extent and drawing requests to a single wrapper. Size
 * and extent calls read the image stored by OpenCore, so OpenCore must run before them.
 */
using System;
using Android.Graphics;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.CustomLayer.jp2
{
    [Serializable]
    public class CustomJpeg2000RasterLayer : NativeImageRasterLayer
    {
        public CustomJpeg2000RasterLayer(string imagePathFilename)
            : base(imagePathFilename)
        {
            ImageSource = new CustomJpeg2000RasterSource(imagePathFilename);
        }

        /// <summary>
        /// Reports that a bounding box exists. GetBoundingBoxCore supplies it from the
        /// georeferencing parsed in LoadFile.
        /// </summary>
        public override bool HasBoundingBox => true;

        protected override ThreadSafetyLevel GetThreadSafetyLevelCore()
        {
            return ThreadSafetyLevel.Safe;
        }
    }

    [Serializable]
    public class CustomJpeg2000RasterSource : NativeImageRasterSource
    {
        private readonly string _jpegfilename;
        private readonly CustomJpeg2000RasterWrapper wrapper;

        private GeoImage _nativeImage;

        public CustomJpeg2000RasterSource(string jpegfilename)
            : base(jpegfilename)
        {
            _jpegfilename = jpegfilename;
            wrapper = new CustomJpeg2000RasterWrapper();
        }

        protected override void CloseCore()
        {
            base.CloseCore();
            // Disposes the GeoImage that OpenCore loaded.
            wrapper.Close(_nativeImage);
        }

        protected override void OpenCore()
        {
            _nativeImage = wrapper.LoadFile(_jpegfilename);
        }

        protected override int GetImageWidthCore()
        {
            return wrapper.GetWidth(_nativeImage);
        }

        protected override int GetImageHeightCore()
        {
            return wrapper.GetHeight(_nativeImage);
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            return wrapper.GetWorldFile(_nativeImage);
        }

        protected override GeoImage GetImageCore(RectangleShape worldExtent, int canvasWidth, int canvasHeight)
        {
            Bitmap bmp = null;

            try
            {
                bmp = wrapper.GetScaledBitmap(_nativeImage, worldExtent, canvasWidth, canvasHeight);
            }
            catch (Exception)
            {
            }


            // Any exception during cropping or decoding is caught, so that draw gets a
            // canvas-sized image with a null bitmap instead of an error.
            return new GeoImage(canvasWidth, canvasHeight) { NativeImage = bmp };
        }
    }
}
