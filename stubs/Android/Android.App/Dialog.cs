// Stands in for Android.App.Dialog, AlertDialog (+Builder) and ProgressDialog (Mono.Android). Show() prints
// `dialog: <title> | <message> | <buttons>` and makes the dialog the front one; the host's `button` presses its buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; Window = new Window(t => Title = t); }

        public Context Context { get; }
        public Window Window { get; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        public View ContentView { get; private set; }
        internal DialogFragment Fragment;
        internal bool Cancelable = true;

        public event EventHandler DismissEvent;

        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetContentView(View view) => ContentView = view;

        /// <summary>The text after `dialog: `.</summary>
        internal virtual string Describe() => Title + " | " + MessageText + " | " + string.Join(", ", ButtonTexts());

        internal virtual string MessageText => "";

        internal virtual IEnumerable<string> ButtonTexts() => Enumerable.Empty<string>();

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Host.ShowDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Host.DismissDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            Fragment?.Dismissed();
        }

        public virtual void Cancel()
        {
            Fragment?.OnCancel(this);
            Dismiss();
        }

        /// <summary>
        /// Hide here dismisses the dialog, so DismissEvent fires and any DialogFragment that owns
        /// it is removed. Android's Hide only makes the window invisible and leaves the dialog
        /// live.
        /// </summary>
        public void Hide() => Dismiss();
    }

    public partial class AlertDialog : Dialog
    {
        internal readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons =
            new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();
        internal string Message;
        internal string[] Items;
        internal int CheckedItem = -1;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal bool SingleChoice;

        protected AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;

        internal override string MessageText =>
            (Message ?? "") + (Items == null ? "" : (Message == null ? "" : " ") + "[" + string.Join(", ", Items.Select((t, i) => (i == CheckedItem ? "*" : "") + t)) + "]");

        internal override IEnumerable<string> ButtonTexts() =>
            new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral }
                .Where(Buttons.ContainsKey).Select(b => b.ToString().ToLowerInvariant() + "=" + Buttons[b].Text);

        /// <summary>Presses a button as the user would: its handler runs, then the dialog closes.</summary>
        public bool PressButton(DialogButtonType which)
        {
            if (!Buttons.TryGetValue(which, out var b)) return false;
            b.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
            return true;
        }

        /// <summary>Picks a list item as the user would (a single-choice list stays open).</summary>
        public bool PickItem(int position)
        {
            if (Items == null || position < 0 || position >= Items.Length) return false;
            CheckedItem = position;
            ItemHandler?.Invoke(this, new DialogClickEventArgs(position));
            if (!SingleChoice) Dismiss();
            return true;
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            static string S(int id) => Host.Resources.GetString(id);

            public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) { _dialog.SetTitle(S(titleId)); return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetMessage(int messageId) { _dialog.Message = S(messageId); return this; }
            /// <summary>
            /// Both icon setters ignore their argument and nothing is shown for them. Android shows
            /// the icon beside the title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetIconAttribute(int attrId) => this;
            internal View View { set => _dialog.SetContentView(value); }

            public Builder SetCancelable(bool cancelable) { _dialog.Cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons[DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons[DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons[DialogButtonType.Neutral] = (text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(S(textId), handler);

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items; _dialog.CheckedItem = checkedItem; _dialog.ItemHandler = handler; _dialog.SingleChoice = true;
                return this;
            }

            /// <summary>
            /// Create returns the one dialog this builder keeps filling, so setters called after
            /// Create change that dialog, and a second Create or Show gives the same instance.
            /// Android builds a new AlertDialog on each call.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    public partial class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        /// <summary>
        /// The indeterminate flag is ignored and no progress indicator is shown; only the title and
        /// message reach the printed line. Android shows a spinner for such a dialog.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var d = new ProgressDialog(context);
            d.SetTitle(title);
            d.SetMessage(message);
            d.Show();
            return d;
        }

    }

}
