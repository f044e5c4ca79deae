// Stands in for Android.Content (Mono.Android): ContextThemeWrapper (the base of Activity) and the dialog interface,
// click arguments and button kinds.
using System;

namespace Android.Content
{
    public partial class ContextThemeWrapper : ContextWrapper
    {
    }

    public partial interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }
}
