/*
 * Dialog asking for a single text value. It shows a title, a subtitle and a field prefilled with
 * the initial value. On OK it passes the field's current text to onOk subscribers, then closes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ObsaNex.Droid.Dialogs
{
    public class SimpleInputEventArgs : EventArgs
    {
        public string Text { get; set; }
    }

    /// <summary>
    ///   Dialog 文字輸入視窗
    /// </summary>
    public class SimpleInputFrgt : DialogFragment
    {
        private readonly string _initialValue;
        private readonly string _subTitle;
        private readonly string _title;
        private View view;

        public SimpleInputFrgt(string title, string subTitle, string initialValue)
        {
            _title = title;
            _subTitle = subTitle;
            _initialValue = initialValue;
        }

        public event DialogEventHandler onOk;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);

            view = inflater.Inflate(Resource.Layout.input, container);
            Dialog.SetTitle(_title);
            view.FindViewById<TextView>(Resource.Id.InputFrgtSubTitle).Text = _subTitle;
            // Prefills the field from the constructor value each time this view is created.
            view.FindViewById<TextView>(Resource.Id.InputFrgtInputValue).Text = _initialValue;

            view.FindViewById<Button>(Resource.Id.DialogShowBtnOk).Click += onBtnOk_Click;

            return view;
        }


        /// <summary>
        ///   <para>Method to execute when the Ok button is click.</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onBtnOk_Click(object sender, EventArgs e)
        {
            // The text is read at click time, so subscribers get whatever the field holds then,
            // edited or not. Dismiss runs only after they return.
            onOk?.Invoke(this, new SimpleInputEventArgs() { Text = view.FindViewById<TextView>(Resource.Id.InputFrgtInputValue).Text });

            Dismiss();
        }

        public delegate void DialogEventHandler(object sender, SimpleInputEventArgs args);
    }
}
