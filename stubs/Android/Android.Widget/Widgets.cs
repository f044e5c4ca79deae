// Stands in for Android.Widget views (Mono.Android): text, buttons, checkable buttons, images, layouts, a date
// picker and toasts (Show prints `toast: <text>`).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual string Text
        {
            get => _text;
            set
            {
                var before = _text;
                _text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before.Length, _text.Length));
            }
        }

        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        IInputFilter[] _filters = new IInputFilter[0];
        internal IInputFilter[] Filters => _filters;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// SetTextColor, both SetSingleLine overloads and SetCompoundDrawablesWithIntrinsicBounds
        /// do nothing here, unlike Android, where they change how the text is drawn and laid out.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetSingleLine(bool singleLine) { }
        public void SetSingleLine() { }
        public void SetFilters(IInputFilter[] filters) { _filters = filters ?? new IInputFilter[0]; }
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        /// <summary>
        /// Gives the shown text here, unlike Android's View, whose string form names the view's
        /// class and identity.
        /// </summary>
        public override string ToString() => Text;
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>What typing does: the text passes the input filters (a length filter cuts it).</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                var v = value ?? "";
                // Only InputFilterLengthFilter is applied, by cutting the text to Max characters,
                // and every other filter is skipped. Android runs each filter in the array.
                foreach (var f in Filters)
                    if (f is InputFilterLengthFilter l && v.Length > l.Max) v = v.Substring(0, l.Max);
                base.Text = v;
            }
        }
    }

    public partial class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        IListAdapter _adapter;
        // the count the shown drop-down's list was last told of (-1: not shown)
        int _dropDownCount = -1;

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old) old.DataSetChanged -= OnDataSetChanged;
                _adapter = value;
                if (value is BaseAdapter a) a.DataSetChanged += OnDataSetChanged;
                if (_dropDownCount >= 0) _dropDownCount = value?.Count ?? -1;
            }
        }
        /// <summary>
        /// Defaults to 0 here, so any text, even empty, is enough to filter. Android's default is
        /// 2, and Android raises a value of 0 or less to 1.
        /// </summary>
        public int Threshold { get; set; }
        public int DropDownHeight { get; set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        public event EventHandler Dismiss;

        public virtual bool EnoughToFilter() => Text.Length >= Threshold;
        public void ShowDropDown() => _dropDownCount = Adapter?.Count ?? -1;

        void OnDataSetChanged() { if (_dropDownCount >= 0) _dropDownCount = Adapter.Count; }

        // a frame of the shown drop-down: as ListView's layout does, its list checks the adapter's count against the one
        // it was told of
        void DrawDropDown()
        {
            if (_dropDownCount >= 0 && Adapter.Count != _dropDownCount)
                throw new InvalidOperationException("The content of the adapter has changed but ListView did not receive a notification. "
                    + "Make sure the content of your adapter is not modified from a background thread, but only from the UI thread.");
        }

        bool _blockCompletion;

        /// <summary>Typing filters the suggestions through the adapter's filter (when there is enough text).</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                if (!_blockCompletion && Adapter is IFilterable f && f.Filter != null && EnoughToFilter()) f.Filter.Run(new Java.Lang.String(base.Text), DrawDropDown);
            }
        }

        /// <summary>Picking a suggestion: its text replaces the typed one (without filtering), the click listeners
        /// run, then the drop-down closes.</summary>
        public bool PerformItemClick(int position)
        {
            if (Adapter == null || position < 0 || position >= Adapter.Count) return false;
            _blockCompletion = true;
            base.Text = Adapter.GetItem(position)?.ToString();
            _blockCompletion = false;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, Adapter.GetView(position, null, null), position, Adapter.GetItemId(position)));
            _dropDownCount = -1;
            Dismiss?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class CompoundButton : Button
    {
        bool _checked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A click toggles the button, then the click listeners run (as on a device).</summary>
        public override bool PerformClick()
        {
            if (!Enabled) return false;
            if (this is RadioButton) Checked = true; else Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(CompoundButton button, bool isChecked) { Button = button; IsChecked = isChecked; }
            public CompoundButton Button { get; }
            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Checked { get; set; }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }

        /// <summary>
        /// Always clears the image in this stub, unlike Android, which loads the drawable for the
        /// resource id.
        /// </summary>
        public void SetImageResource(int resId) { Drawable = null; }
        public void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable(bm); }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ProgressBar : View
    {
        int _progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            set
            {
                var v = Math.Max(0, Math.Min(Max, value));
                if (v == _progress) return;
                _progress = v;
                OnProgress(v);
            }
        }

        internal virtual void OnProgress(int value) { }
    }

    public partial class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void OnProgress(int value)
        {
            // FromUser is always true here, unlike Android, which passes false when the progress
            // is set from code.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, value, true));
        }

        public partial class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }

        public new partial class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// Check(-1) here only records -1 and raises CheckedChange, leaving the checked button
        /// checked. On Android it also unchecks that button.
        /// </summary>
        public void Check(int id)
        {
            if (FindViewById(id) is RadioButton rb) rb.Checked = true;
            else SetChecked(id);
        }

        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var v in AllViews())
                if (v is RadioButton other && other != button && other.Checked) other.Checked = false;
            SetChecked(button.Id);
        }

        int _checkedId = -1;

        void SetChecked(int id)
        {
            if (_checkedId == id) return;
            _checkedId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId) { Group = group; CheckedId = checkedId; }
            public RadioGroup Group { get; }
            public int CheckedId { get; }
        }
    }

    public partial class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { var d = DateTime.Now; UpdateDate(d.Year, d.Month - 1, d.Day); }
        public DatePicker(Context context, IAttributeSet attrs) : this(context) { }

        public int Year { get; private set; }
        /// <summary>0-based, as on Android.</summary>
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }

        public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public partial class Toast : Java.Lang.Object
    {
        string _text;

        /// <summary>
        /// The context and duration are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show() => Android.App.Host.Print("toast: " + _text);

        /// <summary>
        /// Does nothing here, unlike Android, which hides a shown toast.
        /// </summary>
        public void Cancel() { }
    }
}
