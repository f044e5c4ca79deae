/*
 * Shows a sketch pad in a dialog, lets the user pick a stroke colour and width, and saves the
 * drawing as a JPEG in a folder beside the current project file. OnCreateView inflates the layout
 * and wires the OK button, size bar and colour radio group, then restores the stored width and
 * colour. The width and colour handlers push each change into the pad and write it back to the
 * settings. On OK the pad's image is written to a timestamped file, onOk receives its path, and
 * the dialog closes.
 */
using System;
using System.IO;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Xamarin.Controls;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using Path = System.IO.Path;

namespace ObsaNex.Droid.Dialogs
{
    public class CroquisInputFrgt : DialogFragment
    {
        /// <summary>
        /// Shown as the dialog title; it is set only through the constructor.
        /// </summary>
        private readonly string _title;
        private Android.Views.View view;
        private Android.Widget.RadioGroup colorGroup;
        /// <summary>
        /// Current stroke colour, black until a radio button is checked; it is also passed as the
        /// stroke colour when the image is exported.
        /// </summary>
        private Color color = Color.Black;
        public CroquisInputFrgt(string title)
        {
            this._title = title;
        }

        public delegate void DialogEventHandler(object sender, CroquisInputEventArgs args);

        /// <summary>
        /// Raised only after the image file has been written, with its full path in Text; with no
        /// handler attached the file is still saved.
        /// </summary>
        public event DialogEventHandler onOk;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);

            // Kept in a field because every handler looks up the pad and the seek bar through this
            // view.
            view = inflater.Inflate(Resource.Layout.dialog_croquis, container);

            Dialog.SetTitle(this._title);

            view.FindViewById<Android.Widget.Button>(Resource.Id.btnOk).Click += onBtnOk_Click;
            view.FindViewById<Android.Widget.SeekBar>(Resource.Id.seekBarCroquisSize).ProgressChanged += onSizeChanged;

            colorGroup = view.FindViewById<Android.Widget.RadioGroup>(Resource.Id.radioGroupColor);
            colorGroup.CheckedChange += ColorGroupOnCheckedChange;
            // Setting Progress here fires onSizeChanged, which applies the stored width to
            // the pad and writes the same value back to the settings.
            view.FindViewById<Android.Widget.SeekBar>(Resource.Id.seekBarCroquisSize).Progress = Global.getSetting_CroquisSize();
            // A stored id of 0 or less means no colour was saved, so black stays; otherwise Check
            // fires ColorGroupOnCheckedChange, which sets the pad colour and stores the id again.
            var id = Global.getSetting_CroquisColor();
            if (id > 0)
            {
                colorGroup.Check(Global.getSetting_CroquisColor());
            }

            // An empty caption and prompt and a zero line width leave only the drawing area, with
            // no signature text or line.
            view.FindViewById<SignaturePadView>(Resource.Id.padView).CaptionText = "";
            view.FindViewById<SignaturePadView>(Resource.Id.padView).SignaturePromptText = "";
            view.FindViewById<SignaturePadView>(Resource.Id.padView).SignatureLineWidth = 0;

            return view;
        }

        private void ColorGroupOnCheckedChange(object sender, Android.Widget.RadioGroup.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // Maps each radio id to a colour; an id not listed keeps the previous colour, yet it
            // is still written to the setting below.
            switch (checkedChangeEventArgs.CheckedId)
            {
                case Resource.Id.colorBlack:
                    color = Color.Black;
                break;
                case Resource.Id.colorRed:
                    color = Color.Red;
                    break;
                case Resource.Id.colorOrange:
                    color = Color.Orange;
                    break;
                case Resource.Id.colorYellow:
                    color = Color.Yellow;
                    break;
                case Resource.Id.colorGreen:
                    color = Color.Green;
                    break;
                case Resource.Id.colorIndigo:
                    color = Color.Indigo;
                    break;
                case Resource.Id.colorBlue:
                    color = Color.Blue;
                    break;
                case Resource.Id.colorViolet:
                    color = Color.Violet;
                    break;
            }
            view.FindViewById<SignaturePadView>(Resource.Id.padView).StrokeColor = color;
            Global.setSetting_CroquisColor(checkedChangeEventArgs.CheckedId);
        }

        private void onSizeChanged(object sender, EventArgs eventArgs)
        {
            // The seek bar progress is used directly as the stroke width, e.g. progress 5 gives
            // width 5.
            int size = view.FindViewById<Android.Widget.SeekBar>(Resource.Id.seekBarCroquisSize).Progress;
            view.FindViewById<SignaturePadView>(Resource.Id.padView).StrokeWidth = size;
            Global.setSetting_CroquisSize(size);
        }

        private String getPhotoFolderPath()
        {
            // For a project file dir/site.ext this returns dir/site: a folder named after the
            // file, without its extension, in the same directory.
            return Path.Combine(Path.GetDirectoryName(ProjectControler.CurrentAgi.fileName), Path.GetFileNameWithoutExtension(ProjectControler.CurrentAgi.fileName));
        }

        private async void onBtnOk_Click(object sender, EventArgs eventArgs)
        {
            // The name is C plus the local time as day, month, two-digit year, hour, minute and
            // second, so two saves within the same second map to the same file.
            String filepath = Path.Combine(getPhotoFolderPath(), "C" + DateTime.Now.ToString("ddMMyyHHmmss") + ".jpg");

            // Exports with the chosen stroke colour on a white background at scale 1; the stream
            // is disposed once it has been copied.
            using (var bitmap = await view.FindViewById<SignaturePadView>(Resource.Id.padView).GetImageStreamAsync(SignatureImageFormat.Jpeg, color, Color.White, 1f, true, true))
            {
                // Create truncates, so a shorter image written over an existing file leaves no
                // trailing bytes of the old one.
                using (FileStream dest = System.IO.File.Create(filepath))
                {
                    await bitmap.CopyToAsync(dest);
                }
            }

            // The path is handed on only after the file has been fully written and closed.
            onOk?.Invoke(this, new CroquisInputEventArgs() { Text = filepath });
            Dismiss();
        }
    }

    public class CroquisInputEventArgs: EventArgs
    {
        public String Text { get; set; }
    }
}
