/*
 * Runs a folder browser for picking files and folders, set up entirely by intent extras. OnCreate
 * reads the extras and attaches an empty FileListAdapter. OnResume then lists the initial folder
 * through RefreshFilesList, which fills the adapter and rechecks rows whose paths are in
 * _curSelection. Row taps, checkbox taps and the select-all and clear actions change ListView
 * check states, and AdjustSelection copies them into _curSelection, which every action shares.
 * OnOK hands _curSelection back to the caller in the "FileNames" extra, and the optional menu can
 * also share or delete the selected paths.
 */
using Android.App;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObsaNex.Tools;
using Java.IO;
using Java.Lang;

namespace ObsaNex.Droid.FilePicker
{
    [Activity(Label = "Files Manager", Theme = "@style/CustomActionBarTheme")]
    public class FileListActivity : BaseListActivity
    {
        private FileListAdapter _adapter;
        private string _initialDirectory;
        private string _searchPattern;
        /// <summary>
        /// When set, the folder's parent is listed as row 0, which the adapter labels "..", and
        /// SelectAll leaves that row out.
        /// </summary>
        private bool _showParent;
        private bool _checkboxFile;
        /// <summary>
        /// When set, the selection survives entering another folder; otherwise OnListItemClick
        /// empties it on each folder change.
        /// </summary>
        private bool _checkboxFileAcrossDir;
        private bool _checkboxDirectory;
        /// <summary>
        /// Shows the action menu and keeps a file tap from finishing the activity.
        /// </summary>
        private bool _enableFeature;
        /// <summary>
        /// Read only by setTitle to build the window title.
        /// </summary>
        private string _currentDirectory;
        /// <summary>
        /// Full paths of selected files and folders, seeded from the "FileNames" extra and returned
        /// by OnOK; paths from folders not currently listed stay in it.
        /// </summary>
        private List<string> _curSelection;
        /// <summary>
        /// Folder shown by the last successful RefreshFilesList; OnOK, OnDelete, SelectAll and the
        /// upward move all work from it.
        /// </summary>
        private DirectoryInfo _directory;
        /// <summary>
        /// Number of trailing path characters setTitle keeps.
        /// </summary>
        private static readonly int longueur = 25;
        public FileListActivity() { }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // OnOK sets the result and calls Finish before AnimateClose runs.
                case Resource.Id.action_ok:
                    OnOK();
                    AnimateClose();
                    return true;
                case Resource.Id.action_delete:
                    OnDelete();
                    return true;
                // Shows an information dialog with a single OK button, then breaks out to the
                // final return true.
                case Resource.Id.action_settings:
                    var message = new Dialogs.Show_Dialog(this);
                    message.ShowDialog(GetString(Resource.String.caption_genearte_budge), GetString(Resource.String.selectafile),
                        false, false, Dialogs.Show_Dialog.MessageResult.OK, "", Dialogs.Show_Dialog.MessageResult.NONE, "", Dialogs.Show_Dialog.MessageResult.NONE, "", Android.Resource.Attribute.AlertDialogIcon, Resource.Drawable.budge256);
                    break;
                case Resource.Id.action_share:
                    OnShare();
                    return true;
                // Returning false leaves this item unhandled here.
                case Resource.Id.action_bar_batch:
                    return false;
                case Resource.Id.action_selectall:
                    SelectAll();
                    AdjustSelection();
                    return true;
                case Resource.Id.action_clear:
                    UnSelectAll();
                    AdjustSelection();
                    return true;

                // Every other item moves one level up while the listed folder lies strictly below
                // the initial folder, e.g. initial /sdcard with /sdcard/Maps listed goes to
                // /sdcard; at the initial folder the item goes to the base class. The prefix test
                // is case-sensitive but the equality test is not.
                default:
                    if (_directory.FullName.StartsWith(_initialDirectory) && !_directory.FullName.Equals(_initialDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        RefreshFilesList(_directory.Parent.FullName);
                        return true;
                    }
                    else
                        return base.OnOptionsItemSelected(item);

            }

