/*
 * Dialog that presents a list of strings. Tapping a row sends that row's text to onOk subscribers,
 * wrapped in SimpleInputEventArgs, then closes the dialog. There is no OK button: a tap is the
 * choice.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ObsaNex.Droid.Dialogs
{
    public class SimpleListViewFrgt : DialogFragment
    {
        private readonly Context _context;
        private readonly string[] _items;
        private readonly string _title;
        private ListView _lview;
        private View _view;

        /// <summary>
        /// ToArray copies the list, so later changes to the caller's list do not appear in the
        /// dialog. A null list throws here.
        /// </summary>
        public SimpleListViewFrgt(Context context, string title, List<string> items)
        {
            _context = context;
            _items = items.ToArray();
            _title = title;
        }

        public event DialogEventHandler onOk;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);

            _view = inflater.Inflate(Resource.Layout.listview, container);
            Dialog.SetTitle(_title);

            _lview = _view.FindViewById<ListView>(Resource.Id.list);

            // Each string is shown in the platform's one-line list row, in list order.
            _lview.Adapter = new ArrayAdapter<string>(_context, Android.Resource.Layout.SimpleListItem1, _items);
            _lview.ItemClick += _lview_Click;


            return _view;
        }

        /// <summary>
        ///   <para>Method to execute when the Ok button is click.</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _lview_Click(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Sends the adapter's string at the tapped position. For example, tapping the third
            // row sends _items[2].
            onOk?.Invoke(this, new SimpleInputEventArgs() { Text = _lview.GetItemAtPosition(e.Position).ToString() });


            Dismiss();
        }

        public delegate void DialogEventHandler(object sender, SimpleInputEventArgs args);
    }
}
