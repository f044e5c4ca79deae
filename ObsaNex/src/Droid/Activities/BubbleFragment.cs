using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Electronic bubble panel. Instance is the one shown; CurrentNiveau is the last tilt given
    /// to SetNiveau (degrees), which the map compares with the maximum level setting.
    /// </summary>
    public class BubbleFragment : Fragment
    {
        public static BubbleFragment Instance { get; private set; }

        public float CurrentNiveau { get; private set; }

        public BubbleFragment()
        {
            Instance = this;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.bubble_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Refresh();
        }

        public void SetNiveau(float niveau)
        {
            CurrentNiveau = niveau;
            Refresh();
        }

        private void Refresh()
        {
            if (View != null)
            {
                View.FindViewById<TextView>(Resource.Id.txtBubbleLevel).Text = CurrentNiveau.ToString("0.0") + "°";
            }
        }
    }
}
