/*
 * Feeds FileSystemInfo entries to the file list and draws each row. AddDirectoryContents swaps in
 * a new folder's entries together with the flags that decide checkbox visibility and the ".."
 * label. GetView inflates a fresh row on every call and fills it through FileListRowViewHolder. It
 * also turns a tap on the row's checkbox image into CBoxClickEvent carrying the row position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ObsaNex.Droid.FilePicker
{
    public class FileListAdapter : ArrayAdapter<FileSystemInfo>
    {
        /// <summary>
        /// Whether file rows and folder rows show a checkbox; set on each AddDirectoryContents
        /// call.
        /// </summary>
        private bool _multiselectionfile;
        private bool _multiselectionfolder;

        private readonly Context _context;
        private readonly int _viewLayout;
        /// <summary>
        /// When set, row 0 is the parent folder and is labelled "..".
        /// </summary>
        private bool _showParent;

        /// <summary>
        /// Raised directly on every checkbox tap, so a handler must be attached before rows are
        /// drawn; FileListActivity attaches one in OnCreate.
        /// </summary>
        public event EventHandler CBoxClickEvent;

        public FileListAdapter(Context context, IList<FileSystemInfo> fsi, int viewLayout) : base(context, viewLayout, 0, fsi)
        {
            _context = context;
            _viewLayout = viewLayout;
        }

        public void AddDirectoryContents(IEnumerable<FileSystemInfo> directoryContents, bool showParent, bool multiselectionfile, bool multiselectionfolder)
        {
            _showParent = showParent;
            _multiselectionfile = multiselectionfile;
            _multiselectionfolder = multiselectionfolder;

            // Old entries are cleared first; the view is told the data changed when new entries
            // exist, and that it is invalid when the folder is empty.
            Clear();

            if (directoryContents.Any())
            {
                // Add items into the list
                AddAll(directoryContents.ToArray());

                // Need to refresh the view
                NotifyDataSetChanged();
            }
            else
            {
                // The adapter has been cleared and re-filled - refresh the view
                NotifyDataSetInvalidated();
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = GetItem(position);

            // Using a view holder to manage the row views
            FileListRowViewHolder viewHolder;

            // convertView is not reused, so each row gets its own holder and a click handler bound
            // to its own position.
            View view = this._context.GetLayoutInflater().Inflate(this._viewLayout, parent, false);

            viewHolder = new FileListRowViewHolder(view.FindViewById<TextView>(Resource.Id.filesize),
                                                    view.FindViewById<TextView>(Resource.Id.filedate),
                                                    view.FindViewById<ImageView>(Resource.Id.checkboxfile),
                                                    view.FindViewById<TextView>(Resource.Id.filename),
                                                    view.FindViewById<ImageView>(Resource.Id.fileimage),
                                                    (item.IsDirectory() ? _multiselectionfolder : _multiselectionfile));

            viewHolder.CBox.Click += (senderClick, args) =>
            {
                CBoxClickEvent(this, new OnClickCBoxEventArgs(position));
            };

            view.Tag = viewHolder;

            // Folders and vanished files get an empty size, and the date uses the short date
            // format.
            viewHolder.Update(formatFileSize(item.FullName), item.LastWriteTime.ToShortDateString(),
                              _showParent && position == 0 ? ".." : item.Name,
                              item.IsDirectory() ? Resource.Drawable.ic_folder_48dp : Resource.Drawable.ic_insert_drive_file_48dp, item.IsDirectory() ? _multiselectionfolder : _multiselectionfile);

            // Return the row view
            return view;
        }

        public class OnClickCBoxEventArgs : EventArgs
        {
            public OnClickCBoxEventArgs(int pos)
            {
                position = pos;
            }

            public int position { get; set; }
        }

        /// <summary>
        /// Sizes start in kilobytes and divide by 1024 up to gigabytes, with one optional decimal:
        /// 1,536 bytes gives "1.5 Kb", 5,242,880 bytes gives "5 Mb", and 300 bytes gives "0.3 Kb".
        /// </summary>
        private string formatFileSize(string file)
        {
            if (!File.Exists(file))
            {
                return "";
            }

            String[] SizeSuffixes = { "Kb", "Mb", "Gb" };
            double _fileSize = ((new FileInfo(file).Length)/1024d);
            int mag = 0;
            while (_fileSize >= 1024 && mag < SizeSuffixes.Length - 1)
            {
                mag++;
                _fileSize /= 1024;
            }

            return String.Format("{0:0.#} {1}", _fileSize, SizeSuffixes[mag]);
        }
    }
}
