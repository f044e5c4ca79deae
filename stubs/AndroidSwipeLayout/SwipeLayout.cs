// Stands in for AndroidSwipeLayout (Xamarin binding of daimajia AndroidSwipeLayout): a swipe row layout and the
// adapter that makes rows with GenerateView and fills them with FillValues. Rows are never swiped open here.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidSwipeLayout
{
    public partial class SwipeLayout : FrameLayout
    {
        public SwipeLayout(Context context) : base(context) { }
        public SwipeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool IsOpen { get; private set; }
        public void Open() => IsOpen = true;
        public void Close() => IsOpen = false;
    }
}

namespace AndroidSwipeLayout.Util
{
    public partial class Attributes
    {
        public enum Mode
        {
            Single = 0,
            Multiple = 1,
        }
    }
}

namespace AndroidSwipeLayout.Adapters
{
    public abstract partial class BaseSwipeAdapter : BaseAdapter
    {
        public AndroidSwipeLayout.Util.Attributes.Mode Mode { get; set; } = AndroidSwipeLayout.Util.Attributes.Mode.Single;

        public abstract int GetSwipeLayoutResourceId(int position);
        public abstract View GenerateView(int position, ViewGroup parent);
        public abstract void FillValues(int position, View convertView);

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = convertView ?? GenerateView(position, parent);
            FillValues(position, v);
            return v;
        }

        public void CloseAllItems() { }
    }
}