            return true;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The action menu appears only with EnableFeature; otherwise only what the base class
            // adds is shown.
            if (_enableFeature)
            {
                MenuInflater inflater = MenuInflater;
                inflater.Inflate(Resource.Menu.fichier_menu, menu);
            }

            // Return true for Activity to display the menu
            return true;
        }

        [LocalizableAttribute(false)]
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Missing extras fall back to a default title, the root folder "/" and the pattern
            // "*.*".
            Title = Intent.GetStringExtra("Title") ?? GetString(Resource.String.selectafile);
            _initialDirectory = Intent.GetStringExtra("InitialFolder") ?? "/";
            _searchPattern = Intent.GetStringExtra("SearchPattern") ?? "*.*";
            _showParent = Intent.GetBooleanExtra("ShowParent", false);

            _checkboxFile = Intent.GetBooleanExtra("CheckboxFile", false);
            _checkboxFileAcrossDir = Intent.GetBooleanExtra("CheckboxFileAcrossDir", false);
            _checkboxDirectory = Intent.GetBooleanExtra("CheckboxDir", false);

            _enableFeature = Intent.GetBooleanExtra("EnableFeature", false);

            // The array is absent when the caller passed no history, giving an empty selection.
            var fileNamesArray = Intent.GetStringArrayExtra("FileNames");
            _curSelection = fileNamesArray?.ToList() ?? new List<string>();

            SetContentView(Resource.Layout.FileListView);

            // The adapter starts empty and its checkbox taps are routed to onCBoxClick.
            _adapter = new FileListAdapter(this, new FileSystemInfo[] { }, Resource.Layout.FileListRow);
            _adapter.CBoxClickEvent += onCBoxClick;

            ListAdapter = _adapter;

