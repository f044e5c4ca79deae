/*
 * Holds the widgets of one file-list row and fills them. The checkbox image is hidden whenever the
 * row type allows no checkbox, and it is hidden and disabled on the ".." parent row.
 */
using Android.Widget;
using Java.Lang;

namespace ObsaNex.Droid.FilePicker
{
    /// <summary>
    /// Class used to hold the views for the FilesListFragment 
    /// </summary>
    public class FileListRowViewHolder : Object
    {
        public FileListRowViewHolder(TextView filesize, TextView filedate, ImageView cBox, TextView textView, ImageView imageView, bool cbvisible)
        {
            FileSize = filesize;
            FileDate = filedate;
            CBox = cBox;
            TextView = textView;
            ImageView = imageView;

            if (!cbvisible)
            {
                // Invisible rather than gone, so the row keeps its layout width.
                CBox.Visibility = Android.Views.ViewStates.Invisible;
            }
        }

        public ImageView CBox { get; }

        public ImageView ImageView { get; }

        public TextView TextView { get; }

        public TextView FileSize { get; }

        public TextView FileDate { get; }

        public void Update(string filesize, string filedate, string fileName, int fileImageResourceId, bool cbvisible)
        {
            this.FileSize.Text = filesize;
            this.FileDate.Text = filedate;
            this.TextView.Text = fileName;
            if (!cbvisible)
            {
                CBox.Visibility = Android.Views.ViewStates.Invisible;
            }

            // The ".." label marks the parent row, whose checkbox is hidden and disabled even when
            // checkboxes are allowed.
            if (fileName == "..")
            {
                CBox.Visibility = Android.Views.ViewStates.Invisible;
                CBox.Enabled = false;
            }

            ImageView.SetImageResource(fileImageResourceId);
        }
    }
}
