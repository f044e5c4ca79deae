/*
 * Collects an offset before a GPS acquisition: a horizontal distance, a vertical offset and an
 * angle, either typed or filled from a Bluetooth laser reading. OnCreateView fills the fields from
 * the arguments when they are present and subscribes to the shared laser. Each laser reading plays
 * a sound and overwrites all three fields; OnDestroyView unsubscribes and releases the player. On
 * save the values go into ProjectControler's shared offset fields and the simple-offset flag is
 * set. The host activity then starts the acquisition for the id given to the constructor.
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
    class DeportDialogFrgt : DialogFragment
    {
        /// <summary>
        /// Id passed on to acquisitionGPS when the offset is saved.
        /// </summary>
        readonly int ResourceID;
        public EditText offsetH;
        public EditText offsetV;
        public EditText angle;
        public MediaPlayer PlayerFireLaser;

        public DeportDialogFrgt(int resourceID)
        {
            ResourceID = resourceID;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Created with each view and released in OnDestroyView; every laser reading starts it.
            PlayerFireLaser = MediaPlayer.Create(Activity, Resource.Raw.lasers);

            var view = inflater.Inflate(Resource.Layout.dialog_deport, container, false);
            var valider = view.FindViewById<Button>(Resource.Id.boutonSaveDeport);
            valider.Click += onSaveDeportClick;

            offsetH = view.FindViewById<EditText>(Resource.Id.editTextOffsetH);
            offsetV = view.FindViewById<EditText>(Resource.Id.editTextOffsetV);
            angle = view.FindViewById<EditText>(Resource.Id.editTextAngle);


            // Arguments may be null; ?? false treats a missing bundle as having no key, so the
            // fields keep their layout defaults.
            if (Arguments?.ContainsKey("offsetH") ?? false)
            {
                offsetH.Text = Arguments.GetString("offsetH");
            }

            if (Arguments?.ContainsKey("offsetV") ?? false)
            {
                offsetV.Text = Arguments.GetString("offsetV");
            }

            if (Arguments?.ContainsKey("angle") ?? false)
            {
                angle.Text = Arguments.GetString("angle");

            }

            if (Global.theLaser != null)
            {
                // The handler is added to the shared laser on every creation and removed in
                // OnDestroyView.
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
            // The feature must be requested before the base call, because the base call sets the
            // dialog content and a request made after that throws.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;
        }

        private void theLaser_OnChange(BaseBTLaserListener sender)
        {
            PlayerFireLaser.Start();
            // Values are written with a dot and at most three decimals, e.g. 12.34567 becomes
            // 12.346, so the save handler can parse them back with the same invariant culture.
            offsetH.Text = sender.DistanceH.ToString("0.###", CultureInfo.InvariantCulture);
            angle.Text = sender.Azimuth.ToString("0.###", CultureInfo.InvariantCulture);
            offsetV.Text = sender.Hauteur.ToString("0.###", CultureInfo.InvariantCulture);
        }


        private void onSaveDeportClick(object sender, EventArgs e)
        {
            try
            {
                // The horizontal offset and the angle must parse, or the save stops and the dialog
                // stays open; if only the angle fails, offsetH and offsetV have already been
                // updated but the flag is not set.
                ProjectControler.offsetH = float.Parse(offsetH.Text, CultureInfo.InvariantCulture);
                var _offsetV = 0f;
                try
                {
                    _offsetV = float.Parse(offsetV.Text, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }

                // The stored laser height setting is added, e.g. a typed 1.2 with a setting of 1.5
                // gives 2.7; an empty or invalid vertical field counts as 0.
                ProjectControler.offsetV = _offsetV + Global.getSetting_HauteurLaser();
                ProjectControler.angle = float.Parse(angle.Text, CultureInfo.InvariantCulture);
                ProjectControler.applyDeportSimple = true;
                (Activity as AttributesActivity).acquisitionGPS(ResourceID);

                Dismiss();
            }
            catch(Exception ex)
            {

            }
        }

    }


}
