/*
 * Subscribes to the shared detector listener held in Global.theRD8000 and mirrors its debug frames
 * and its readings into two text views. Both handlers post through RunOnUiThread, so the listener
 * may raise its events from any thread. OnDestroy detaches them so that the listener, held
 * globally, stops calling into a closed screen.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using ObsaNex.Droid.BTDevice.Detectors;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Shows the frames the cable locator sends, newest first, and its last reading.
    /// </summary>
    [Activity(Label = "@string/title_debug_detecteur")]
    public class DebugDetecteurActivity : BaseSubActivity
    {
        private BaseBTDetectorListener _detector;
        private TextView _frames;
        private TextView _reading;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.debug_detecteur);
            _frames = FindViewById<TextView>(Resource.Id.txtDebugFrames);
            _reading = FindViewById<TextView>(Resource.Id.txtDebugReading);

            _detector = Global.theRD8000;
            if (_detector == null)
            {
                // Without a detector the screen shows only the error and subscribes to nothing,
                // and OnDestroy's null check allows for that.
                _reading.Text = GetString(Resource.String.rd8000_impossible_to_open);
                return;
            }
            _reading.Text = _detector.TPDevice?.Name ?? "";
            _detector.OnDebug += OnDetectorDebug;
            _detector.OnChange += OnDetectorChange;
        }

        private void OnDetectorDebug(BaseBTDetectorListener sender)
        {
            // Prepending puts the newest frame on the first line. The text keeps growing for as
            // long as the screen stays open.
            RunOnUiThread(() => _frames.Text = sender.Trame + "\n" + _frames.Text);
        }

        private void OnDetectorChange(BaseBTDetectorListener sender)
        {
            RunOnUiThread(() => _reading.Text = "ID: " + sender.ID + "\nCourant: " + sender.Courant + "\nGradient: " + sender.Gradient
                + "\nProfondeur: " + sender.Profondeur + "\nFrequence: " + sender.Frequence);
        }

        protected override void OnDestroy()
        {
            if (_detector != null)
            {
                _detector.OnDebug -= OnDetectorDebug;
                _detector.OnChange -= OnDetectorChange;
            }
            base.OnDestroy();
        }
    }
}
