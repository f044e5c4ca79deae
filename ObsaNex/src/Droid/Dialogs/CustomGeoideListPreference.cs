/*
 * Provides a preference whose dialog holds an auto-complete field listing geoid names, and stores
 * the value that matches the chosen name. OnCreateDialogView fills the list from Global's parallel
 * name and value lists and shows the current setting. OnDialogClosed maps the chosen name back to
 * its value and persists it when the change listener accepts it. The item-click and dismiss
 * handlers share the dismiss flag, so the drop-down reopens after any close not caused by a pick.
 * A click on the field clears it and opens the list.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ObsaNex.Droid.Activities;

namespace ObsaNex.Droid.Dialogs
{
    public class CustomGeoideListPreference : Android.Preferences.DialogPreference
    {
        /// <summary>
        /// Read again in OnDialogClosed, so the dialog view must have been created before the
        /// dialog closes.
        /// </summary>
        ObsaNex.Droid.Activities.AttributesActivity.InstantAutoCompleteTextView autocomplete;
        Context _context;
        /// <summary>
        /// Copies taken each time the dialog view is made; a name and its value share the same
        /// index in the two arrays.
        /// </summary>
        string[] arrayGeoidesName;
        string[] arrayGeoidesValue;
        bool dismiss = true;

        public CustomGeoideListPreference(Context context, IAttributeSet attSet) : base(context, attSet)
        {
            this._context = context;
        }

        public static void hideSoftKeyboard(Android.Views.View v)
        {
            InputMethodManager imm = (InputMethodManager)v.Context.GetSystemService(Context.InputMethodService);
            // NotAlways leaves the keyboard up if it was forced open explicitly.
            imm.HideSoftInputFromWindow(v.ApplicationWindowToken, HideSoftInputFlags.NotAlways);
        }

        protected override Android.Views.View OnCreateDialogView()
        {
            try
            {
                LayoutInflater inflater = LayoutInflater.From(Context);
                Android.Views.View view = inflater.Inflate(Resource.Layout.customprojectionlistpreference_layout, null);
                autocomplete = view.FindViewById<ObsaNex.Droid.Activities.AttributesActivity.InstantAutoCompleteTextView>(Resource.Id.auto);
                // Names are shown, values are stored; both lists are parallel in Global.
                arrayGeoidesName = Global.geoidesName.ToArray();
                arrayGeoidesValue = Global.geoidesValue.ToArray();

                ObsaNex.Droid.Activities.WMSLayerActivity.AutoAdapter adapter = new ObsaNex.Droid.Activities.WMSLayerActivity.AutoAdapter(Context, Resource.Layout.autolistitem, arrayGeoidesName);
                adapter.SetDropDownViewResource(Resource.Layout.autolistitem);
                autocomplete.Adapter = adapter;
                autocomplete.Threshold = 0;
                autocomplete.ItemClick += OnItemClick;
                autocomplete.Dismiss += onDismiss;
                autocomplete.Click += OnClick;
                // The drop-down is capped at 500 pixels high and scrolls beyond that.
                autocomplete.DropDownHeight = 500;

                // Shows the name of the stored geoid, or the stored value when it has no name.
                int i = arrayGeoidesValue.ToList().IndexOf(Global.getSetting_Geoide());
                autocomplete.Text = i < 0 ? Global.getSetting_Geoide() : arrayGeoidesName[i];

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
                // Only text that exactly matches a listed name is saved; typed text that matches
                // no name leaves the setting unchanged.
                if (arrayGeoidesName.Contains(autocomplete.Text))
                {
                    string newValue = "";
                    string t = autocomplete.Text;
                    int i = arrayGeoidesName.ToList().IndexOf(t);
                    if (i < 0)
                    { //pas de géoide
                        newValue = t;
                    }
                    else
                    {
                        // Picks the value at the name's index, e.g. the third name stores the
                        // third value.
                        newValue = arrayGeoidesValue.ElementAt(i);
                    }
                    // CallChangeListener lets a registered listener veto the value before it is
                    // written.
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
        /// The drop-down closes both after a pick and on other dismissals; a pick clears the flag
        /// and each dismissal sets it again, so that only a dismissal not caused by a pick reopens
        /// the list and hides the keyboard.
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

        /// <summary>
        /// Clears the field and opens the drop-down, so a new choice starts from empty text.
        /// </summary>
        void OnClick(object sender, EventArgs e)
        {
            (sender as AutoCompleteTextView).Text = "";
            (sender as AutoCompleteTextView).ShowDropDown();
        }
    }
}
