/*
 * Dialog for capturing a hand-drawn signature. On OK it saves the pad as a JPEG inside a folder
 * derived from the current project file, passes the saved path to onOk subscribers, then closes
 * itself. The inflated layout must contain the signature pad and the OK button looked up here.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Xamarin.Controls;
using Environment = System.Environment;
using Path = System.IO.Path;

namespace ObsaNex.Droid.Dialogs
{
    public class SignatureInputEventArgs : EventArgs
    {
        public string Text { get; set; }
    }

    /// <summary>
    ///   Dialog 圖解輸入視窗
    /// </summary>
    public class SignatureInputFrgt : DialogFragment
    {
        private readonly string _title;
        private View view;

        public SignatureInputFrgt(string title)
        {
            _title = title;
        }

        public event DialogEventHandler onOk;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);

            view = inflater.Inflate(Resource.Layout.signature, container);
            Dialog.SetTitle(_title);
            view.FindViewById<SignaturePadView>(Resource.Id.signaturePad).ClearLabel.Text = GetString(Resource.String.dialog_delete);

            view.FindViewById<Button>(Resource.Id.DialogShowBtnOk).Click += onBtnOk_Click;

            return view;
        }

        private string getPhotoFolderPath()
        {
            // For a project file /data/p/job.abc, this gives /data/p/job: a folder next to the
            // file, named after it. Nothing here creates that folder, so File.Create needs it to
            // exist already.
            return Path.Combine(Path.GetDirectoryName(ProjectControler.CurrentAgi.fileName), Path.GetFileNameWithoutExtension(ProjectControler.CurrentAgi.fileName));
        }

        /// <summary>
        ///   <para>Method to execute when the Ok button is click.</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void onBtnOk_Click(object sender, EventArgs e)
        {
            // The name is "S" followed by day, month, two-digit year, hour, minute and second. Two
            // saves within the same second produce the same path, and File.Create overwrites the
            // earlier file.
            var filepath = Path.Combine(getPhotoFolderPath(), "S" + DateTime.Now.ToString("ddMMyyHHmmss") + ".jpg");

            // Exports the strokes in black on a white background at scale 1, then copies the
            // stream into the new file.
            using (var bitmap = await view.FindViewById<SignaturePadView>(Resource.Id.signaturePad).GetImageStreamAsync(SignatureImageFormat.Jpeg, Color.Black, Color.White, 1f, true, true))
            {
                using (var dest = File.Create(filepath))
                {
                    await bitmap.CopyToAsync(dest);
                }
            }

            // Subscribers are notified only after the file is fully written. Dismiss runs after
            // they return.
            onOk?.Invoke(this, new SignatureInputEventArgs() { Text = filepath });

            Dismiss();
        }

        public delegate void DialogEventHandler(object sender, SignatureInputEventArgs args);
    }
}
