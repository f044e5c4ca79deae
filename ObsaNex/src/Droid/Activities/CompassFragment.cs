using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Navigation panel: distance, direction and height difference from the GPS position to the
    /// target (both WGS84: X longitude, Y latitude, Z height). The arrow turns by the target
    /// bearing minus the heading; the heading is the GPS course unless the device compass is
    /// used, then the arrow shows the bearing from north.
    /// </summary>
    public class CompassFragment : Fragment
    {
        private double _distance = double.NaN;
        private double _bearing;
        private double _heightDiff;
        private float _heading;
        private bool _usingCompass;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.compass_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Refresh();
        }

        public void SetTarget(PointShape from, PointShape to)
        {
            _distance = CompassHelper.Distance(from.Y, from.X, to.Y, to.X);
            _bearing = CompassHelper.GetAngleFromTwoVertices(from.Y, from.X, to.Y, to.X);
            _heightDiff = to.Z - from.Z;
            Refresh();
        }

        public void SetUsingCompass(bool usingCompass)
        {
            _usingCompass = usingCompass;
            Refresh();
        }

        public void OnGPSBearingChange(float bearing)
        {
            _heading = bearing;
            Refresh();
        }

        private void Refresh()
        {
            if (View == null || double.IsNaN(_distance))
            {
                return;
            }
            View.FindViewById<TextView>(Resource.Id.txtCompassDistance).Text = CompassHelper.HumanReadableDistance(_distance);
            View.FindViewById<TextView>(Resource.Id.txtCompassDirection).Text =
                CompassHelper.ToStringDirection(CompassHelper.Make360((float)_bearing)) + " " + System.Math.Round(CompassHelper.Make360((float)_bearing)) + "°";
            View.FindViewById<TextView>(Resource.Id.txtCompassHeight).Text = "dZ " + _heightDiff.ToString("0.00") + " m";
            View.FindViewById<ImageView>(Resource.Id.imgCompassArrow).Rotation = CompassHelper.Make360((float)_bearing - (_usingCompass ? 0 : _heading));
        }
    }
}
