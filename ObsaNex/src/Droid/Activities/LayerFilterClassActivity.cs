using Android.App;
using Android.OS;
using Android.Widget;
using ObsaNex.Droid.Adapter;
using ObsaNex.Droid.Dialogs;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// The attribute filters of one layer (extra "LayerIndex" in FilteredLayers): swipe to remove
    /// one, the add button opens the add-filter dialog.
    /// </summary>
    [Activity(Label = "@string/title_layer_filters")]
    public class LayerFilterClassActivity : BaseSubActivity
    {
        private FilteredLayer _layer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.layer_filter_class);
            _layer = LayerManager.Instance.FilteredLayers[Intent.GetIntExtra("LayerIndex", 0)];
            FindViewById<TextView>(Resource.Id.txtFilterLayerName).Text = _layer.Name;
            FindViewById<Button>(Resource.Id.btnAddFilter).Click += (sender, e) =>
            {
                new AddFiltreFrgt(_layer).Show(FragmentManager, "addFilterFrg");
            };
            refresh();
        }

        /// <summary>
        /// Rebinds the list to the layer's filters.
        /// </summary>
        public void refresh()
        {
            FindViewById<ListView>(Resource.Id.filterListView).Adapter = new FilterListViewAdapter(this, _layer.AgiFilters);
        }
    }
}
