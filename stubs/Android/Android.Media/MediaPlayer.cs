// Stands in for Android.Media.MediaPlayer (Mono.Android): sounds are looked up and play nothing.
using System;
using Android.Content;

namespace Android.Media
{
    public partial class MediaPlayer : Java.Lang.Object
    {
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();

        public void Start() { }

        public void Release() { }
    }
}
