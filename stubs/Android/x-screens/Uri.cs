// Stands in for Android.Net.Uri (Mono.Android): a Uri is parcelable (share intents carry lists of them).
namespace Android.Net
{
    public partial class Uri : Android.OS.IParcelable
    {
    }
}
