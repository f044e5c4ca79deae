/*
 * Loads each check box from its export setting and, when the export button is pressed, writes
 * every box back before going on. In manual mode it then opens the file browser to pick a folder.
 * Once a folder comes back, it returns the browser's FileNames extra as its own result; otherwise
 * it returns Ok straight away. Settings are saved before the browser opens, so cancelling the
 * folder pick still keeps the new column choice.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ObsaNex.Droid.FilePicker;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Chooses the CSV export columns (stored as the settings the CSV exporter reads). With extra
    /// "manualCSVExport" (default true) the export folder is then picked and returned in
    /// "FileNames"; without it the screen only stores the choice.
    /// </summary>
    [Activity(Label = "@string/title_export_csv")]
    public class ExportCSVActivity : BaseSubActivity
    {
        /// <summary>
        /// Request code used to recognise the folder browser's result in OnActivityResult.
        /// </summary>
        private const int FolderRequest = 1;

        // Check box id and the setting it stands for.
        private static readonly Tuple<int, string>[] Columns =
        {
            Tuple.Create(Resource.Id.ExportCSVFileByLayer, "ExportCSVFileByLayer"),
            Tuple.Create(Resource.Id.ExportCSVHeader, "ExportCSVHeader"),
            Tuple.Create(Resource.Id.ExportCSVID, Global.Pref_ExportCSVID),
            Tuple.Create(Resource.Id.ExportCSVLayerName, "ExportCSVLayerName"),
            Tuple.Create(Resource.Id.ExportCSVName, "ExportCSVName"),
            Tuple.Create(Resource.Id.ExportCSVX, "ExportCSVX"),
            Tuple.Create(Resource.Id.ExportCSVY, "ExportCSVY"),
            Tuple.Create(Resource.Id.ExportCSVZmsl, "ExportCSVZmsl"),
            Tuple.Create(Resource.Id.ExportCSVLongitude, "ExportCSVLongitude"),
            Tuple.Create(Resource.Id.ExportCSVLatitude, "ExportCSVLatitude"),
            Tuple.Create(Resource.Id.ExportCSVZhae, "ExportCSVZhae"),
            Tuple.Create(Resource.Id.ExportCSVDate, "ExportCSVDate"),
            Tuple.Create(Resource.Id.ExportCSVTime, "ExportCSVTime"),
            Tuple.Create(Resource.Id.ExportCSVPrecisionH, "ExportCSVPrecisionH"),
            Tuple.Create(Resource.Id.ExportCSVPrecisionV, "ExportCSVPrecisionV"),
            Tuple.Create(Resource.Id.ExportCSVAttrObj, "ExportCSVAttrObj"),
        };

        private bool _manual;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.export_csv);
            // Callers that only want the columns set pass false; a caller that omits the extra
            // gets the folder pick.
            _manual = Intent.GetBooleanExtra("manualCSVExport", true);
            foreach (var column in Columns)
            {
                FindViewById<CheckBox>(column.Item1).Checked = Global.getSetting_ExportCSV(column.Item2);
            }
            FindViewById<Button>(Resource.Id.btnExportCSV).Click += OnExportClick;
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            foreach (var column in Columns)
            {
                // The same table drives both loading and saving, so adding a column needs one
                // entry here and a check box with that id.
                Global.setSetting_ExportCSV(column.Item2, FindViewById<CheckBox>(column.Item1).Checked);
            }
            if (_manual)
            {
                // Folder pick: no check boxes, the folder being browsed is returned.
                StartActivityForResult(Helpers.OpenBrowser(this, true, Global.GetExportFolder, "*.*", false, false, false, true, null, null), FolderRequest);
            }
            else
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled browse leaves this screen open, so the user can change the columns or
            // try again; on success the FileNames array is passed on unchanged.
            if (requestCode == FolderRequest && resultCode == Result.Ok)
            {
                Intent result = new Intent();
                result.PutExtra("FileNames", data.GetStringArrayExtra("FileNames"));
                SetResult(Result.Ok, result);
                Finish();
            }
        }
    }
}
