using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ObsaNex.Droid.Adapter;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Swipe list of the filtered layers: visibility and access to each layer's filters.
    /// </summary>
    [Activity(Label = "@string/title_layer_list")]
    public class LayerListActivity : BaseSubActivity
    {
        private const int FilterRequest = 1;
        private LayerListViewAdapter _adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.layer_list);
            _adapter = new LayerListViewAdapter(this, LayerManager.Instance.FilteredLayers);
            FindViewById<ListView>(Resource.Id.layerListView).Adapter = _adapter;
        }

        /// <summary>
        /// Opens the filters of one layer, passed by its index in FilteredLayers.
        /// </summary>
        internal void EditFilters(FilteredLayer layer)
        {
            Intent intent = new Intent(this, typeof(LayerFilterClassActivity));
            intent.PutExtra("LayerIndex", LayerManager.Instance.FilteredLayers.IndexOf(layer));
            StartActivityForResult(intent, FilterRequest);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Filters may have changed the "n of m" counts.
            _adapter.NotifyDataSetChanged();
        }
    }
}
