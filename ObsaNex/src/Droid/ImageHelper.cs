/*
 * Produces scaled-down bitmaps from image files and resolves a content URI to a file path through
 * the media store. GetThumbnailAsync first decodes only the image bounds into an Options object,
 * then reuses that same object to pick a power-of-two sample size and decode the pixels. This
 * order is required because the size calculation reads the OutWidth and OutHeight filled by the
 * first decode.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using System.Threading.Tasks;
using static Android.Graphics.BitmapFactory;

namespace ObsaNex.Droid
{
    static class ImageHelper
    {
        public static async Task<Bitmap> GetThumbnailAsync(string fileSource, int w, int h)
        {
            var options = await GetBitmapOptionsOfImageAsync(fileSource);
            return await LoadScaledDownBitmapForDisplayAsync(fileSource, options, w, h);
        }

        internal static string GetRealPathFromURI(Android.App.Activity activity, Uri contentURI)
        {
            var c = activity.ContentResolver.Query(contentURI, null, null, null, null);

            string mediaId;
            try
            {
                c.MoveToFirst();
                mediaId = c.GetString(0);
                // Keeps the part after the first ':' as the media id; a value without a colon
                // makes index 1 throw.
                mediaId = mediaId.Split(':')[1];
            }
            finally
            {
                c.Close();
            }
            // Looks up that id in the external images table, whose data column holds the file
            // path.
            using (c = activity.ContentResolver.Query(Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, "_id = ? ", new[] { mediaId }, null))
            {
                c.MoveToFirst();
                return c.GetString(c.GetColumnIndex(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data));
            }

        }

        private static async Task<Options> GetBitmapOptionsOfImageAsync(string fileSource)
        {
            var options = new Options
            {
                InJustDecodeBounds = true
            };

            // With InJustDecodeBounds set, the decode fills only the output dimensions and returns
            // no bitmap.
            await DecodeFileAsync(fileSource, options);

            return options;
        }

        private static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string fileSource, Options options, int reqWidth, int reqHeight)
        {
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;

            return await DecodeFileAsync(fileSource, options);
        }

        private static int CalculateInSampleSize(Options options, int reqWidth, int reqHeight)
        {
            var height = (float)options.OutHeight;
            var width = (float)options.OutWidth;
            double inSampleSize = 1D;

            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = (int)(height / 2f);
                var halfWidth = (int)(width / 2f);
                // For 4000x3000 requested as 500x500, the halves are 2000x1500: 1 becomes 2, then
                // 4, then 500 is not above 500, so it returns 4 and decodes about 1000x750.
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }
    }
}
