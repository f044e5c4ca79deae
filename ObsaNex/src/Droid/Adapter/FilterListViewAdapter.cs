/*
 * Lists the filters of a layer class as swipeable rows, each showing the attribute name and a
 * summary of its condition worded by attribute type. The adapter holds the caller's list object
 * itself, so removing a row also removes that filter from the list the LayerFilterClassActivity
 * passed in. The delete handler reads the row's position from the view's Tag, which FillValues
 * sets on every bind.
 */
using Android.Views;
using Android.Widget;
using AndroidSwipeLayout.Adapters;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.Dialogs;
using ObsaNex.file.fdi;
using System;
using System.Collections.Generic;

namespace ObsaNex.Droid.Adapter
{
	public class FilterListViewAdapter : BaseSwipeAdapter
	{
		private readonly LayerFilterClassActivity context;
		private List<fdiFilter> _items;

		public FilterListViewAdapter(LayerFilterClassActivity context, List<fdiFilter> items)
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
			var v = LayoutInflater.From(context).Inflate(Resource.Layout.row_filtertext, null);
			// Wired once per view. The position is read from Tag when clicked, so a recycled row
			// removes the filter it now shows.
			v.FindViewById(Resource.Id.tvRowDelFilter).Click += (sender, e) =>
			{
				var p = (int)v.Tag;
				FilterRemove(p);
			};

			return v;
		}

		public override void FillValues(int position, View convertView)
		{
			convertView.Tag = position;
			fdiFilter f = _items[position];
			TextView tx = convertView.FindViewById<TextView>(Resource.Id.tvRowDelFilter);
			tx.Tag = position;
			var text1 = convertView.FindViewById<TextView>(Resource.Id.tvRowAGItype);
			var text2 = convertView.FindViewById<TextView>(Resource.Id.tvRowAGIcoord);

			text1.Text = f.fdiAttribute.Name;
			// Rebuilt on each bind from localized strings. It maps each comparison to its label
			// for the text, number and date cases.
			Dictionary<Comparaison, string> Tlogique = new Dictionary<Comparaison, string>
			{
				 {Comparaison.Egal, context.GetString(Resource.String.egal)}
				,{Comparaison.Different, context.GetString(Resource.String.different)}
				,{Comparaison.Contient, context.GetString(Resource.String.contient)}
				,{Comparaison.NeContientPas, context.GetString(Resource.String.neContientPas)}
				,{Comparaison.Superieur, context.GetString(Resource.String.superieur)}
				,{Comparaison.Inferieur, context.GetString(Resource.String.inferieur)}
				,{Comparaison.SuperieurEgal, context.GetString(Resource.String.supegal)}
				,{Comparaison.InferieurEgal, context.GetString(Resource.String.infegal)}
				,{Comparaison.EntreXetY, context.GetString(Resource.String.entreeZ)}
			};

			switch (f.fdiAttribute.getType())
			{
				case AttribType.Texte:
					text2.Text = Tlogique[f.Comparaison] + " : " + f.MatchingText;
					break;
				case AttribType.Numerique:
					// A range uses the format string with X and Y instead of a label, so X=2 and
					// Y=5 fill its first and second placeholders.
					if (f.Comparaison == Comparaison.EntreXetY)
						text2.Text = string.Format(context.GetString(Resource.String.entreevirX), f.X, f.Y);
					else
						text2.Text = Tlogique[f.Comparaison] + " : " + f.X.ToString();
					break;
				case AttribType.Menu:
					text2.Text = context.GetString(Resource.String.menutext) + " " + f.MatchingText;
					break;
				case AttribType.Fichier:
					// File attributes show only the Checked flag, as True or False.
					text2.Text = context.GetString(Resource.String.fichiertext) + " " + f.Checked.ToString();
					break;
				case AttribType.Date:
					text2.Text = Tlogique[f.Comparaison] + " : " + f.date.ToString();
					break;
			}
		}


		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		private void FilterRemove(int pos)
		{
			// Removing shifts later positions down by one. NotifyDataSetChanged rebinds the rows
			// so every Tag is updated, and CloseAllItems shuts any row left swiped open.
			_items.RemoveAt(pos);
			NotifyDataSetChanged();
			CloseAllItems();
		}
	}
}
