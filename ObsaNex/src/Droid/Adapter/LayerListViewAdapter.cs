/*
 * Binds a list of FilteredLayer entries to swipeable list rows, each showing a name, a visibility
 * checkbox, an icon and a filter-status line. GenerateView inflates a row and wires its handlers,
 * which find the row's current position in view.Tag when an event fires. FillValues sets that Tag
 * and refreshes the contents on every bind. Layers with an agi class take their text, color and
 * icon from that class and count entities through LayerManager. Other layers show the layer name
 * and, when filtered, counts taken from the overlay's feature layer.
 */
using ObsaNex.Droid.Activities;
using ObsaNex.file.fdi;
using Android.Views;
using ObsaNex.file.agi;
using System.Collections.Generic;
using System.Linq;
using System;
using Android.Content;
using Android.Graphics;
using ThinkGeo.MapSuite.Layers;
using AndroidSwipeLayout.Adapters;
using Android.Widget;

namespace ObsaNex.Droid.Adapter
{
	public class LayerListViewAdapter : BaseSwipeAdapter
	{
		/// <summary>
		/// Kept by reference from the constructor; every position stored in a Tag indexes into this
		/// list.
		/// </summary>
		List<FilteredLayer> _items;
		readonly LayerListActivity context;

		public LayerListViewAdapter(LayerListActivity context, List<FilteredLayer> items)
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

		public override View GenerateView(int position, ViewGroup parent)
		{
			// Inflated without a parent. The handlers read view.Tag when they fire instead of
			// capturing position, so a reused row acts on whatever position it was last bound to.
			View view = LayoutInflater.From(context).Inflate(Resource.Layout.layer_list_item_layout, null);
			CheckBox checkbox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
			checkbox.CheckedChange += (sender, args) =>
			{
				try
				{
					// Before FillValues sets a Tag, the unboxing throws and the empty catch
					// ignores the change.
					int pos = (int)view.Tag;
					_items[pos].IsVisible = args.IsChecked;
				}
				catch { }
			};

			TextView filter = view.FindViewById<TextView>(Resource.Id.filter);
			filter.Click += (sender, e) =>
			{
				int pos = (int)view.Tag;
				EditFeature(pos);
			};

			view.FindViewById(Resource.Id.filter).Click += (sender, e) =>
			{
				int pos = (int)view.Tag;
			};

			return view;
		}

