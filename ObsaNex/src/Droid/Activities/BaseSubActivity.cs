using Android.App;
using Android.OS;
using Android.Views;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Base of the sub-screens: the action bar's up arrow closes the screen, and closing slides it
    /// out the way it came in.
    /// </summary>
    public class BaseSubActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar?.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            AnimateClose();
        }

        /// <summary>
        /// The reverse of the slide_in_right / slide_out_left used to open sub-screens.
        /// </summary>
        public void AnimateClose()
        {
            OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
        }
    }

    /// <summary>
    /// Same as BaseSubActivity for the list screens.
    /// </summary>
    public class BaseListActivity : ListActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar?.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            AnimateClose();
        }

        public void AnimateClose()
        {
            OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
        }
    }
}
