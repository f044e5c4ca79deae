// Stands in for Android.Widget adapters and adapter views (Mono.Android): ListView, Spinner, BaseAdapter,
// ArrayAdapter and Filter. Rows are made by the adapter's GetView when asked (the start's `screen` and `item`); a
// filter works on a worker thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IListAdapter : IAdapter
    {
    }

    public partial interface ISpinnerAdapter : IAdapter
    {
    }

    public partial interface IFilterable
    {
        Filter Filter { get; }
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public BaseAdapter() { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        // rows are made when asked, so there is nothing to refresh; a list that holds a count is told (DataSetChanged)
        internal event Action DataSetChanged;
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
        /// <summary>
        /// Empty here, unlike Android, where it tells the adapter's registered data-set observers
        /// that the data is no longer valid.
        /// </summary>
        public virtual void NotifyDataSetInvalidated() { }
    }

    public partial class ArrayAdapter : BaseAdapter, IFilterable
    {
        protected readonly List<object> Items = new List<object>();
        readonly int _resource;
        readonly int _textViewResourceId;

        public ArrayAdapter(Context context, int resource) { Context = context; _resource = resource; }
        public ArrayAdapter(Context context, int resource, string[] objects) : this(context, resource) { Items.AddRange(objects ?? new string[0]); }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource) { _textViewResourceId = textViewResourceId; }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects) : this(context, resource, textViewResourceId)
        { foreach (var o in objects) Items.Add(o); }

        public Context Context { get; }
        public override int Count => Items.Count;
        public override Java.Lang.Object GetItem(int position) => Items[position] == null ? null : Items[position] as Java.Lang.Object ?? new Java.Lang.Boxed(Items[position]);
        public override long GetItemId(int position) => position;
        /// <summary>
        /// Always null in this stub, unlike Android's ArrayAdapter, which returns a filter that
        /// keeps the items whose text starts with the typed prefix.
        /// </summary>
        public virtual Filter Filter => null;

        public void Add(Java.Lang.Object item) { Items.Add(Unwrap(item)); NotifyDataSetChanged(); }
        public void Add(string item) { Items.Add(item); NotifyDataSetChanged(); }
        public void Clear() { Items.Clear(); NotifyDataSetChanged(); }
        /// <summary>
        /// The resource is ignored here, unlike Android, which uses it to build the rows of the
        /// drop-down list.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        static object Unwrap(Java.Lang.Object o) => o is Java.Lang.Boxed b ? b.Value : o is Java.Lang.String s ? s.ToString() : o;

        /// <summary>A row from the given layout whose (first) TextView shows the item's text.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? (_resource != 0 ? LayoutInflater.From(Context).Inflate(_resource, parent, false) : new TextView(Context));
            var text = _textViewResourceId != 0 ? view.FindViewById<TextView>(_textViewResourceId)
                : view as TextView ?? view.AllViews().OfType<TextView>().FirstOrDefault();
            if (text != null) text.Text = Convert.ToString(Items[position], System.Globalization.CultureInfo.InvariantCulture);
            return view;
        }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource) { foreach (var o in objects) Items.Add(o); }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource) { foreach (var o in objects) Items.Add(o); }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId)
        { foreach (var o in objects) Items.Add(o); }

        public new T GetItem(int position) => (T)Items[position];
        public void Add(T item) { Items.Add(item); NotifyDataSetChanged(); }
        public void AddAll(ICollection<T> collection) { foreach (var o in collection) Items.Add(o); NotifyDataSetChanged(); }
    }

    public abstract partial class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        /// <summary>As on a device: PerformFiltering on a worker thread, then PublishResults on the UI thread, after the
        /// frames drawn meanwhile (`frame`).</summary>
        internal void Run(Java.Lang.ICharSequence constraint, Action frame = null)
        {
            FilterResults results = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo error = null;
            var worker = new System.Threading.Thread(() =>
            {
                try { results = PerformFiltering(constraint); }
                catch (Exception e) { error = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e); }
            });
            worker.Start();
            worker.Join();
            error?.Throw();
            frame?.Invoke();
            PublishResults(constraint, results);
        }

        public partial class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    public partial class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal IAdapter RawAdapter { get; set; }

        public int SelectedItemPosition { get; private set; } = -1;
        public int Count => RawAdapter?.Count ?? 0;

        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);
        public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? -1;

        internal void Select(int position) => SelectedItemPosition = position;

        /// <summary>
        /// Here ItemSelected fires at once, and fires again for the position already selected. On
        /// Android the listener hears of it later, in a layout pass, and only when the selection
        /// changes.
        /// </summary>
        public virtual void SetSelection(int position)
        {
            SelectedItemPosition = position;
            if (position >= 0 && position < Count)
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetRowView(position), position, GetItemIdAtPosition(position)));
        }

        /// <summary>The row view the adapter makes for a position; its parent is the list, as for a row on screen.</summary>
        public View GetRowView(int position)
        {
            var row = RawAdapter?.GetView(position, null, this);
            if (row != null && row.Parent == null) row.Parent = this;
            return row;
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

    }

    public partial class AbsListView : AdapterView
    {
        readonly SparseBooleanArray _checked = new SparseBooleanArray();

        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ChoiceMode ChoiceMode { get; set; }
        public SparseBooleanArray CheckedItemPositions => ChoiceMode == ChoiceMode.None ? null : _checked;

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (ChoiceMode == ChoiceMode.Single && value) _checked.Clear();
            _checked.Put(position, value);
        }

        public bool IsItemChecked(int position) => _checked.Get(position);

        /// <summary>A click toggles the row's check mark in a choice mode, then the click listeners run.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Multiple || ChoiceMode == ChoiceMode.MultipleModal) SetItemChecked(position, !IsItemChecked(position));
            else if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            return base.PerformItemClick(view, position, id);
        }

    }

    public partial class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => (IListAdapter)RawAdapter; set => RawAdapter = value; }
        public int DividerHeight { get; set; }
    }

    public partial class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ISpinnerAdapter Adapter
        {
            get => (ISpinnerAdapter)RawAdapter;
            set
            {
                RawAdapter = value;
                // the first item is selected; the listeners hear it after the current UI work (the layout pass)
                if (value != null && value.Count > 0)
                {
                    Select(0);
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => { if (SelectedItemPosition == 0 && RawAdapter == value) SetSelection(0); });
                }
            }
        }

        public override bool PerformItemClick(View view, int position, long id) { SetSelection(position); return true; }
    }
}
