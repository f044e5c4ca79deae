// Stands in for Android.Animation.Animator (Mono.Android): an animation and its listener.
namespace Android.Animation
{
    public partial class Animator : Java.Lang.Object
    {
        public partial interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }
}
