/*
 * Handles the first of two offset readings: a horizontal distance and a vertical offset, typed or
 * taken from the shared Bluetooth laser, followed by a GPS acquisition in recording mode. While
 * the view exists, each laser reading plays a sound and overwrites both fields; OnDestroyView
 * unsubscribes and releases the player. On save the values are stored in ProjectControler, the
 * double-offset flag is set and the host AttributesActivity takes over. The vertical value stored
 * here is later averaged by the second step.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.BTDevice.Lasers;

namespace ObsaNex.Droid.Dialogs
{
    class DeportDoubleStep1DialogFrgt : DialogFragment
    {
        private EditText offsetH;
        private EditText offsetV;
        public MediaPlayer PlayerFireLaser;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            PlayerFireLaser = MediaPlayer.Create(Activity, Resource.Raw.lasers);

            var view = inflater.Inflate(Resource.Layout.dialog_deport_double_step1, container, false);
            var valider = view.FindViewById<Button>(Resource.Id.boutonSaveDeport);
            valider.Click += onSaveDeportClick;

            offsetH = view.FindViewById<EditText>(Resource.Id.editTextOffsetH);
            offsetV = view.FindViewById<EditText>(Resource.Id.editTextOffsetV);

            // Subscribed each time the view is created and removed in OnDestroyView, so a
            // destroyed view receives no readings.
            if (Global.theLaser != null)
            {
                Global.theLaser.OnChange += theLaser_OnChange;
            }

            return view;
        }

        public override void OnDestroyView()
        {
            if (Global.theLaser != null)
            {
                Global.theLaser.OnChange -= theLaser_OnChange;
            }
            PlayerFireLaser?.Release();
            base.OnDestroyView();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Must come before the base call, which sets the dialog content; requesting a feature
            // after that throws.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;
        }

        private void theLaser_OnChange(BaseBTLaserListener sender)
        {
            PlayerFireLaser.Start();
            offsetH.Text = sender.DistanceH.ToString("0.###", CultureInfo.InvariantCulture);
            // Written with the invariant culture and at most three decimals, the same format the
            // save handler parses.
            offsetV.Text = sender.Hauteur.ToString("0.###", CultureInfo.InvariantCulture);
        }


        private void onSaveDeportClick(object sender, EventArgs e)
        {
            try
            {
                // An unparsable horizontal value stops the save and keeps the dialog open; an
                // empty or invalid vertical value counts as 0.
                ProjectControler.offsetH = float.Parse(offsetH.Text, CultureInfo.InvariantCulture);
                var _offsetV = 0f;
                try
                {
                    _offsetV = float.Parse(offsetV.Text, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                // The laser height setting is included here, and the second step adds it again to
                // its own reading before averaging the two.
                ProjectControler.offsetV = _offsetV + Global.getSetting_HauteurLaser();
                ProjectControler.applyDeportDouble = true;
                (Activity as AttributesActivity).acquisitionGPS(Resource.Id.menugps1); //recording mode

                Dismiss();
            }
            catch(Exception ex)
            {
            }
        }

    }


}
