/*
 * Parses the typed coordinates with the invariant culture, converts X and Y from the projection in
 * the settings to WGS84 longitude and latitude, and returns them together with Z. X and Y are
 * required: if either fails to parse, a message is shown and the screen stays open.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ObsaNex.Core.Projection;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Navigation target typed in the current projection (X, Y, Z). Result: "longitude",
    /// "latitude" (WGS84) and "altitude".
    /// </summary>
    [Activity(Label = "@string/title_navigation")]
    public class NavigationEditActivity : BaseSubActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.navigation_edit);
            FindViewById<TextView>(Resource.Id.txtNavProjection).Text = Global.getSetting_Projection().Name;
            FindViewById<Button>(Resource.Id.btnNavigate).Click += OnNavigateClick;
        }

        private void OnNavigateClick(object sender, EventArgs e)
        {
            double x, y, z;
            // With invariant parsing the point is the decimal separator, so "652345.12" parses
            // while "652345,12" fails and shows the message.
            if (!double.TryParse(FindViewById<EditText>(Resource.Id.editTextNavX).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !double.TryParse(FindViewById<EditText>(Resource.Id.editTextNavY).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                Toast.MakeText(this, GetString(Resource.String.msg_invalid_coordinates), ToastLength.Long).Show();
                return;
            }
            // Z is optional: an empty or unreadable value leaves z at 0, and that 0 is still
            // returned.
            double.TryParse(FindViewById<EditText>(Resource.Id.editTextNavZ).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out z);

            // Without a projection (WGS84 chosen) the typed values already are longitude/latitude.
            var prj = ProjectionManager.GetProjectionToWGS84(Global.getSetting_Projection());
            if (prj != null)
            {
                // The external side of this projection is WGS84, so v.X is the longitude and v.Y
                // the latitude.
                Vertex v = prj.ConvertToExternalProjection(x, y);
                x = v.X;
                y = v.Y;
            }

            Intent data = new Intent();
            data.PutExtra("longitude", x);
            data.PutExtra("latitude", y);
            data.PutExtra("altitude", z);
            SetResult(Result.Ok, data);
            Finish();
            AnimateClose();
        }
    }
}
