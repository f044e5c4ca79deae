/*
 * Binds the project's feature entities to swipeable list rows, showing each one's type icon, name,
 * default value, color and either its averaged coordinates or its area. Each row is built once in
 * GenerateView with click handlers for select, edit, delete and duplicate. FillValues stores the
 * row's current position in the view's Tag, and every handler reads it, so a recycled row acts on
 * the entity it now shows. Delete removes the entity from ProjectControler.Entities and from the
 * adapter's list after confirmation; select and edit pass the entity on to the map or to the
 * owning FeatureListActivity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidSwipeLayout.Adapters;
using ObsaNex.Core;
using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.Dialogs;
using ObsaNex.file.agi;
using System;
using System.Collections.Generic;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.Adapter
{
	public class AgiListViewAdapter : BaseSwipeAdapter
	{
		private readonly FeatureListActivity context;
		private List<agiEntity> _items;

		public AgiListViewAdapter(FeatureListActivity context, List<agiEntity> items)
		{
			this.context = context;
			_items = items;
		}

		public override int Count => _items.Count;

		public override int GetSwipeLayoutResourceId(int position)
		{
			return Resource.Id.sample;
		}

		public override View GenerateView(int position, ViewGroup parent)
		{
			var v = LayoutInflater.From(context).Inflate(Resource.Layout.row_featurelist, null);
			// Handlers are attached only once per view. Each reads the position from Tag when
			// clicked rather than using the position argument, which would be stale once the view
			// is recycled.
			v.FindViewById(Resource.Id.tvRowAGIselect).Click += (sender, e) =>
			{
				var p = (int)v.Tag;
				AgiSelect(p);
			};

			v.FindViewById(Resource.Id.tvRowAGIEdit).Click += (sender, e) =>
			{
				var p = (int)v.Tag;
				AgiEdit(p);
			};

			v.FindViewById(Resource.Id.tvRowAGIDelete).Click += (sender, e) =>
			{
				var p = (int)v.Tag;
				AgiDelete(p);
			};

			v.FindViewById(Resource.Id.tvRowAGIDuplicate).Click += (sender, e) =>
			{
				var p = (int)v.Tag;
				context.DuplicateLine(_items[p]);
			};

			return v;
		}

		public override void FillValues(int position, View convertView)
		{
			// Must be set on every bind, because the handlers wired in GenerateView read it.
			convertView.Tag = position;
			agiEntity ae = _items[position];
			switch (ae.type)
			{
				case GsiShapeType.ARC:
					convertView.FindViewById<ImageView>(Resource.Id.imageViewIconRow).SetImageResource(Resource.Drawable.ic_timeline);
					break;
				case GsiShapeType.POINT:
					convertView.FindViewById<ImageView>(Resource.Id.imageViewIconRow).SetImageResource(Resource.Drawable.ic_point);
					break;
				case GsiShapeType.POLYGON:
					convertView.FindViewById<ImageView>(Resource.Id.imageViewIconRow).SetImageResource(Resource.Drawable.ic_draw);
					break;
			}
			// Only a line can be duplicated sideways.
			convertView.FindViewById(Resource.Id.tvRowAGIDuplicate).Visibility = ae.type == GsiShapeType.ARC ? ViewStates.Visible : ViewStates.Gone;
			String def = ProjectControler.GetFeatureDefaultVal4ListViews(ae);
			// Names are numbered from 1, so the first row passes 1.
			var name = ProjectControler.GetFeatureName4ListViews(ae, position + 1);
			Color color = ProjectControler.GetFeatureColor4ListViews(ae);
			var tvType = convertView.FindViewById<TextView>(Resource.Id.tvRowAGItype);
			var tvCoord = convertView.FindViewById<TextView>(Resource.Id.tvRowAGIcoord);
			var tvName = convertView.FindViewById<TextView>(Resource.Id.tvRowAGInom);
			// With name "Pole 3" and default "Oak" the text is "Pole 3 - Oak"; with an empty or
			// null default it is just the name.
			tvType.Text = name + (!string.IsNullOrEmpty(def) ? " - " + def : "");
			// Only points show coordinates; lines leave the coordinate text empty.
			if (ae.type == GsiShapeType.POINT)
			{
				// When no projection is returned, the stored values of the vertex average are
				// shown unchanged.
				var prj = ProjectionManager.GetProjectionFromWGS84(MapActivity.TheMap.UserBackgroundProjection);
				double x, y;
				string z;
				if (prj == null)
				{
					x = ae.objGeo.MoyenneDesSommets.x;
					y = ae.objGeo.MoyenneDesSommets.y;
				}
				else
				{
					var p = prj.ConvertToExternalProjection(ae.objGeo.MoyenneDesSommets.x, ae.objGeo.MoyenneDesSommets.y);
					x = p.X;
					y = p.Y;
				}

				// Height comes from the altitude grid when it is active; otherwise the stored
				// z_hae value is shown.
				if (MapActivity.TheMap.GrilleAltitude.IsActive())
					z = ae.objGeo.MoyenneDesSommets.getMSL(MapActivity.TheMap.GrilleAltitude,
						ProjectionManager.ProjectionStyleWgs84).ToString("n3");
				else
					z = ae.objGeo.MoyenneDesSommets.z_hae.ToString("n3");

				// With "n3", 1234.5 prints as 1,234.500 in an English culture; the separators
				// follow the current culture.
				tvCoord.Text = "x=" + x.ToString("n3") + " | y=" + y.ToString("n3") + " | z=" + z;
			}
			else
			{
				// A surface shows its area in the unit of the settings.
				tvCoord.Text = ae.type == GsiShapeType.POLYGON ? MapActivity.TheMap.AreaText(ae) : "";
			}
			tvType.SetTextColor(color);
			tvName.Text = name;
			tvName.SetTextColor(color);
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		private async void AgiDelete(int pos)
		{
			var sd = new Show_Dialog(context);
			var result = await sd.ShowDialog("ObsaNex", context.GetString(Resource.String.q_delete), false,
				false, Show_Dialog.MessageResult.OK,
				"", Show_Dialog.MessageResult.CANCEL, "", Show_Dialog.MessageResult.NONE, "",
				Android.Resource.Attribute.AlertDialogIcon, 0);
			if (result == Show_Dialog.MessageResult.OK)
			{
				// Marked before removal so that a later select reports "2".
				context.modif = true;
				var ae = _items[pos];
				// The entity leaves both the project's list and this adapter's list before the
				// view refreshes, and the activity is told last.
				ProjectControler.Entities.Remove(ae);
				_items.RemoveAt(pos);
				NotifyDataSetChanged();
				context.FeatureRemoved();
			}
		}

		private void AgiEdit(int pos)
		{
			// Set before editing, so a later select reports "2" whether or not the edit changes
			// anything.
			context.modif = true;
			var ae = _items[pos];
			context.EditFeature(ae);
		}

		private void AgiSelect(int pos)
		{
			var returnIntent = new Intent();
			// The extra is "2" when context.modif was set by an edit or delete, else "1".
			returnIntent.PutExtra("Select", context.modif ? "2" : "1");
			context.SetResult(Result.Ok, returnIntent);
			MapActivity.TheMap.AndroidMap.CenterAt(MapActivity.TheMap.GetFeatureFromAE(_items[pos]));
			// After centering, a tap is simulated at the shape's center point. OnBackPressed then
			// closes the list screen, carrying the result set above.
			MapActivity.TheMap.AndroidMapOnSingleTap(MapActivity.TheMap.GetFeatureFromAE(_items[pos]).GetShape().GetCenterPoint(), false);
			context.OnBackPressed();
		}
	}
}