		public override void FillValues(int position, View convertView)
		{
			// Set first, because the Checked assignment below raises CheckedChange, whose handler
			// must already see this position so that it writes back the same value.
			convertView.Tag = position;

			FilteredLayer item = _items[position];

			// If AgiLayer is null or its agiClass is null, the else branch is used.
			if (item.AgiLayer?.agiClass != null)
			{
				fdiClass fdi = item.AgiLayer.agiClass;

				CheckBox checkbox = convertView.FindViewById<CheckBox>(Resource.Id.checkbox);
				checkbox.Tag = position;

				checkbox.Checked = item.IsVisible;

				TextView filter = convertView.FindViewById<TextView>(Resource.Id.filter);

				filter.Visibility = ViewStates.Visible;
				filter.Tag = position;


				// A filtered layer always gets the filter icon; otherwise the icon follows the
				// geometry type, and a type not listed leaves the row's previous icon.
				if (item.AgiFilters.Any())
				{
					convertView.FindViewById<ImageView>(Resource.Id.iconView).SetImageResource(Resource.Drawable.ic_action_filter_list_selected);
				}
				else
				{
					switch (fdi.Type)
					{

						case ClassType.Point:
							convertView.FindViewById<ImageView>(Resource.Id.iconView).SetImageResource(Resource.Drawable.ic_action_maps_place);
							break;
						case ClassType.Ligne:
							convertView.FindViewById<ImageView>(Resource.Id.iconView).SetImageResource(Resource.Drawable.ic_action_maps_polyline);
							break;
						case ClassType.Surface:
							convertView.FindViewById<ImageView>(Resource.Id.iconView).SetImageResource(Resource.Drawable.ic_action_maps_place_area);
							break;
					}
				}

				string displayAttribute = "";

				// When several attributes are flagged, the last one's name is kept.
				foreach (fdiAttribute attribute in fdi.Attributes)
				{
					if (attribute.DisplayedInObjectList)
					{
						displayAttribute = attribute.Name;
					}
				}

				var systemColor = fdi.DefaultColor;
				// Rebuilt from the packed ARGB int so that the same color can be used as an
				// Android Color.
				Color color = new Color(systemColor.ToArgb());

				TextView text1 = convertView.FindViewById<TextView>(Resource.Id.text1);
				TextView text2 = convertView.FindViewById<TextView>(Resource.Id.text2);
				TextView text3 = convertView.FindViewById<TextView>(Resource.Id.text3);

				// For example, Name "Trees" with Description "Survey" gives "Trees - Survey"; with
				// an empty Description it gives "Trees".
				text1.Text = fdi.Name + (!string.IsNullOrEmpty(fdi.Description) ? " - " + fdi.Description : "");
				text2.Text = context.GetString(Resource.String.content_desc_no_filter_applied);
				text2.SetTextColor(Color.DarkGray);
				if (item.AgiFilters.Any())
				{
					if (item.AgiLayer != null)
					{
						// Both lists keep only entities whose classe equals this class name. The
						// status line therefore reads as the filtered count of the total, for
						// example 12 of 40.
						List<agiEntity> filtered = LayerManager.Instance.GetFilteredEntities(item.AgiLayer.agiDocument.entities, item.LayerOverlay).FindAll(x => x.classe == item.AgiLayer.agiClass.Name);
						List<agiEntity> entities = item.AgiLayer.agiDocument.entities.FindAll(x => x.classe == item.AgiLayer.agiClass.Name);
						text2.Text = String.Format(context.GetString(Resource.String.content_desc_filter_applied), filtered.Count, entities.Count);
						text2.SetTextColor(Color.Black);
					}
				}
				text1.SetTextColor(color);

				text3.Text = fdi.Name;
				text3.SetTextColor(color);
			}
			else
			{
				// The filter view is hidden when there is no ShpLayer, and shown again for a reused row.
				if (item.ShpLayer == null)
				{
					TextView filter = convertView.FindViewById<TextView>(Resource.Id.filter);
					filter.Visibility = ViewStates.Gone;
				}
				else convertView.FindViewById<TextView>(Resource.Id.filter).Visibility = ViewStates.Visible;
				CheckBox checkbox = convertView.FindViewById<CheckBox>(Resource.Id.checkbox);
				checkbox.Tag = position;

				checkbox.Checked = item.IsVisible;

				TextView filter2 = convertView.FindViewById<TextView>(Resource.Id.filter);
				filter2.Tag = position;

				if (item.AgiFilters.Any())
				{
					convertView.FindViewById<ImageView>(Resource.Id.iconView).SetImageResource(Resource.Drawable.ic_action_filter_list_selected);
				}
				else
				{
					convertView.FindViewById<ImageView>(Resource.Id.iconView).SetImageResource(Resource.Drawable.ic_action_maps_place);
				}

				TextView text1 = convertView.FindViewById<TextView>(Resource.Id.text1);
				TextView text2 = convertView.FindViewById<TextView>(Resource.Id.text2);
				TextView text3 = convertView.FindViewById<TextView>(Resource.Id.text3);

				text1.Text = item.Name;
				if (item.ShpLayer != null)
				{
					text2.Text = context.GetString(Resource.String.content_desc_no_filter_applied);
				}
				else
				{
					text2.Text = "";
				}


				if (item.AgiFilters.Any())
				{

					// The second number shown is the query count plus this excluded-id count; for
					// example, 30 returned and 10 excluded gives 30 of 40.
					int excludedCount = (((item.LayerOverlay.Layers[item.Name] as ThinkGeo.MapSuite.Layers.FeatureLayer).FeatureIdsToExclude.Count));
					var count = -1;
					// Retries a few times while the query throws; a query that always throws no
					// longer keeps this UI thread looping, and the count then shows as -1.
					for (int tries = 0; count == -1 && tries < 3; tries++)
					{
						try
						{
							count = (item.LayerOverlay.Layers[item.Name] as ThinkGeo.MapSuite.Layers.FeatureLayer).QueryTools.GetAllFeatures(ThinkGeo.MapSuite.Shapes.ReturningColumnsType.AllColumns).Count;
						}
						catch { }
					}
					// After three failed queries, count is -1 and the total shows excludedCount
					// minus one.
					text2.Text = String.Format(context.GetString(Resource.String.content_desc_filter_applied), count, count + excludedCount);

				}
				// Colors are reset here because a reused row may still carry an agi class color.
				text1.SetTextColor(Color.Black);
				text3.Text = "";
				text3.SetTextColor(Color.Black);
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			// Returns null for every position, so callers have to go through _items.
			return null;
		}

		public override long GetItemId(int position)
		{
			// The position doubles as the row id.
			return position;
		}

		/// <summary>
		/// Any exception from the index or from EditFilters is ignored.
		/// </summary>
		void EditFeature(int pos)
		{
			try
			{
				context.EditFilters(_items[pos]);
			}
			catch
			{
			}
		}

	}
}
