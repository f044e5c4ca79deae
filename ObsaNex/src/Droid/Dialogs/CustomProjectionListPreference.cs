/*
 * Provides a preference whose dialog lets the user choose a projection from an auto-complete list
 * and stores that projection in serialized form. OnCreateDialogView builds a map from each
 * projection's display text to its serialized text, fills the list with the display texts and
 * shows the current setting. OnDialogClosed looks the entered text up in that map and persists the
 * serialized value when the change listener accepts it. Touching the field clears it and opens the
 * list. The item-click and dismiss handlers share a flag, so only dismissals not caused by a pick
 * reopen the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ObsaNex.Core.Projection;
using ObsaNex.Droid.Activities;

namespace ObsaNex.Droid.Dialogs
{
    public class CustomProjectionListPreference : Android.Preferences.DialogPreference
    {
        ObsaNex.Droid.Activities.AttributesActivity.InstantAutoCompleteTextView autocomplete;
        /// <summary>
        /// Maps display text to serialized projection; it is rebuilt each time the dialog view is
        /// created and read in OnDialogClosed.
        /// </summary>
        IDictionary<string, string> dico;
        bool dismiss = true;

        public CustomProjectionListPreference(Context context, IAttributeSet attSet) : base(context, attSet)
        {
        }

        public static void hideSoftKeyboard(View v)
        {
            InputMethodManager imm = (InputMethodManager)v.Context.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(v.ApplicationWindowToken, HideSoftInputFlags.NotAlways);
        }

        protected override View OnCreateDialogView()
        {
            try
            {
                LayoutInflater inflater = LayoutInflater.From(Context);
                View view = inflater.Inflate(Resource.Layout.customprojectionlistpreference_layout, null);
                autocomplete = view.FindViewById<ObsaNex.Droid.Activities.AttributesActivity.InstantAutoCompleteTextView>(Resource.Id.auto);
                dico = new Dictionary<string, string>();
                //récupérer les projections
                foreach (TELTEREXProjectionStyle projection in ProjectionManager.Projections)
                {
                    // When several projections share a display text, only the first is kept, so
                    // each name maps to a single serialized value.
                    if (!dico.ContainsKey(projection.ToString()))
                    {
                        dico.Add(projection.ToString(), projection.Serialize());
                    }
                }
                // The list items come from the keys, so only names present in dico can be shown
                // and picked.
                string[] items = dico.Keys.ToArray(); ;
                
                ObsaNex.Droid.Activities.WMSLayerActivity.AutoAdapter adapter = new ObsaNex.Droid.Activities.WMSLayerActivity.AutoAdapter(Context, Resource.Layout.autolistitem, items);
                adapter.SetDropDownViewResource(Resource.Layout.autolistitem);
                autocomplete.Adapter = adapter;
                autocomplete.Threshold = 0;
                autocomplete.ItemClick += OnItemClick;
                autocomplete.Dismiss += onDismiss;
                // Runs on every touch event, including down and up, clearing the text and
                // reopening the list; Handled=false lets the field still take focus and place the
                // cursor.
                autocomplete.Touch +=  delegate (object sender, View.TouchEventArgs args)
                {
                    (sender as AutoCompleteTextView).Text = "";
                    (sender as AutoCompleteTextView).ShowDropDown();
                    args.Handled=false;
                };
                autocomplete.DropDownHeight = 500;

                //récupérer la configuration de projection
                autocomplete.Text = Global.getSetting_Projection().ToString();

                LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                autocomplete.LayoutParameters = param;
                return view;
            }
            catch (Exception ex)
            {
                // On any failure the error text is shown in a toast, and null is returned in place
                // of a view.
                Toast.MakeText(this.Context, ex.Message + "\n" + ex.StackTrace, ToastLength.Long).Show();
            }
            return null;
        }

        protected override void OnDialogClosed(bool positiveResult)
        {
            base.OnDialogClosed(positiveResult);

            if (positiveResult)
            {
                // Text that is not a key, whether typed freely or a projection absent from the
                // list, is ignored and the setting stays as it was.
                if (dico.ContainsKey(autocomplete.Text))
                {
                    string newValue = dico[autocomplete.Text];
                    if (CallChangeListener(newValue))
                    {
                        PersistString(newValue);
                    }
                }
            }
        }

        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Marks the dismissal that follows as caused by a pick, so onDismiss does not reopen
            // the list.
            dismiss = false;
        }

        /// <summary>
        /// Pick-triggered dismissals set the flag to false first; it is then set back to true, so
        /// only other dismissals reopen the list.
        /// </summary>
        void onDismiss(object sender, EventArgs e)
        {
            if (dismiss)
            {
                autocomplete.ShowDropDown();
                hideSoftKeyboard(autocomplete);
            }

            dismiss = true;
        }

        void OnClick(object sender, EventArgs e)
        {
            (sender as AutoCompleteTextView).Text = "";
            (sender as AutoCompleteTextView).ShowDropDown();
        }
    }
}
