using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ObsaNex.Droid.Adapter;
using ObsaNex.Droid.Dialogs;
using ObsaNex.file.agi;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Swipe list of the project's features (select, edit, delete, duplicate a line). After an edit the map is told
    /// what to do next: "ReGPS"="1" to record again by GPS, "ReCarte"="1" to draw again,
    /// "Select"="2" to save the changed attributes.
    /// </summary>
    [Activity(Label = "@string/title_feature_list")]
    public class FeatureListActivity : BaseSubActivity
    {
        private const int EditRequest = 1;

        internal bool modif = false;
        private AgiListViewAdapter _adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.feature_list);

            // The adapter removes a deleted feature from the project and from its own list, so it
            // gets a copy of the project's entities.
            _adapter = new AgiListViewAdapter(this, new List<agiEntity>(ProjectControler.Entities));
            FindViewById<ListView>(Resource.Id.featureListView).Adapter = _adapter;
        }

        internal void EditFeature(agiEntity ae)
        {
            ProjectControler.CurrentAgiEntity = ae;
            StartActivityForResult(new Intent(this, typeof(AttributesActivity)), EditRequest);
        }

        /// <summary>
        /// The line becomes the current entity, which the duplicate dialog moves or copies sideways and saves.
        /// </summary>
        internal void DuplicateLine(agiEntity line)
        {
            modif = true;
            ProjectControler.CurrentAgiEntity = line;
            new DuplicateLineDialogFrgt().Show(FragmentManager, "duplicateLineFrg");
        }

        internal void FeatureRemoved()
        {
            _adapter.CloseAllItems();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == EditRequest && resultCode == Result.Ok)
            {
                Intent result = new Intent();
                if (data.GetBooleanExtra("GPS", false))
                {
                    result.PutExtra("ReGPS", "1");
                }
                else if (data.GetBooleanExtra("Valider", false))
                {
                    // Only the attributes changed: the map saves the project and keeps the geometry as recorded.
                    result.PutExtra("Select", "2");
                }
                else
                {
                    result.PutExtra("ReCarte", "1");
                }
                SetResult(Result.Ok, result);
                Finish();
            }
        }
    }
}
