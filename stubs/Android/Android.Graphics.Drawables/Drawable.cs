// Stands in for Android.Graphics.Drawables (Mono.Android): Drawable, BitmapDrawable.
namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        internal int ResourceId;
    }

    public partial class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        /// <summary>
        /// The res argument is not used; Android's BitmapDrawable takes its target density from it.
        /// </summary>
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}
