/*
 * Wraps AlertDialog.Builder so that code can await the user's choice: each button shown completes
 * one TaskCompletionSource with its own MessageResult. Button labels come from the text given or,
 * when that is empty, from Label.
 */
using System.Threading.Tasks;
using Android.App;

namespace ObsaNex.Droid.Dialogs
{
    /// <summary>
    /// Alert dialog whose answer can be awaited: the task ends with the result of the button
    /// pressed. A button whose result is NONE is not shown; an empty text shows the result's
    /// default label.
    /// </summary>
    public class Show_Dialog
    {
        /// <summary>
        /// The results a button can give; NONE also means "do not show this button" in ShowDialog.
        /// </summary>
        public enum MessageResult
        {
            NONE,
            OK,
            CANCEL,
            ABORT,
            RETRY,
            IGNORE,
            YES,
            NO
        }

        private readonly Activity _context;

        public Show_Dialog(Activity activity)
        {
            _context = activity;
        }

        public Task<MessageResult> ShowDialog(string title, string message, bool setCancelable = false, bool setInverseBackgroundForced = false,
            MessageResult positiveButton = MessageResult.OK, string positiveButtonText = "",
            MessageResult negativeButton = MessageResult.NONE, string negativeButtonText = "",
            MessageResult neutralButton = MessageResult.NONE, string neutralButtonText = "",
            int iconAttribute = Android.Resource.Attribute.AlertDialogIcon, int iconResource = 0)
        {
            var tcs = new TaskCompletionSource<MessageResult>();
            var builder = new AlertDialog.Builder(_context);
            // A non-zero iconResource takes precedence over iconAttribute; by default the
            // platform's alert icon attribute is used.
            if (iconResource != 0)
            {
                builder.SetIcon(iconResource);
            }
            else
            {
                builder.SetIconAttribute(iconAttribute);
            }
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetCancelable(setCancelable);
            if (positiveButton != MessageResult.NONE)
            {
                // Each lambda captures its own MessageResult, so negativeButton = NO makes that
                // button complete the task with NO. TrySetResult means only the first completion
                // counts.
                builder.SetPositiveButton(Label(positiveButton, positiveButtonText), (s, e) => tcs.TrySetResult(positiveButton));
            }
            if (negativeButton != MessageResult.NONE)
            {
                builder.SetNegativeButton(Label(negativeButton, negativeButtonText), (s, e) => tcs.TrySetResult(negativeButton));
            }
            if (neutralButton != MessageResult.NONE)
            {
                builder.SetNeutralButton(Label(neutralButton, neutralButtonText), (s, e) => tcs.TrySetResult(neutralButton));
            }
            builder.Show();
            // Returned before any click; the task completes when a button's click listener runs.
            return tcs.Task;
        }

        private string Label(MessageResult result, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            switch (result)
            {
                case MessageResult.OK:
                    return _context.GetString(Resource.String.ok);
                case MessageResult.CANCEL:
                    return _context.GetString(Resource.String.cancel);
                default:
                    // Only OK and CANCEL have localized strings; YES with no text shows the enum
                    // name "YES".
                    return result.ToString();
            }
        }
    }
}
