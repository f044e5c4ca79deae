// Stands in for Android.Views.GravityFlags (Mono.Android).
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Top = 48,
        Bottom = 80,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17,
        FillHorizontal = 7,
        Start = 8388611,
        End = 8388613,
    }
}
