/*
 * Binds saved WMS server entries to swipeable rows and defines the parcelable WmsUrl record that
 * each row holds. A row has a content area that loads the server, an edit button and a delete
 * button. All three read their row position from their own Tag, which FillValues refreshes on
 * every bind. Editing and deleting act through the activity and then clear its title, description
 * and layer list. WmsUrl writes summary and url to a Parcel, and WmsUrlCreator reads them back in
 * that same order.
 */
using AndroidSwipeLayout.Adapters;
using ObsaNex.Droid.Activities;
using ObsaNex.Core;
using System.Collections.Generic;
using System;
using Android.Runtime;
using Java.Interop;
using Android.OS;
using TableLayout = Android.Widget.TableLayout;
using Bitmap = Android.Graphics.Bitmap;
using ApplicationInfoFlags = Android.Content.PM.ApplicationInfoFlags;

namespace ObsaNex.Droid.Adapter
{
	public class WmsListViewAdapter : BaseSwipeAdapter
	{
		List<WmsUrl> _items;
		readonly WMSLayerActivity context;

		public WmsListViewAdapter(WMSLayerActivity context, List<WmsUrl> items)
		{
			this.context = context;
			_items = items;
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override int GetSwipeLayoutResourceId(int position)
		{
			return Resource.Id.swipe;
		}

		public override Android.Views.View GenerateView(int position, Android.Views.ViewGroup parent)
		{
			Android.Views.View view = Android.Views.LayoutInflater.From(context).Inflate(Resource.Layout.wms_list_item_layout, null);

			var contentLayout = view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.content_layout);
			// Tag is set here and refreshed by FillValues, so a reused row acts on its bound position.
			contentLayout.Tag = position;
			contentLayout.Click += (sender, args) =>
			{
				try
				{
					// The sender's own Tag is used; a missing or non-int Tag throws and the empty
					// catch ignores the click.
					int pos = (int)(sender as Android.Widget.LinearLayout).Tag;
					UrlSelect(pos);
				}
				catch { }
			};

			Android.Widget.TextView edit = view.FindViewById<Android.Widget.TextView>(Resource.Id.filter);
			edit.Tag = position;
			edit.Click += (sender, args) =>
			{
				try
				{
					int pos = (int)(sender as Android.Widget.TextView).Tag;
					UrlEdit(pos);
				}
				catch { }
			};

			Android.Widget.TextView delete = view.FindViewById<Android.Widget.TextView>(Resource.Id.delete);
			// A licence check result of zero or below greys out the delete button and disables it;
			// the Click handler below is attached either way.
			if (ObsaNex.Core.LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) <= 0)
			{ 
				delete.Enabled = false;
				delete.SetBackgroundColor(Android.Graphics.Color.Gray);
			}
			delete.Tag = position;


			delete.Click += (sender, args) =>
			{
				try
				{
					int pos = (int)(sender as Android.Widget.TextView).Tag;
					UrlDelete(pos);
				}
				catch { }
			};

			return view;
		}

		public override void FillValues(int position, Android.Views.View convertView)
		{
			convertView.Tag = position;
			// Each clickable view reads its own Tag, so all three need the bound position and not
			// only the root.
			convertView.FindViewById(Resource.Id.content_layout).Tag = position;
			convertView.FindViewById(Resource.Id.filter).Tag = position;
			convertView.FindViewById(Resource.Id.delete).Tag = position;

			WmsUrl item = _items[position];

			Android.Widget.TextView text1 = convertView.FindViewById<Android.Widget.TextView>(Resource.Id.text1);
			Android.Widget.TextView text2 = convertView.FindViewById<Android.Widget.TextView>(Resource.Id.text2);
			Android.Widget.TextView text3 = convertView.FindViewById<Android.Widget.TextView>(Resource.Id.text3);

			// summary fills both text1 and text3.
			text1.Text = item.summary;
			text2.Text = item.url;
			text3.Text = item.summary;
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		void UrlDelete(int pos)
		{
			// Removes the entry by position from the activity's _urls list, then refreshes and
			// notifies before the detail views are cleared.
			context._urls.RemoveAt(pos);
			context.RefreshListView(true);
			context.UrlRemoved();
			context.FindViewById<Android.Widget.TextView>(Resource.Id.txtViewTitle).Text = "";
			context.FindViewById<Android.Widget.TextView>(Resource.Id.txtViewLayDesc).Text = "";

			// Detaching the adapter empties the layer list shown for the previously loaded server;
			// btnMore is hidden along with it.
			context.FindViewById<Android.Widget.ListView>(Resource.Id.listView1).Adapter = null;
			context.FindViewById<Android.Widget.Button>(Resource.Id.btnMore).Visibility = Android.Views.ViewStates.Invisible;
		}

		void UrlEdit(int pos)
		{
			WmsUrl item = _items[pos];
			// The entry's position is passed along with the item.
			context.EditUrl(item, pos);
			context.FindViewById<Android.Widget.TextView>(Resource.Id.txtViewTitle).Text = "";
			context.FindViewById<Android.Widget.TextView>(Resource.Id.txtViewLayDesc).Text = "";

			context.FindViewById<Android.Widget.ListView>(Resource.Id.listView1).Adapter = null;
			context.FindViewById<Android.Widget.Button>(Resource.Id.btnMore).Visibility = Android.Views.ViewStates.Invisible;
		}

		void UrlSelect(int pos)
		{
			WmsUrl item = _items[pos];
			// Only the item goes to LoadUrlAction; the detail views are left as they are.
			context.LoadUrlAction(item);

		}
	}


	public class WmsUrl : Java.Lang.Object, IParcelable
	{

		public int DescribeContents()
		{
			// Zero declares that the parcel holds no special objects such as file descriptors.
			return 0;
		}

		public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
		{
			// Must stay in the order CreateFromParcel reads: summary first, then url.
			dest.WriteString(summary);
			dest.WriteString(url);
		}

		/// <summary>
		/// Exposed as the static CREATOR field that Android looks up to rebuild WmsUrl objects from
		/// a Parcel.
		/// </summary>
		[ExportField("CREATOR")]
		public static WmsUrlCreator InitializeCreator()
		{
			return new WmsUrlCreator();
		}

		/// <summary>
		/// Both fields default to empty strings so that a new instance has no null text.
		/// </summary>
		public string summary = "";
		public string url = "";
	}




	public class WmsUrlCreator : Java.Lang.Object, IParcelableCreator
	{
		public Java.Lang.Object CreateFromParcel(Parcel source)
		{
			WmsUrl item = new WmsUrl();


			item.summary = source.ReadString();
			item.url = source.ReadString();


			return item;
		}

		public Java.Lang.Object[] NewArray(int size)
		{
			// Returns an array of the requested size whose elements are all null.
			return new WmsUrl[size];
		}
	}
}
