// Stands in for Android.Text.Style (Mono.Android): ForegroundColorSpan (the app only names the namespace).
namespace Android.Text.Style
{
    public partial class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color; }
        public Android.Graphics.Color ForegroundColor { get; }
    }
}
