// Stands in for Android.Text (Mono.Android): TextChangedEventArgs, IInputFilter, InputFilterLengthFilter, InputTypes.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public partial class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The start, beforeCount and afterCount values are dropped here, whereas Xamarin's args
        /// also expose them as Start, BeforeCount and AfterCount.
        /// </summary>
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        { Text = text; }
        public IEnumerable<char> Text { get; }
    }

    public partial interface IInputFilter
    {
    }

    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextFlagCapSentences = 16384,
        TextFlagMultiLine = 131072,
        TextVariationPassword = 128,
    }
}
