/*
 * Fills the title and URL fields from the WmsUrl passed in, if there is one. On save it returns a
 * new WmsUrl built from the two fields, whether the screen was opened to edit or to add.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ObsaNex.Droid.Adapter;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Edits one saved WMS server (title and URL). Extra "WmsUrl": the server to edit, absent or
    /// not a WmsUrl to add one. Result: "WmsUrl" with the new values.
    /// </summary>
    [Activity(Label = "@string/title_wms_add")]
    public class WMSAdd : BaseSubActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.wms_add);
            var wmsUrl = Intent.GetParcelableExtra("WmsUrl") as WmsUrl;
            if (wmsUrl != null)
            {
                FindViewById<EditText>(Resource.Id.editTextWmsTitle).Text = wmsUrl.summary;
                FindViewById<EditText>(Resource.Id.editTextWmsUrl).Text = wmsUrl.url;
            }
            FindViewById<Button>(Resource.Id.btnWmsSave).Click += OnSaveClick;
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            // The URL is trimmed and must not be empty; the title is kept as typed and may be
            // empty.
            string url = (FindViewById<EditText>(Resource.Id.editTextWmsUrl).Text ?? "").Trim();
            if (url.Length == 0)
            {
                Toast.MakeText(this, GetString(Resource.String.msg_wms_url_empty), ToastLength.Long).Show();
                return;
            }
            // A new object is built even when editing, so only the returned values carry the
            // change.
            var wmsUrl = new WmsUrl() { summary = FindViewById<EditText>(Resource.Id.editTextWmsTitle).Text ?? "", url = url };
            Intent data = new Intent();
            data.PutExtra("WmsUrl", wmsUrl);
            SetResult(Result.Ok, data);
            Finish();
            AnimateClose();
        }
    }
}