            // The list itself is filled in OnResume, which always restarts at the initial folder.
            // _directory starts there too, so a folder that cannot be listed still has one.
            _currentDirectory = _initialDirectory;
            _directory = new DirectoryInfo(_initialDirectory);
        }

        protected override void OnListItemClick(Android.Widget.ListView l, View v, int position, long id)
        {
            // Check states are copied into _curSelection first, while the rows still belong to the
            // folder being left.
            AdjustSelection();

            var item = _adapter.GetItem(position);

            if (item.IsDirectory())
            {
                // Without CheckboxFileAcrossDir the selection, including what was just copied, is
                // dropped on entering a folder.
                if (!_checkboxFileAcrossDir)
                {
                    _curSelection = new List<string>();
                }

                _currentDirectory = item.FullName;
                RefreshFilesList(item.FullName);
            }
            else
            {
                // In plain picking mode, with no file checkboxes and no action menu, tapping a
                // file closes the picker at once through OnOK.
                if (!_checkboxFile && !_enableFeature)
                {
                    OnOK();
                }
            }
        }

        protected override void OnResume()
        {
            // Each resume, including the first after OnCreate, lists the initial folder again, so
            // the browsed position is lost, for instance after returning from the share chooser.
            base.OnResume();

            RefreshFilesList(_initialDirectory);
        }

        private void onCBoxClick(object sender, EventArgs e)
        {
            // The adapter raises this event only with OnClickCBoxEventArgs; the row's check state
            // is toggled before it is copied into the selection.
            int position = ((FileListAdapter.OnClickCBoxEventArgs)e).position;
            ListView.SetItemChecked(position, !ListView.IsItemChecked(position));

            AdjustSelection();
        }

        private void setTitle()
        {
            // Keeps the last longueur characters behind "...": a 30-character path gives i = 5 and
            // "..." plus its last 25 characters, while a 20-character path gives i = -5 and is
            // shown whole.
            int i = _currentDirectory.Length - longueur;
            string title = "";
            if (i < 0)
            {
                title = _currentDirectory.Substring(0);
            }
            else
            {
                title = "..." + _currentDirectory.Substring(i);
            }
            Window.SetTitle(title);
        }


        private void OnShare()
        {
            // Each selected file gives one content URI through the FileProvider registered under
            // the package name plus ".provider". Each selected folder contributes every file
            // beneath it at any depth, and paths that no longer exist are skipped.
            Intent sendIntent = new Intent(Intent.ActionSendMultiple);

            var filesUris = new List<IParcelable>();
            foreach (string t in _curSelection)
            {
                if (System.IO.File.Exists(t))
                {
                    var file = new Java.IO.File(t);
                    Android.Net.Uri fileUri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, Android.App.Application.Context.PackageName + ".provider", file);
                    filesUris.Add(fileUri);
                }
                else if (System.IO.Directory.Exists(t))
                {
                    // Share all sub files
                    foreach (string subfile in System.IO.Directory.GetFiles(t, "*", SearchOption.AllDirectories))
                    {
                        var file = new Java.IO.File(subfile);
                        Android.Net.Uri fileUri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, Android.App.Application.Context.PackageName + ".provider", file);
                        filesUris.Add(fileUri);
                    }
                }
            }

            sendIntent.PutParcelableArrayListExtra(Intent.ExtraStream, filesUris);
            // The MIME type is text/plain whatever the files are.
            sendIntent.SetType("text/plain");
            StartActivity(Intent.CreateChooser(sendIntent, GetString(Resource.String.share_with) + "..."));
        }

        private void OnDelete()
        {
            // Nothing is deleted until the confirmation button is pressed; cancelling only shows a
            // toast.
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle(GetString(Resource.String.delete));
            alert.SetMessage(GetString(Resource.String.deleteconfirmation));

            alert.SetPositiveButton(GetString(Resource.String.ok), (senderAlert, args) =>
            {
                foreach (string t in _curSelection)
                {
                    // Files are deleted one by one and folders recursively with their contents.
                    if (System.IO.File.Exists(t))
                    {
                        // Deleting an ".agi" file also removes the directory of the same name
                        // without the extension, next to it.
                        if (t.EndsWith(".agi") && System.IO.Directory.Exists(System.IO.Path.ChangeExtension(t, null)))
                        {
                            // ChangeExtension with null drops the extension, so /maps/site.agi
                            // pairs with the folder /maps/site. The suffix test is case-sensitive,
                            // so ".AGI" files keep their folder.
                            System.IO.Directory.Delete(System.IO.Path.ChangeExtension(t, null), true);
                        }
                        System.IO.File.Delete(t);
                    }
                    else if (System.IO.Directory.Exists(t))
                    {
                        System.IO.Directory.Delete(t, true);
                    }
                }
                // Every selected path is gone, so the selection is emptied before the directory
                // that is currently listed is refreshed.
                _curSelection.Clear();
                RefreshFilesList(_directory.FullName);
                Toast.MakeText(this, GetString(Resource.String.deleted), ToastLength.Short).Show();
            });

            alert.SetNegativeButton(GetString(Resource.String.cancel), (senderAlert, args) =>
            {
                Toast.MakeText(this, GetString(Resource.String.deletionhasbeenaborted), ToastLength.Short).Show();
            });

            Dialog l = alert.Create();
            l.Show();
        }

        private void OnOK()
        {
            // With neither file nor folder checkboxes, the folder currently listed is appended to
            // the result alongside whatever the selection already holds.
            if (!_checkboxDirectory && !_checkboxFile)
            {
                _curSelection.Add(_directory.FullName);
            }

            Intent intent = new Intent();
            // The caller reads the chosen paths back from the "FileNames" string array.
            intent.PutExtra("FileNames", _curSelection.ToArray());

            SetResult(Result.Ok, intent);
            Finish();
        }

        private void AdjustSelection()
        {
            // Walks every row of the current folder: checked rows add their path with AddNoDup and
            // unchecked rows remove it. Folder rows are synced only when folder checkboxes are
            // enabled; otherwise a folder path already in the selection stays. Paths of other
            // folders are never touched.
            for (int i = 0; i < _adapter.Count; i++)
            {
                var item = _adapter.GetItem(i);
                if (item.IsDirectory())
                {
                    if (_checkboxDirectory)
                    {
                        if (ListView.IsItemChecked(i))
                        {
                            _curSelection.AddNoDup(item.FullName);
                        }
                        else
                        {
                            _curSelection.Remove(item.FullName);
                        }
                    }
                }
                else
                {
                    if (ListView.IsItemChecked(i))
                    {
                        _curSelection.AddNoDup(item.FullName);
                    }
                    else
                    {
                        _curSelection.Remove(item.FullName);
                    }
                }
            }
        }

        private void SelectAll()
        {
            // The condition matches the one RefreshFilesList uses to put the parent at row 0.
            for (int i = 0; i < _adapter.Count; i++)
            {
                if (!(_showParent && _directory.Parent != null) || i != 0) // Ignore the parent if our user asks us to show it... Don't want to show "all"!
                {
                    ListView.SetItemChecked(i, true);
                }
            }
        }

        private void UnSelectAll()
        {
            for (int i = 0; i < _adapter.Count; i++)
            {
                ListView.SetItemChecked(i, false);
            }
        }

        private void PreSelectAll()
        {
            // An empty selection leaves all rows unchecked, as UnSelectAll just left them;
            // matching uses exact, case-sensitive path strings.
            if (_curSelection.Count > 0)
            {
                for (int i = 0; i < _adapter.Count; i++)
                {
                    var item = _adapter.GetItem(i);
                    ListView.SetItemChecked(i, _curSelection.Contains(item.FullName));
                }
            }
        }

        /// <summary>
        /// Updates the list showing the file names.
        /// </summary>
        /// <param name="directory">A string value representing the current directory. Directories are added for browsing and selecting.</param>
        private void RefreshFilesList(string directory)
        {
            IList<FileSystemInfo> files = new List<FileSystemInfo>();
            IList<FileSystemInfo> directories = new List<FileSystemInfo>();

            var dir = new DirectoryInfo(directory);
            // Show the parent, if the user wants it
            if (_showParent && dir.Parent != null)
            {
                // Added first so the parent ends up as row 0.
                directories.Add(dir.Parent);
            }

            try
            {
                // A pattern with '|' is matched by extension: "*.shp|*.agi" gives ".shp" and
                // ".agi", each compared with the file's extension ignoring case. A file matching
                // two pieces, as with "*.shp|*.SHP", is added once for each.
                if (_searchPattern.Contains('|'))
                {
                    // Hidden entries are left out in both branches, and every visible subfolder is
                    // listed whatever the pattern.
                    foreach (var item in dir.GetFileSystemInfos().Where(item => item.IsVisible()))
                    {
                        if (item.IsDirectory())
                        {
                            directories.Add(item);
                        }
                        else
                        {
                            var searches = _searchPattern.Split('|');
                            foreach (var search in searches)
                            {
                                if (item.Extension.Equals(search.Replace("*", ""), StringComparison.OrdinalIgnoreCase))
                                {
                                    files.Add(item);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Here the pattern filters files only, so subfolders are listed whatever it is,
                    // for example with "*.txt".
                    foreach (var item in dir.GetDirectories().Concat<FileSystemInfo>(dir.GetFiles(_searchPattern)).Where(item => item.IsVisible()))
                    {
                        if (item.IsDirectory())
                        {
                            directories.Add(item);
                        }
                        else
                        {
                            files.Add(item);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while listing, such as a missing or unreadable folder, shows the
                // path in a toast and returns early, so the previous rows, _directory and the
                // check states stay as they were.
                Toast.MakeText(this, GetString(Resource.String.unable_folder) + directory, ToastLength.Long).Show();
                return;
            }

            // Convert to list so we can sort
            files = files.OrderByDescending(x => x.LastWriteTime).ToList();

            // Rows are folders first, in the order gathered (parent, then subfolders), then files
            // newest first.
            var dirContents = new List<FileSystemInfo>();
            foreach (var item in directories)
            {
                dirContents.Add(item);
            }
            foreach (var item in files)
            {
                dirContents.Add(item);
            }

            // Updated only after a successful listing, so both name the folder on screen.
            _directory = dir;
            _currentDirectory = dir.FullName;

            _adapter.AddDirectoryContents(dirContents, _showParent && (dir.Parent != null), _checkboxFile, _checkboxDirectory);
            // Row positions now point at new items, so all checks are cleared and then restored
            // from _curSelection.
            UnSelectAll();
            PreSelectAll();

            ListView.RefreshDrawableState();
        }
    }
}
