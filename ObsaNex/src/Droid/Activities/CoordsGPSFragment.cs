/*
 * Shows the last GpsInfo passed to setGpsInfo as X, Y, Z and horizontal accuracy. Refresh runs
 * both when the view is created and when new info arrives. It returns without doing anything until
 * both the view and the info exist, so either one may come first.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObsaNex.Core.Projection;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Current GPS position in the projection of the settings, with its height (sea level when
    /// a geoid grid is active, else ellipsoid) and horizontal precision.
    /// </summary>
    public class CoordsGPSFragment : Fragment
    {
        private GpsInfo _gpsInfo;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.coords_gps_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Refresh();
        }

        public void setGpsInfo(GpsInfo gpsInfo)
        {
            _gpsInfo = gpsInfo;
            Refresh();
        }

        private void Refresh()
        {
            if (View == null || _gpsInfo == null)
            {
                return;
            }
            double x = _gpsInfo.Longitude, y = _gpsInfo.Latitude;
            // Degrees go through the projection chosen in the settings; when there is no
            // projection (null), longitude and latitude are shown as they are.
            var prj = ProjectionManager.GetProjectionFromWGS84(Global.getSetting_Projection());
            if (prj != null)
            {
                var v = prj.ConvertToExternalProjection(x, y);
                x = v.X;
                y = v.Y;
            }
            var grid = MapActivity.TheMap.GrilleAltitude;
            // Both kinds of height take the antenna height from the settings.
            float z = grid.IsActive() ? _gpsInfo.GetZMSL(grid, Global.getSetting_GpsHauteurAntenne()) : _gpsInfo.GetZHAE(grid, Global.getSetting_GpsHauteurAntenne());
            View.FindViewById<TextView>(Resource.Id.txtCoordsX).Text = "X " + x.ToString("n3");
            View.FindViewById<TextView>(Resource.Id.txtCoordsY).Text = "Y " + y.ToString("n3");
            // n3 groups thousands and keeps three decimals, so 652345.1234 shows as 652,345.123 in
            // an English culture.
            View.FindViewById<TextView>(Resource.Id.txtCoordsZ).Text = "Z " + z.ToString("n3") + "  ± " + _gpsInfo.AccuracyH.ToString("0.00") + " m";
        }
    }
}
