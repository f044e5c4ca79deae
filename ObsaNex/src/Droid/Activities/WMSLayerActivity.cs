/*
 * Lets the user pick layers from a WMS server and hands them back to the calling activity. Two
 * intent extras pick one of three modes. In cadastre mode, a town chosen from a bundled list
 * builds the server address. In geoportail mode, a fixed keyed address loads at once. The default
 * mode shows the saved servers, which can be added, edited or replaced from a file. Loading
 * fetches GetCapabilities, strips XML namespaces and fills a multi-choice list with the named
 * layers. Accepting returns the checked layer names and styles together with the url, server
 * version and max width, while _urls holds the server list that is saved through Global.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using ObsaNex.Tools;
using Attribute = System.Xml.Linq.XAttribute;
using Trace = System.Diagnostics.Trace;
using ObsaNex.Core;
using ObsaNex.Droid.Adapter;
using ObsaNex.Droid.FilePicker;
using ObsaNex.Droid.ToShare;
using System.Security.Policy;
using AndroidSwipeLayout.Util;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Handling rotation, screen size and keyboard changes itself keeps the activity from being
    /// recreated, so a loaded layer list and the mode fields survive those changes.
    /// </summary>
    [Activity(Label = @"Serveurs WMS", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class WMSLayerActivity : BaseSubActivity
    {
        /// <summary>
        /// Request codes that let OnActivityResult tell a returned server-list file from a returned
        /// added or edited server.
        /// </summary>
        private const int loadUrlsRequest = 2;
        private const int addUrlsRequest = 1;

        /// <summary>
        /// Server rows for the default mode; OnCreate fills it from the saved titles and urls, and
        /// RefreshListView saves it back in the same order.
        /// </summary>
        internal List<WmsUrl> _urls = null;
        /// <summary>
        /// Mode flags read from the intent in OnCreate; cadastre is checked first, so it wins if
        /// both are set.
        /// </summary>
        private bool cadastre = false;
        private bool geoportail = false;
        private bool selectall = false;
        /// <summary>
        /// Taken from Service/MaxWidth of the capabilities, or 0 when the element is absent or
        /// empty.
        /// </summary>
        private int ServerMaxWidth;
        private string ServerVersion;
        /// <summary>
        /// Address last loaded by LoadUrlAction, already ending in '?' or '&amp;'; this exact
        /// string is returned on accept.
        /// </summary>
        private string url;
        /// <summary>
        /// Row index of the server being edited, or -1 when adding; OnActivityResult reads it to
        /// replace a row or append one.
        /// </summary>
        private int _iUrlToEdit = 0;
        private ListView _swipeListView;
        /// <summary>
        /// Replaced by every RefreshListView call, so EditUrl and UrlRemoved always close rows on
        /// the current adapter.
        /// </summary>
        private WmsListViewAdapter adapter;


        #region ctor; Datas

        /// <summary>
        /// Array adapter for the address box that keeps the full list in AllItems and shows only
        /// MatchItems, which its own filter replaces on each search.
        /// </summary>
        public class AutoAdapter : ArrayAdapter
        {

            private readonly LayoutInflater inflater;
            private readonly int TxtViewResourceId;
            public String[] AllItems;
            public String[] MatchItems;
            private Context context;
            private class SuggestionsFilter : Filter
            {
                private readonly AutoAdapter a;

                public SuggestionsFilter(AutoAdapter adapter)
                {
                    a = adapter;
                }

                /// <summary>
                /// Runs off the UI thread and only builds the match array. A null constraint yields
                /// results with no values, so PublishResults keeps the previous matches. An empty
                /// constraint matches every item, because IndexOf with an empty search string
                /// returns 0.
                /// </summary>
                protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
                {
                    FilterResults results = new FilterResults();
                    if (constraint != null)
                    {
                        var senderString = constraint.ToString();
                        Console.WriteLine("searchFor:" + senderString);
                        // A fixed culture makes matching the same on every device. It ignores
                        // case, accents and symbols, so "saint etienne" finds "Saint-Étienne".
                        CompareInfo ci = new CultureInfo("en-US").CompareInfo;
                        CompareOptions co = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreSymbols;
                        // Hyphens are removed from each item before comparing, so the " - "
                        // separator between the two fields of a town line does not block a match
                        // that spans them.
                        var newList = from i in a.AllItems.Where(i => ci.IndexOf(i.Replace("-", ""), senderString, co) != -1) select i;
                        var list = new List<String>();
                        foreach (var item in newList)
                            list.Add(item);


                        // FilterResults.Values must hold a Java object, so the matches are wrapped
                        // as a Java string array, which PublishResults casts back to String[].
                        Java.Lang.String[] suggestions = new Java.Lang.String[list.Count];

                        for (int j = 0; j < list.Count; j++)
                            suggestions[j] = new Java.Lang.String((list[j]));

                        // Now assign the values and count to the FilterResults object
                        results.Values = suggestions;
                        results.Count = list.Count;
                    }
                    return results;
                }

                protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
                {
                    // The matches replace MatchItems here, on the UI thread, just before the view
                    // is told, so the list never sees its count change unannounced.
                    if (results.Values != null)
                        a.MatchItems = (String[])results.Values;
                    a.NotifyDataSetChanged();
                }
            }

            /// <summary>
            /// Both arrays start as the full list, so Count and GetItem cover every item until the
            /// first filter pass publishes.
            /// </summary>
            public AutoAdapter(Context context, int txtViewResourceId, String[] items) :
                    base(context, txtViewResourceId, items)
            {
                this.inflater = Helpers.GetLayoutInflater(context);
                // Installing the custom filter here makes the AutoCompleteTextView search through
                // SuggestionsFilter rather than the base ArrayAdapter filter.
                this.Filter = new SuggestionsFilter(this);
                AllItems = items;
                MatchItems = items;
                TxtViewResourceId = txtViewResourceId;
            }

            /// <summary>
            /// Count and GetItem read MatchItems, not the base adapter's items, so the dropdown
            /// size follows the last published filter result.
            /// </summary>
            public override int Count
            {
                get { return MatchItems.Length; }
            }
            public override Filter Filter { get; }


            public override Java.Lang.Object GetItem(int position)
            {
                return MatchItems[position];
            }

            /// <summary>
            /// Reuses convertView when given, otherwise inflates the row layout. The layout's root
            /// must be a LinearLayout containing txtMemberId, and the text may wrap onto several
            /// lines.
            /// </summary>
            public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
            {

                Android.Views.View view = convertView;
                if (view == null)
                {
                    view = inflater.Inflate(TxtViewResourceId, null);
                }
                var t = view as LinearLayout;

                var layout = t.GetChildAt(0);

                view.FindViewById<TextView>(Resource.Id.txtMemberId).Text = (MatchItems[position]);
                var s = view.FindViewById<TextView>(Resource.Id.txtMemberId);

                s.SetSingleLine(false);
                return view;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Besides inflating the menu, this sets up the mode-specific controls. In cadastre mode it
        /// fills the town picker; in geoportail mode it starts loading the fixed address. It also
        /// wires the select-all button, and picks the Layer menu for geoportail and LayerFile
        /// otherwise.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            if (cadastre)
            {
                FindViewById<TextView>(Resource.Id.txtViewTitle).Text = GetString(Resource.String.config_src1_menu);
                // Each line of the asset is ';'-separated, and only its first two fields are used;
                // a line with fewer than two fields throws.
                var towns = new List<string>(36000);
                using (var postalCodes = new StreamReader(Assets.Open("cadastre/CommuneInsee.txt")))
                {
                    string line;
                    while ((line = postalCodes.ReadLine()) != null)
                    {
                        string[] tokens = line.Split(';');
                        // A line "A;B;C" becomes the entry "A - B"; LoadUrlAction later takes the
                        // text before the first '-' as the server file name.
                        towns.Add(tokens[0] + " - " + tokens[1]);
                    }
                }

                var adapter = new AutoAdapter(
                    this,
                    Resource.Layout.id_txtView,
                    towns.ToArray()
                );

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                var actv = FindViewById<AutoCompleteTextView>(Resource.Id.txtCaUrl);
                actv.Adapter = adapter;
                // A threshold of 0, together with OnClick clearing the text, lets one tap show the
                // whole town list.
                actv.Threshold = 0;
                actv.Click += OnClick;

                // Prefills the box with the last town loaded, which LoadUrlAction stores through
                // setSetting_CadHistory.
                actv.Text = (Global.getCadHistory());

                var urlLoadBtn = FindViewById<Button>(Resource.Id.loadURLBtn);
                urlLoadBtn.Click += onLoadButtonClick;
            }
            else
            if (geoportail)
            {
                // The hidden text field carries the address, because LoadUrlAction, called with no
                // argument outside cadastre mode, reads its url from this field.
                FindViewById<TextView>(Resource.Id.txtCaUrl).Text = "https://wxs.ign.fr/" + Global.getGeoPortailData("GeoPortailKey") + "/geoportail/r/wmslogin";
                FindViewById<TextView>(Resource.Id.txtCaUrl).Visibility = ViewStates.Invisible;

                // The worker thread only posts back to the UI thread, so the status text and
                // LoadUrlAction both run on the UI thread after this method returns.
                var thr = new System.Threading.Thread(() =>
                {
                    this.RunOnUiThread(() =>
                    {
                        FindViewById<TextView>(Resource.Id.txtViewLayDesc).Text = "Loading ...";
                        LoadUrlAction();
                    });
                });
                thr.Start();

            }


            // The select-all button stays hidden until a capabilities load succeeds; LoadUrlAction
            // sets its visibility.
            var urlToggle = FindViewById<Button>(Resource.Id.btnMore);
            urlToggle.Click += onWmsSelectAll;

            MenuInflater inflater = MenuInflater;
            if (geoportail)
                inflater.Inflate(Resource.Menu.Layer, menu);
            else
                inflater.Inflate(Resource.Menu.LayerFile, menu);
            return true;
        }

        /// <summary>
        /// Clearing the text and then showing the dropdown filters with an empty string, which
        /// matches every item.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {

            (sender as AutoCompleteTextView).Text = "";
            (sender as AutoCompleteTextView).ShowDropDown();

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_about:
                    // -1 tells OnActivityResult to append the returned server rather than replace
                    // a row.
                    _iUrlToEdit = -1;
                    Intent intentAdd = new Intent(this, typeof(WMSAdd));
                    intentAdd.PutExtra("WmsUrl", "");
                    this.StartActivityForResult(intentAdd, addUrlsRequest);
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                    break;

                case Resource.Id.menu_loadWms:
                    // A confirmation dialog comes first, and the file browser opens only from its
                    // positive button.
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage(Resource.String.err_489);

                    alert.SetPositiveButton(Resource.String.ok,
                        (senderAlert, arg) =>
                        {
                            Intent intent = OpenBrowser(true, Global.UserFolder, "*.*", false, false, false, false, null, GetString(Resource.String.wms_select_load_file_title));
                            this.StartActivityForResult(intent, loadUrlsRequest);
                            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                        });

                    Dialog dialog = alert.Create();
                    dialog.Show();


                    break;

                case Resource.Id.accept:
                    {
                        // CheckedItemPositions also keeps positions that were checked and later
                        // unchecked, with a false value, so Size can be non-zero while nothing is
                        // checked.
                        var checkedItems = FindViewById<ListView>(Resource.Id.listView1).CheckedItemPositions;

                        if (checkedItems.Size() > 0)
                        {
                            Intent data = new Intent();

                            var layerList = new List<string>();
                            var layerStyleList = new List<string>();

                            if (checkedItems != null)
                                for (int i = 0; i < checkedItems.Size(); i++)
                                {
                                    // Only entries whose value is true are taken; if every
                                    // recorded position is unchecked, the result is still sent,
                                    // with empty lists.
                                    if (checkedItems.ValueAt(i))
                                    {
                                        // The cast relies on LoadUrlAction having set an
                                        // ArrayAdapter<LayerListBoxItem> on this list; the stored
                                        // positions index that adapter.
                                        var lbi = (((FindViewById<ListView>(Resource.Id.listView1).Adapter) as ArrayAdapter<LayerListBoxItem>).GetItem(checkedItems.KeyAt(i)));
                                        layerList.Add(lbi.Name);
                                        layerStyleList.Add(lbi.Style);
                                    }
                                }

                            data.PutStringArrayListExtra("items", layerList);
                            data.PutStringArrayListExtra("styles", layerStyleList);
                            // The url sent back still ends in the '?' or '&' separator that
                            // LoadUrlAction appended.
                            data.PutExtra("url", url);
                            data.PutExtra("serverVersion", ServerVersion);
                            data.PutExtra("serverMaxWidth", ServerMaxWidth);
                            data.PutExtra("usegeoportail", geoportail);
                            SetResult(Result.Ok, data);

                            Finish();
                            AnimateClose();
                            break;
                        }
                        else
                            return false;
                    }
            }
            // Reached after accept with a selection and after the add and load items; an accept
            // with no recorded positions returns false earlier.
            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region ListView Swipe

        /// <summary>
        /// Sizes a list to show every row at once by measuring each row up to the display width
        /// with unbounded height. The row heights are added to the gaps between rows. Example:
        /// three rows of 48 px with a 2 px divider give 144 + 2·2 = 148 px. An empty adapter gives
        /// 0, and a null adapter returns false with the height unchanged.
        /// </summary>
        public static bool setListViewHeightBasedOnItems(ListView listView)
        {     
            var displayWidth = listView.Context.Resources.DisplayMetrics.WidthPixels;
            IListAdapter listAdapter = listView.Adapter;
            if (listAdapter != null)
            {

                int numberOfItems = listAdapter.Count;

                // Get total height of all items.
                int totalItemsHeight = 0;
                for (int itemPos = 0; itemPos < numberOfItems; itemPos++)
                {
                    View item = listAdapter.GetView(itemPos, null, listView);
                    item.Measure(View.MeasureSpec.MakeMeasureSpec(displayWidth, MeasureSpecMode.AtMost), View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                    totalItemsHeight += item.MeasuredHeight;
                }

                // Get total height of all item dividers.
                int totalDividersHeight = listView.DividerHeight * Math.Max(0, numberOfItems - 1);

                // Set list height.
                ViewGroup.LayoutParams @params = listView.LayoutParameters;
                @params.Height = totalItemsHeight + totalDividersHeight;
                listView.LayoutParameters = @params;
                listView.RequestLayout();
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// For a file load, it rebuilds the server list from the chosen file and then resets the
        /// address box suggestions from the saved WMS history. For an add or edit, it stores the
        /// returned server at _iUrlToEdit or appends it.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == loadUrlsRequest)
            {
                try
                {
                    // The result code is tested first, so a cancelled browser with null data never
                    // reaches GetStringArrayExtra; only the first chosen file is used.
                    if (resultCode == Result.Ok && data.GetStringArrayExtra("FileNames") != null && data.GetStringArrayExtra("FileNames").Length > 0)
                    {
                        var sfn = data.GetStringArrayExtra("FileNames")[0];
                        if (!string.IsNullOrEmpty(sfn))
                        {
                            // SetListViewFromFile throws on a line without ';'. The empty catch
                            // below then skips the refresh and the suggestion rebuild, leaving the
                            // old list shown and saved.
                            SetListViewFromFile(sfn);
                            RefreshListView(true);
                        }


                        var urlList = Global.GetWMSHistory();
                        var adapter = new AutoAdapter(
                            this,
                            Resource.Layout.id_txtView,
                            urlList.ToArray()
                        );

                        adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                        var actv = FindViewById<AutoCompleteTextView>(Resource.Id.txtCaUrl);
                        actv.Adapter = adapter;
                        actv.Threshold = 0;
                        actv.Click += OnClick;
                    }
                }
                catch (Exception) { }
            }
            else if (requestCode == addUrlsRequest && resultCode == Result.Ok)
            {
                WmsUrl wmsUrl = data.GetParcelableExtra(@"WmsUrl") as WmsUrl;
                // _iUrlToEdit is the row from EditUrl, or -1 from the add menu.
                if (_iUrlToEdit >= 0)
                {
                    _urls[_iUrlToEdit] = wmsUrl;
                }
                else
                {
                    _urls.Add(wmsUrl);
                }
                RefreshListView(true);
            }

        }

        /// <summary>
        /// Reads the mode flags and shows only the controls for that mode, all with a multi-choice
        /// layer list. It then rebuilds _urls from the saved settings and shows it without saving
        /// it again.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            cadastre = this.Intent.GetBooleanExtra("cadastre", false);
            geoportail = this.Intent.GetBooleanExtra("geoportail", false);
            SetContentView(Resource.Layout.wms_viewer);
            _swipeListView = FindViewById<ListView>(Resource.Id.swipelistview);

            if (cadastre)
            {
                _swipeListView.Visibility = ViewStates.Gone;
                FindViewById<ListView>(Resource.Id.listView1).ChoiceMode = ChoiceMode.Multiple;
            }
            else
            if (geoportail)
            {
                _swipeListView.Visibility = ViewStates.Gone;
                FindViewById<AttributesActivity.InstantAutoCompleteTextView>(Resource.Id.txtCaUrl).Visibility = ViewStates.Gone;
                FindViewById<Button>(Resource.Id.loadURLBtn).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.linearLayoutCaUrl).Visibility = ViewStates.Gone;
                FindViewById<ListView>(Resource.Id.listView1).ChoiceMode = ChoiceMode.Multiple;
            }
            else
            {
                FindViewById<TextView>(Resource.Id.txtViewLayDesc).Visibility = ViewStates.Gone;
                FindViewById<AttributesActivity.InstantAutoCompleteTextView>(Resource.Id.txtCaUrl).Visibility = ViewStates.Gone;
                FindViewById<Button>(Resource.Id.loadURLBtn).Visibility = ViewStates.Gone;
                FindViewById<ListView>(Resource.Id.listView1).ChoiceMode = ChoiceMode.Multiple;
            }

            // Titles and urls are parallel lists paired by index; the count of titles drives the
            // loop.
            var titles = Global.getWMS_UrlsTitles();
            var urls = Global.getWMS_Urls();
            var urlList = urls.ToList();
            _urls = new List<WmsUrl>();
            try
            {
                // If there are fewer urls than titles, indexing throws, and the empty catch keeps
                // the rows built so far.
                for (int i = 0; i < titles.Count; i++)
                {
                    _urls.Add(new WmsUrl() { summary = titles[i], url = urlList[i] });
                }
            }
            catch (Exception) { }

            RefreshListView(false);
        }

        /// <summary>
        /// Remembers pos so OnActivityResult replaces that row, opens the edit screen with the
        /// current server, and closes any swiped-open rows.
        /// </summary>
        internal void EditUrl(WmsUrl wmsUrl, int pos)
        {
            _iUrlToEdit = pos;

            Intent intentEdit = new Intent(this, typeof(WMSAdd));
            intentEdit.PutExtra(@"WmsUrl", wmsUrl);
            this.StartActivityForResult(intentEdit, addUrlsRequest);
            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);

            adapter.CloseAllItems();

        }

        internal void UrlRemoved()
        {
            adapter.CloseAllItems();
        }


        /// <summary>
        /// Rebinds the swipe list to a fresh adapter over _urls. When save is true, it persists the
        /// titles and urls in row order, and then resizes the list to fit every row.
        /// </summary>
        internal void RefreshListView(bool save = false)
        {

            adapter = new WmsListViewAdapter(this, _urls);
            _swipeListView.Adapter = adapter;

            adapter.Mode = Attributes.Mode.Single;
            if (save)
            {
                var titles = new List<string>();
                var urls = new List<string>();
                for (int i = 0; i < _urls.Count; i++)
                {
                    titles.Add(_urls[i].summary);
                    urls.Add(_urls[i].url);
                }
                Global.setWMS_UrlsTitles(titles);
                Global.setWMS_Urls(urls);
            }
            _swipeListView.RefreshDrawableState();

            setListViewHeightBasedOnItems(_swipeListView);
        }


        #endregion

        /// <summary>
        /// Picks the address, appends the separator, fetches and parses the capabilities, and fills
        /// the layer list. If no connection exists, it shows a message and returns before changing
        /// anything. The cadastre address comes first; otherwise wmsUrl is used when given, or the
        /// text box. Every failure shows a message rather than throwing to the caller.
        /// </summary>
        internal void LoadUrlAction(WmsUrl wmsUrl = null)
        {
            try
            {

                if (!TcpHelper.InternetConnectionExists())
                {
                    Toast.MakeText(this, GetString(Resource.String.err_947), ToastLength.Short).Show();
                    return;
                }
                // Hidden before the request and shown again only at the end of a successful parse,
                // so a failed load leaves select-all unavailable.
                FindViewById<Button>(Resource.Id.btnMore).Visibility = ViewStates.Invisible;
                if (cadastre)
                {
                    // The first field of the chosen town entry names the server file, so "A - B"
                    // loads ".../scpc/A.wms", and the whole entry is saved as the cadastre
                    // history.
                    url = "http://inspire.cadastre.gouv.fr/scpc/" + FindViewById<AutoCompleteTextView>(Resource.Id.txtCaUrl).Text.Split('-')[0].Trim() + ".wms";
                    Global.setSetting_CadHistory(FindViewById<AutoCompleteTextView>(Resource.Id.txtCaUrl).Text);
                }
                else if (wmsUrl != null)
                {
                    url = wmsUrl.url;
                }
                else
                {
                    url = FindViewById<AutoCompleteTextView>(Resource.Id.txtCaUrl).Text;
                    Global.SetWMSHistory(FindViewById<AutoCompleteTextView>(Resource.Id.txtCaUrl).Text);
                }

                // "GMAPS" is not fetched; it is returned to the caller at once as the url, with no
                // layers.
                if (url == "GMAPS")
                {
                    var data = new Intent();
                    data.PutExtra("url", "GMAPS");
                    SetResult(Result.Ok, data);
                    Finish();
                    return;
                }
                // Exactly one separator is appended, '&' when a query string exists and '?'
                // otherwise, so RetrieveFeatureXml can add its parameters directly. Example:
                // "host/wms?map=a" becomes "host/wms?map=a&".
                url = url.RemoveEnd("?");
                url = url.RemoveEnd("&");
                if (url.Contains("?"))
                    url += "&";
                else url += "?";

                string thePage = RetrieveFeatureXml(url);
                if (!string.IsNullOrEmpty(thePage))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the document loads without fetching any external DTD or
                    // entity.
                    doc.XmlResolver = null;
                    doc.LoadXml(thePage);

                    // Matches the 1.3.0 root or the older 1.1.x root. Because namespaces were
                    // stripped, the unprefixed XPath works; if neither root is present, capNode is
                    // null and the general catch reports the error.
                    XmlNode capNode = doc.SelectSingleNode("//WMS_Capabilities | //WMT_MS_Capabilities");
                    ServerVersion = capNode.Attributes["version"].InnerText;
                    var maxWidthString = XmlHelper.GetSureXmlNodeText(capNode, "./Service/MaxWidth");
                    // A non-numeric MaxWidth makes int.Parse throw, and that load is reported
                    // through the general catch.
                    ServerMaxWidth = !string.IsNullOrEmpty(maxWidthString) ? int.Parse(maxWidthString) : 0;

                    FindViewById<TextView>(Resource.Id.txtViewTitle).Text = (doc.SelectSingleNode("//Service//Title")?.InnerText);
                    FindViewById<TextView>(Resource.Id.txtViewLayDesc).Text = (doc.SelectSingleNode("//Service//Abstract")?.InnerText);

                    var layerNamesAndStyles = new List<LayerListBoxItem>();

                    // Every Layer at any depth is visited, but only layers with a Name become
                    // rows; unnamed grouping layers are skipped. A layer's style is its first
                    // Style/Name, or "default" when there is none.
                    foreach (XmlNode node in doc.SelectNodes("//Layer"))
                    {
                        var name = XmlHelper.GetSureXmlNodeText(node, "./Name");
                        var title = XmlHelper.GetSureXmlNodeText(node, "./Title");
                        var style = XmlHelper.GetSureXmlNodeText(node, "./Style/Name");
                        if (!string.IsNullOrEmpty(name))
                        {
                            layerNamesAndStyles.Add(new LayerListBoxItem(name, title, string.IsNullOrEmpty(style) ? "default" : style));
                        }
                    }

                    // The row text comes from LayerListBoxItem.ToString, so the list shows titles
                    // while accept returns names and styles.
                    FindViewById<ListView>(Resource.Id.listView1).Adapter = new ArrayAdapter<LayerListBoxItem>(this, Android.Resource.Layout.SimpleListItemChecked, layerNamesAndStyles.ToArray());

                    setListViewHeightBasedOnItems(FindViewById<ListView>(Resource.Id.listView1));

                    FindViewById<Button>(Resource.Id.btnMore).Visibility = ViewStates.Visible;
                }
            }
            catch (UriFormatException)
            {
                Toast.MakeText(this, @"URL non valide", ToastLength.Long).Show();
                return;
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, @"Erreur: " + ex.Message, ToastLength.Short).Show();
                return;
            }
        }

        /// <summary>
        /// Reads one "summary;url" server per non-empty line, ignoring anything after a second ';'.
        /// For example, "Base;addr" gives summary "Base" and url "addr".
        /// </summary>
        private void SetListViewFromFile(string fn)
        {
            var servers = new List<WmsUrl>();
            foreach (var line in File.ReadAllLines(fn))
            {
                if (!string.IsNullOrEmpty(line))
                {
                    var server = new WmsUrl();
                    server.summary = line.Split(';')[0];
                    server.url = line.Split(';')[1];
                    servers.Add(server);
                }
            }
            // _urls is replaced only after every line has parsed, so a bad line leaves the
            // previous list untouched.
            _urls = servers;
        }

        /// <summary>
        /// Packs the browser options into extras for FileListActivity; the caller reads the chosen
        /// paths back from the "FileNames" extra.
        /// </summary>
        private Intent OpenBrowser(bool showParent, string initialFolder, string SearchPattern, bool selectMultiFile, bool selectMultiFileAcrossDir, bool selectMultiDir, bool enablefeature, string[] history = null, string title = null)
        {
            Intent i = new Intent();
            i.SetClass(this, typeof(FileListActivity));
            i.PutExtra("Title", title);
            i.PutExtra("InitialFolder", initialFolder);
            i.PutExtra("SearchPattern", SearchPattern);
            i.PutExtra("ShowParent", showParent);
            i.PutExtra("EnableFeature", enablefeature);
            i.PutExtra("CheckboxFile", selectMultiFile);
            i.PutExtra("CheckboxFileAcrossDir", selectMultiFileAcrossDir);
            i.PutExtra("CheckboxDir", selectMultiDir);
            i.PutExtra("FileNames", history);
            return i;
        }

        /// <summary>
        /// Checks every layer row on the first press and unchecks them all on the next, flipping
        /// selectall after each pass.
        /// </summary>
        private void onWmsSelectAll(object sender, EventArgs e)
        {

            var listView = FindViewById<ListView>(Resource.Id.listView1);
            var el = listView.Adapter;

            if (selectall)
            {
                for (int i = 0; i < el.Count; i++)
                {
                    FindViewById<ListView>(Resource.Id.listView1).SetItemChecked(i, false);
                }
            }
            else
            {
                for (int i = 0; i < el.Count; i++)
                {
                    FindViewById<ListView>(Resource.Id.listView1).SetItemChecked(i, true);
                }
            }
            selectall = !selectall;
        }

        private void onLoadButtonClick(object sender, EventArgs e)
        {
            LoadUrlAction();

        }

        /// <summary>
        /// Appends the GetCapabilities parameters to an address that already ends in a separator.
        /// It downloads the response as UTF-8 and returns it with namespaces stripped. On any
        /// failure, it shows the message and returns an empty string, which LoadUrlAction treats as
        /// nothing to parse.
        /// </summary>
        private string RetrieveFeatureXml(string url)
        {
            string xml;

            try
            {
                using (var client = new WebClient())
                {
                    // An empty proxy makes the request connect directly rather than through a
                    // system proxy.
                    client.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                    client.Encoding = Encoding.UTF8;

                    xml = client.DownloadString(url + "service=wms&request=GetCapabilities");
                }

                xml = stripNS(XElement.Parse(xml)).ToString();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, @"Erreur: " + ex.Message, ToastLength.Short).Show();
                xml = "";
            }


            return xml;

        }

        /// <summary>
        /// Recursively rebuilds an element under its local name only, so
        /// "&lt;wms:Layer&gt;&lt;wms:Name&gt;a&lt;/wms:Name&gt;&lt;/wms:Layer&gt;" becomes
        /// "&lt;Layer&gt;&lt;Name&gt;a&lt;/Name&gt;&lt;/Layer&gt;".
        /// </summary>
        private static XElement stripNS(XElement root)
        {
            XName name = root.Name.LocalName;
            // An element with child elements keeps only those children, so text mixed between them
            // is dropped; a leaf keeps its text value.
            object content = root.HasElements ? root.Elements().Select(stripNS) : (object)root.Value;

            var xElement = new XElement(name, content);
            // Namespace declarations are dropped while the other attributes are copied as they
            // are.
            xElement.ReplaceAttributes(root.Attributes().Where(attr => !attr.IsNamespaceDeclaration));

            return xElement;
        }

        /// <summary>
        /// A layer row that keeps the server's layer Name and Style for the result and the Title
        /// for display.
        /// </summary>
        private class LayerListBoxItem
        {
            public readonly string Name;
            public readonly string Style;
            private readonly string _title;
            internal LayerListBoxItem(string name, string title, string style)
            {
                Name = name;
                _title = title;
                Style = style;
            }

            /// <summary>
            /// ArrayAdapter shows ToString, so each row displays the title, which may be empty when
            /// the layer has no Title.
            /// </summary>
            public override string ToString()
            {
                return _title;
            }
        }
    }
}
