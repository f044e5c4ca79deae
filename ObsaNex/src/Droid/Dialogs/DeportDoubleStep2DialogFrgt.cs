/*
 * Handles the second of two offset readings: another horizontal distance and vertical offset,
 * typed or from the shared laser, plus a side chosen with the orientation switch. It then starts
 * GPS recording on the host MapActivity. The laser subscription and the sound player follow the
 * view's lifetime, as in the first step. On save the horizontal offset replaces the stored one,
 * the vertical offset becomes the average of both steps, and the switch state is stored as the
 * orientation.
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
    class DeportDoubleStep2DialogFrgt : DialogFragment
    {
        /// <summary>
        /// Its Checked state is copied into ProjectControler.orientation on save.
        /// </summary>
        private Switch _orientation;
        private MediaPlayer _playerFireLaser;
        private EditText _offsetH;
        private EditText _offsetV;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _playerFireLaser = MediaPlayer.Create(Activity, Resource.Raw.lasers);

            var view = inflater.Inflate(Resource.Layout.dialog_deport_double_step2, container, false);
            var valider = view.FindViewById<Button>(Resource.Id.boutonSaveDeport);
            valider.Click += onSaveDeportClick;

            _offsetH = view.FindViewById<EditText>(Resource.Id.editTextOffsetH);
            _offsetV = view.FindViewById<EditText>(Resource.Id.editTextOffsetV);

            _orientation = view.FindViewById<Switch>(Resource.Id.switchOrientation);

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
            _playerFireLaser?.Release();
            base.OnDestroyView();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;
        }

        private void theLaser_OnChange(BaseBTLaserListener sender)
        {
            _playerFireLaser.Start();
            _offsetH.Text = sender.DistanceH.ToString("0.###", CultureInfo.InvariantCulture);
            _offsetV.Text = sender.Hauteur.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private void onSaveDeportClick(object sender, EventArgs e)
        {
            try
            {
                // The first step's horizontal value is overwritten by this reading, unlike the
                // vertical value, which is averaged; a failed parse here stops the save and keeps
                // the dialog open.
                ProjectControler.offsetH = float.Parse(_offsetH.Text, CultureInfo.InvariantCulture);

                var offsetV = 0f;
                try
                {
                    offsetV = float.Parse(_offsetV.Text, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }


                // Averages the first step's stored value, which already holds the laser height,
                // with this reading plus the laser height; e.g. stored 2.5, reading 1.0 and height
                // 1.5 give (2.5 + 2.5) / 2 = 2.5.
                ProjectControler.offsetV = (ProjectControler.offsetV + offsetV + Global.getSetting_HauteurLaser()) / 2f;
                ProjectControler.orientation = _orientation.Checked;

                (Activity as MapActivity).StartRecordingGPS();

                Dismiss();
            }
            catch(Exception ex)
            {

            }
        }

    }


}
