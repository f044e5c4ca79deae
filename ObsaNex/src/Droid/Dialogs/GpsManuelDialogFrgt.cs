/*
 * Takes a position typed by hand (latitude, longitude and altitude) and passes it to the host
 * AttributesActivity as a GPS acquisition. A label shows the current projection's name. On confirm
 * the three values are parsed with the invariant culture before the activity is called, and then
 * the dialog closes.
 */
using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObsaNex.Droid.Activities;

namespace ObsaNex.Droid.Dialogs
{
    class GpsManuelDialogFrgt : DialogFragment
    {
        private EditText latitude;
        private EditText longitude;
        private EditText altitude;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.dialog_gps_manuel, container, false);
            var valider = view.FindViewById<Button>(Resource.Id.boutonSaveDeport);
            // Shows the name of the current projection setting beside the input fields.
            view.FindViewById<TextView>(Resource.Id.projectionPosition).Text = Global.getSetting_Projection().Name;
            valider.Click += onValiderClick;

            latitude = view.FindViewById<EditText>(Resource.Id.editTextLatitude);
            longitude = view.FindViewById<EditText>(Resource.Id.editTextLongitude);
            altitude = view.FindViewById<EditText>(Resource.Id.textelevation);
            altitude.Hint = "Z(hae)";

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;
        }

        private void onValiderClick(object sender, EventArgs e)
        {
            try
            {
                // The altitude goes through the shared vertical offset rather than as a
                // coordinate; an empty altitude throws and the dialog stays open with nothing
                // recorded. The position is read first, so a wrong one leaves the offset as it was.
                double lat = double.Parse(latitude.Text, CultureInfo.InvariantCulture);
                // Parsed with the invariant culture, so the decimal separator is a dot whatever
                // the device language.
                double lon = double.Parse(longitude.Text, CultureInfo.InvariantCulture);
                ProjectControler.offsetV = float.Parse(altitude.Text, CultureInfo.InvariantCulture);
                (Activity as AttributesActivity).acquisitionGPS(lat, lon);
                // Reached only after acquisitionGPS returns without throwing.
                Dismiss();
            }
            catch(Exception ex)
            {

            }
        }

    }


}
