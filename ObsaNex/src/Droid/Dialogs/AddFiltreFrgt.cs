/*
 * Builds a dialog that lets the user pick one attribute of a FilteredLayer, shows a comparison
 * spinner and a value editor suited to that attribute's type, and appends an fdiFilter to the
 * layer's AgiFilters when the add button is pressed. OnCreateView fills the comparison label lists
 * and the attribute spinner, then wires the handlers. Each selection runs SpinnerOnItemSelected,
 * which sets the shared fdiAttribute field and replaces the children of _layout. OnClick reads
 * those children by position and maps the chosen spinner index through the matching Comparaison
 * list. It then casts Activity to LayerFilterClassActivity to refresh it and dismisses the dialog,
 * so the dialog needs that activity as its host.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using ObsaNex.@file.fdi;
using ObsaNex.Droid.Activities;
using ThinkGeo.MapSuite.Layers;

namespace ObsaNex.Droid.Dialogs
{
    /// <summary>
    /// Dialog that adds one attribute filter to a layer. Attributes come from the project class
    /// when the layer has one, otherwise from the shapefile's DBF columns. The input row is rebuilt
    /// each time the selected attribute changes.
    /// </summary>
    internal class AddFiltreFrgt : DialogFragment
    {
        /// <summary>
        /// Set only by the constructor and the only target of new filters. Its AgiLayer class takes
        /// priority over ShpLayer both when listing attributes and when handling a selection, so
        /// both methods walk the same source.
        /// </summary>
        private readonly FilteredLayer _filteredLayer;
        /// <summary>
        /// Null until an attribute is selected, and reset to null for unsupported shapefile
        /// columns. For shapefile columns it holds an attribute built on the spot rather than one
        /// taken from a class.
        /// </summary>
        private fdiAttribute fdiAttribute;
        /// <summary>
        /// Holds the editor row whose child order OnClick depends on. Only SpinnerOnItemSelected
        /// changes its children.
        /// </summary>
        private LinearLayout _layout;
        private Spinner _spinner;
        /// <summary>
        /// The value editor currently shown, or null. It is used only to decide whether the layout
        /// must be cleared before the next row is added.
        /// </summary>
        private View _currentView;

        /// <summary>
        /// Each label list and its Comparaison list are parallel. OnClick indexes the Comparaison
        /// list with the spinner position, so entries must be added in the same order.
        /// </summary>
        private readonly List<string> TextAdapterList = new List<string>();
        private readonly List<Comparaison> TextComparaisonList = new List<Comparaison>();

        private readonly List<string> NumeriqueAdapterList = new List<string>();
        /// <summary>
        /// "Between" is the last entry. The visibility handlers find its position with FindIndex
        /// instead of a fixed number, so they still match if entries are reordered in both lists
        /// together.
        /// </summary>
        private readonly List<Comparaison> NumeriqueComparaisonList = new List<Comparaison>();

        private readonly List<string> DateAdapterList = new List<string>();
        /// <summary>
        /// Dates offer only strict before and after comparisons, with no equality option.
        /// </summary>
        private readonly List<Comparaison> DateComparaisonList = new List<Comparaison>();

        /// <summary>
        /// Only the layer is stored here. Every other field stays empty until the view is created
        /// and an attribute is selected.
        /// </summary>
        public AddFiltreFrgt(FilteredLayer filteredLayer)
        {
            _filteredLayer = filteredLayer;
        }

        /// <summary>
        /// The result of base.OnCreateView is discarded. The freshly inflated layout is returned
        /// instead.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The label lists are filled here on every view creation. If the view is recreated,
            // duplicates are appended to both lists in step.
            base.OnCreateView(inflater, container, savedInstanceState);

            TextAdapterList.Add(GetString(Resource.String.Attrib_Func_Equals));
            TextAdapterList.Add(GetString(Resource.String.Attrib_Func_Different));
            TextAdapterList.Add(GetString(Resource.String.Attrib_Func_Contains));
            TextAdapterList.Add(GetString(Resource.String.Attrib_Func_DoesntContain));
            // Positions map in order, so choosing the third label, "contains", gives
            // SelectedItemPosition 2, and TextComparaisonList[2] is Contient.
            TextComparaisonList.Add(Comparaison.Egal);
            TextComparaisonList.Add(Comparaison.Different);
            TextComparaisonList.Add(Comparaison.Contient);
            TextComparaisonList.Add(Comparaison.NeContientPas);

            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_Equals));
            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_Different));
            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_SuperiorStrict));
            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_InferiorStrict));
            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_SuperiorEqual));
            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_InferiorEqual));
            NumeriqueAdapterList.Add(GetString(Resource.String.Attrib_Func_Between));
            NumeriqueComparaisonList.Add(Comparaison.Egal);
            NumeriqueComparaisonList.Add(Comparaison.Different);
            NumeriqueComparaisonList.Add(Comparaison.Superieur);
            NumeriqueComparaisonList.Add(Comparaison.Inferieur);
            NumeriqueComparaisonList.Add(Comparaison.SuperieurEgal);
            NumeriqueComparaisonList.Add(Comparaison.InferieurEgal);
            NumeriqueComparaisonList.Add(Comparaison.EntreXetY);

            DateAdapterList.Add(GetString(Resource.String.Attrib_Func_SuperiorStrict));
            DateAdapterList.Add(GetString(Resource.String.Attrib_Func_InferiorStrict));
            DateComparaisonList.Add(Comparaison.Superieur);
            DateComparaisonList.Add(Comparaison.Inferieur);

            // Inflated with no parent, so the dialog frame becomes the container of this layout.
            var view = inflater.Inflate(Resource.Layout.AddFilterLayout, null);

            _spinner = view.FindViewById<Spinner>(Resource.Id.spinnerAttrib);
            // The non-generic adapter starts empty and is filled from one of two sources. If the
            // layer has neither a class nor a shapefile, the spinner stays empty, no attribute can
            // be chosen, and fdiAttribute stays null.
            var lstAdapter = new ArrayAdapter(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerItem);
            lstAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            if (_filteredLayer.AgiLayer?.agiClass != null)
            {
                foreach (var attrib in _filteredLayer.AgiLayer.agiClass.Attributes)
                {
                    // Only these five attribute types get an editor in SpinnerOnItemSelected.
                    // Listing others would leave the input area empty.
                    if (attrib.getType() == AttribType.Texte ||
                        attrib.getType() == AttribType.Numerique ||
                        attrib.getType() == AttribType.Menu ||
                        attrib.getType() == AttribType.Fichier ||
                        attrib.getType() == AttribType.Date)
                    {
                        lstAdapter.Add(attrib.Name);
                    }
                }
            }
            else if (_filteredLayer.ShpLayer != null)
            {
                // DBF columns are listed with no type check. An unsupported column can be picked,
                // and the selection handler then clears fdiAttribute.
                foreach (var column in _filteredLayer.ShpLayer.FeatureSource.GetColumns())
                {
                    lstAdapter.Add(column.ColumnName);
                }
            }
            _spinner.Adapter = lstAdapter;
            // Android spinners report their initial selection once laid out, so the editor row for
            // the first attribute appears without user action.
            _spinner.ItemSelected += new System.EventHandler<AdapterView.ItemSelectedEventArgs>(SpinnerOnItemSelected);

            _layout = view.FindViewById<LinearLayout>(Resource.Id.LayoutAttriFiltrDial);
            var btnAdd = view.FindViewById<Button>(Resource.Id.btnAddAttriFiltrDial);
            // The add button is the only path that creates a filter and closes the dialog.
            btnAdd.Click += OnClick;

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // RequestFeature must run before base.OnActivityCreated, because the window content
            // gets installed there and the feature can no longer be requested after that.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);
            // Set after the base call, once the dialog window is fully set up.
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
        }

        /// <summary>
        /// OnClick reads inputs by position in _layout. For text, numeric and date, child 0 is the
        /// comparison spinner and child 1 the value. Numeric has a child 2 for the upper bound.
        /// Menu and file have no spinner, so their input is child 0.
        /// </summary>
        private void OnClick(object sender, EventArgs e)
        {
            // A click with no selected attribute skips straight to refresh and dismiss, so the
            // dialog closes without adding anything.
            if (fdiAttribute != null)
            {
                switch (fdiAttribute.getType())
                {
                    case AttribType.Texte:
                        // The text is stored as typed, including an empty string. The comparison
                        // comes from the spinner at child 0.
                        _filteredLayer.AgiFilters.Add(new fdiFilter(fdiAttribute,
                            TextComparaisonList[((AdapterView)_layout.GetChildAt(0)).SelectedItemPosition],
                            ((EditText)_layout.GetChildAt(1)).Text));
                        break;
                    case AttribType.Numerique:
                        // Empty or unparsable numbers become 0 because TryParse's result is
                        // ignored. Parsing uses the current culture. The second bound is read even
                        // when the comparison is not "between".
                        double.TryParse(((EditText)_layout.GetChildAt(1)).Text, out var value1);
                        double.TryParse(((EditText)_layout.GetChildAt(2)).Text, out var value2);
                        _filteredLayer.AgiFilters.Add(new fdiFilter(fdiAttribute,
                            NumeriqueComparaisonList[((AdapterView)_layout.GetChildAt(0)).SelectedItemPosition],
                            value1, value2));
                        break;
                    case AttribType.Menu:
                        // Menu filters always use Egal with whatever text is in the box. Free
                        // typing is allowed, so the text need not be one of the listed items.
                        _filteredLayer.AgiFilters.Add(new fdiFilter(fdiAttribute, Comparaison.Egal, ((EditText)_layout.GetChildAt(0)).Text));
                        break;
                    case AttribType.Fichier:
                        // The checkbox state is stored as a bool. It starts checked when the row
                        // is built.
                        _filteredLayer.AgiFilters.Add(new fdiFilter(fdiAttribute, Comparaison.Egal, ((CheckBox)_layout.GetChildAt(0)).Checked));
                        break;
                    case AttribType.Date:
                        // Child 0 is the before/after spinner and child 1 the picker, matching the
                        // order used when the row is added.
                        var datePicker = (DatePicker)_layout.GetChildAt(1);
                        // DatePicker months are zero-based, hence the +1. A picker showing March
                        // gives Month 2 and a DateTime in month 3. The time part is midnight.
                        _filteredLayer.AgiFilters.Add(new fdiFilter(fdiAttribute,
                            DateComparaisonList[((AdapterView)_layout.GetChildAt(0)).SelectedItemPosition],
                            new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth)));
                        break;
                }
            }

            ((LayerFilterClassActivity)Activity).refresh();

            // Runs after the refresh, so the activity is updated before the dialog goes away.
            Dismiss();
        }

        /// <summary>
        /// Rebuilds the input row for the chosen attribute and sets fdiAttribute, which OnClick
        /// uses to pick the filter type.
        /// </summary>
        private void SpinnerOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The spinner holds names only, so the selection is matched back to attributes by
            // name.
            var selected = (string)((ArrayAdapter)_spinner.Adapter).GetItem(e.Position);

            if (_filteredLayer.AgiLayer?.agiClass != null)
            {
                // The loop does not stop at the first match. If two attributes share a name, the
                // last one sets fdiAttribute and builds the row that stays shown.
                foreach (var att in _filteredLayer.AgiLayer.agiClass.Attributes)
                {
                    if (att.Name == selected)
                    {
                        fdiAttribute = att;

                        View spinnerCom = null, view = null, maxView = null;
                        switch (att.getType())
                        {
                            case AttribType.Texte:
                                spinnerCom = new Spinner(Dialog.Context);
                                // The same dropdown item layout serves both the closed spinner and
                                // its open list.
                                ArrayAdapter<string> adapter1 = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, TextAdapterList);
                                adapter1.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (spinnerCom as Spinner).Adapter = adapter1;
                                // The cast to fdiAttribute_Text below needs every Texte attribute
                                // to be of that type. Its MaxLength limits how many characters can
                                // be typed.
                                view = new EditText(Dialog.Context);
                                (view as EditText).SetSingleLine(true);
                                ((EditText)view).SetFilters(new IInputFilter[] { new InputFilterLengthFilter(((fdiAttribute_Text)att).MaxLength) });
                                break;
                            case AttribType.Numerique:
                                spinnerCom = new Spinner(Dialog.Context);
                                ArrayAdapter<string> adapter2 = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, NumeriqueAdapterList);
                                adapter2.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (spinnerCom as Spinner).Adapter = adapter2;
                                (spinnerCom as Spinner).ItemSelected += (object o, AdapterView.ItemSelectedEventArgs args) => maxView.Visibility = args.Position == NumeriqueComparaisonList.FindIndex(x => x.Equals(Comparaison.EntreXetY)) ? ViewStates.Visible : ViewStates.Gone;

                                view = new EditText(Dialog.Context);
                                (view as EditText).InputType = InputTypes.NumberFlagDecimal | InputTypes.ClassNumber;
                                (view as EditText).Hint = "Min";
                                // Added after the Min field, so it becomes child 2 as OnClick
                                // expects. It is visible until the spinner reports its first
                                // selection, which hides it unless "between" is chosen.
                                maxView = new EditText(Dialog.Context);
                                (maxView as EditText).InputType = InputTypes.NumberFlagDecimal | InputTypes.ClassNumber;
                                (maxView as EditText).Hint = "Max";
                                break;
                            case AttribType.Menu:
                                // No comparison spinner is created for menus, so this box becomes
                                // child 0.
                                view = new Activities.AttributesActivity.InstantAutoCompleteTextView(Dialog.Context);
                                // Index 0 is a placeholder entry, so the suggestion list is one
                                // item longer than the menu items.
                                List<string> list = new List<string> { GetString(Resource.String.alert_filterValueListplaceholder) };
                                foreach (var mI in ((fdiAttribute_Menu)att).Items)
                                    list.Add(mI.Item);
                                ArrayAdapter<string> adapter = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, list);
                                adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (view as AutoCompleteTextView).Adapter = adapter;
                                (view as AutoCompleteTextView).Threshold = 0;
                                (view as AutoCompleteTextView).Hint = GetString(Resource.String.Hint_List);
                                // Each tap clears the current text before opening the dropdown.
                                // The full list is shown again, and any earlier choice is lost.
                                view.Click += (object s, EventArgs args) =>
                                {
                                    (s as AutoCompleteTextView).Text = "";
                                    (s as AutoCompleteTextView).ShowDropDown();
                                };
                                break;
                            case AttribType.Fichier:
                                // Starts checked, so adding without touching it stores true.
                                view = new CheckBox(Dialog.Context);
                                (view as CheckBox).Checked = true;
                                (view as CheckBox).Text = GetString(Resource.String.fichiertext);
                                break;
                            case AttribType.Date:
                                spinnerCom = new Spinner(Dialog.Context);
                                ArrayAdapter<string> adapter3 = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, DateAdapterList);
                                adapter3.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (spinnerCom as Spinner).Adapter = adapter3;
                                // The picker starts on the device's current date.
                                view = new DatePicker(Dialog.Context);
                                break;
                            default: break;
                        }
                        // The previous row is cleared only if one was shown. A type with no editor
                        // leaves the layout empty while fdiAttribute still points to the new
                        // attribute.
                        if (_currentView != null) _layout.RemoveAllViewsInLayout();
                        // Updated even when null. A type with no editor then leaves nothing to
                        // clear on the next selection.
                        _currentView = view;
                        if (_currentView != null)
                        {
                            // This order fixes children 0, 1 and 2 as OnClick reads them. For
                            // menus and files spinnerCom is null, so the editor becomes child 0.
                            if (spinnerCom != null) _layout.AddView(spinnerCom);
                            _layout.AddView(_currentView);
                            if (maxView != null) _layout.AddView(maxView);
                        }
                    }
                }
            }
            else if (_filteredLayer.ShpLayer != null)
            {
                // Columns are matched by name. A new attribute object is built on every selection,
                // even when the same column is picked again.
                foreach (var column in _filteredLayer.ShpLayer.FeatureSource.GetColumns())
                {
                    if (column.ColumnName == selected)
                    {
                        View spinnerCom = null, view = null, maxView = null;
                        // Shapefile columns are mapped by DBF type name onto the editors used for
                        // project attributes. Other types get no editor and no fdiAttribute, so Add
                        // adds no filter.
                        switch (column.TypeName)
                        {
                            case "Character":
                                // The text attribute built here has no maximum length, so unlike
                                // the project case no length filter is applied.
                                fdiAttribute = new fdiAttribute_Text() { Name = column.ColumnName };
                                spinnerCom = new Spinner(Dialog.Context);
                                var adapterText = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, TextAdapterList);
                                adapterText.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (spinnerCom as Spinner).Adapter = adapterText;
                                view = new EditText(Dialog.Context);
                                (view as EditText).SetSingleLine(true);
                                break;
                            case "Numeric":
                            case "Float":
                                // Both DBF numeric type names share the numeric editor and its
                                // seven comparisons.
                                fdiAttribute = new fdiAttribute_Numeric() { Name = column.ColumnName };
                                spinnerCom = new Spinner(Dialog.Context);
                                var adapterNum = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, NumeriqueAdapterList);
                                adapterNum.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (spinnerCom as Spinner).Adapter = adapterNum;
                                (spinnerCom as Spinner).ItemSelected += (object o, AdapterView.ItemSelectedEventArgs args) => maxView.Visibility = args.Position == NumeriqueComparaisonList.FindIndex(x => x.Equals(Comparaison.EntreXetY)) ? ViewStates.Visible : ViewStates.Gone;

                                view = new EditText(Dialog.Context);
                                (view as EditText).InputType = InputTypes.NumberFlagDecimal | InputTypes.ClassNumber;
                                (view as EditText).Hint = "Min";
                                maxView = new EditText(Dialog.Context);
                                (maxView as EditText).InputType = InputTypes.NumberFlagDecimal | InputTypes.ClassNumber;
                                (maxView as EditText).Hint = "Max";
                                break;
                            case "Date":
                                fdiAttribute = new fdiAttribute_Date("") { Name = column.ColumnName };
                                // Dates from shapefiles get the same two-choice spinner and picker
                                // layout, so OnClick reads them the same way as project dates.
                                spinnerCom = new Spinner(Dialog.Context);
                                var adapterDate = new ArrayAdapter<string>(Dialog.Context, global::Android.Resource.Layout.SimpleSpinnerDropDownItem, DateAdapterList);
                                adapterDate.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                (spinnerCom as Spinner).Adapter = adapterDate;
                                view = new DatePicker(Dialog.Context);
                                break;
                            default:
                                fdiAttribute = null;
                                break;
                        }
                        // Same replacement step as for project attributes. After an unsupported
                        // column, both the layout and _currentView end up empty.
                        if (_currentView != null) _layout.RemoveAllViewsInLayout();
                        _currentView = view;
                        if (_currentView != null)
                        {
                            if (spinnerCom != null) _layout.AddView(spinnerCom);
                            _layout.AddView(_currentView);
                            if (maxView != null) _layout.AddView(maxView);
                        }
                    }
                }
            }
        }
    }
}
