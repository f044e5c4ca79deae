// Stands in for Android.Views.View and ViewGroup (Mono.Android): views keep their properties; events fire through
// Perform* calls; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context) { Context = context; }

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public virtual int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MeasuredHeight { get; set; }
        public float Alpha { get; set; } = 1f;
        public float Rotation { get; set; }
        public float TranslationY { get; set; }
        float _x, _y;
        public float GetX() => _x;
        public float GetY() => _y;
        public void SetX(float x) { _x = x; }
        public void SetY(float y) { _y = y; }
        public virtual Color BackgroundColor { get; private set; }
        public Android.OS.IBinder ApplicationWindowToken { get; } = new Android.OS.Binder();

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<DragEventArgs> Drag;

        public virtual void SetBackgroundColor(Color color) { BackgroundColor = color; }

        public virtual bool PerformClick()
        {
            // A disabled view refuses the click in this stub, while Android's performClick calls
            // the listener whatever the enabled state.
            if (!Enabled) return false;
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (!Enabled || LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        /// <summary>A touch on the view: the Touch handlers first; when none handles it, the view's own OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent motionEvent)
        {
            if (Enabled && Touch != null)
            {
                var e = new TouchEventArgs(true, motionEvent);
                Touch(this, e);
                if (e.Handled) return true;
            }
            return OnTouchEvent(motionEvent);
        }

        /// <summary>
        /// Always false here, so a touch never becomes a click, while Android's onTouchEvent
        /// handles touches on clickable views and fires their click.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public bool DispatchDragEvent(DragEvent dragEvent)
        {
            if (Drag == null) return false;
            var e = new DragEventArgs(true, dragEvent);
            Drag(this, e);
            return e.Handled;
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>This view and every view below it, in tree order.</summary>
        public virtual IEnumerable<View> AllViews() { yield return this; }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public void RequestLayout() { }
        public void RefreshDrawableState() { }

        public bool Post(Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);

        /// <summary>
        /// Gives the view's own x and y only, with no parent offsets or translation, where Android
        /// gives the position on the screen.
        /// </summary>
        public void GetLocationOnScreen(int[] location) { location[0] = (int)_x; location[1] = (int)_y; }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        /// <summary>
        /// Returns true but starts no drag and sends no drag events; a drag here happens only
        /// through DispatchDragEvent.
        /// </summary>
        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object localState, DragFlags flags) => true;

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public partial class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled, DragEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public DragEvent Event { get; }
        }

        public partial class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view) { View = view; }
            public View View { get; }
        }

        public static partial class MeasureSpec
        {
            /// <summary>
            /// The size is not masked here, so a size of 2^30 or more spills into the mode bits,
            /// while Android keeps only the low 30 bits of the size.
            /// </summary>
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size | (int)mode;
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    public partial interface IViewParent
    {
    }

    public partial class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved here, while Android throws
            // IllegalStateException until the child is removed from its parent.
            if (child.Parent is ViewGroup old) old._children.Remove(child);
            child.Parent = this;
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
        }

        public virtual void AddView(View child, LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child); }

        public void RemoveAllViewsInLayout() { foreach (var c in _children) c.Parent = null; _children.Clear(); }

        internal void Remove(View child) { if (_children.Remove(child)) child.Parent = null; }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in _children)
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }

        public override IEnumerable<View> AllViews()
        {
            yield return this;
            foreach (var c in _children.ToArray())
                foreach (var v in c.AllViews())
                    yield return v;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public partial class MotionEvent : Java.Lang.Object
    {
        readonly float _x, _y;

        MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y) { DownTime = downTime; EventTime = eventTime; Action = action; _x = x; _y = y; }

        /// <summary>A touch at (x, y), as the screen gives it (what a test or the host hands to DispatchTouchEvent).</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(downTime, eventTime, action, x, y);

        public MotionEventActions Action { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public partial class DragEvent : Java.Lang.Object
    {
        readonly float _x, _y;

        /// <summary>A drag event at (x, y) (what a test or the host hands to DispatchDragEvent).</summary>
        public DragEvent(DragAction action, float x, float y) { Action = action; _x = x; _y = y; }

        public DragAction Action { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4,
        Entered = 5,
        Exited = 6,
    }

    [Flags]
    public enum DragFlags
    {
        None = 0,
        Global = 256,
    }

    public partial class ClipData : Java.Lang.Object
    {
    }

    public partial class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View _view;

        internal ViewPropertyAnimator(View view) { _view = view; }

        public ViewPropertyAnimator Rotation(float value) { _view.Rotation = value; return this; }
        public ViewPropertyAnimator Alpha(float value) { _view.Alpha = value; return this; }
        public ViewPropertyAnimator Y(float value) { _view.SetY(value); return this; }
        public ViewPropertyAnimator TranslationYBy(float value) { _view.TranslationY += value; return this; }

        /// <summary>The animation ends at once (nothing is drawn): the listener hears start and end on the UI thread.</summary>
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener)
        {
            if (listener != null)
            {
                var anim = new Android.Animation.Animator();
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => { listener.OnAnimationStart(anim); listener.OnAnimationEnd(anim); });
            }
            return this;
        }

        /// <summary>
        /// Does nothing in this stub: each property was already set and the listener already
        /// posted, while Android starts the animation only now.
        /// </summary>
        public void Start() { }
    }
}
