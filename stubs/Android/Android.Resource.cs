// Stands in for Android.Resource (Mono.Android): the framework's resource ids the app names, and the built-in
// list-row layouts (a TextView with id text1).
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int AlertDialogIcon = 16843605;
        }

        public partial class Id
        {
            public const int Home = 16908332;
            public const int List = 16908298;
            public const int Text1 = 16908308;
            public const int Content = 16908290;
            public const int Edit = 16908291;
        }

        public partial class String
        {
            public const int Ok = 17039370;
            public const int Cancel = 17039360;
        }

        public partial class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItemChecked = 17367045;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;

            internal static View Make(Context context, int id)
            {
                switch (id)
                {
                    case SimpleListItemChecked:
                        return new CheckedTextView(context) { Id = Id.Text1 };
                    case SimpleListItem1:
                    case SimpleSpinnerItem:
                    case SimpleSpinnerDropDownItem:
                        return new TextView(context) { Id = Id.Text1 };
                    // Any other layout id gives null here, and the rows are bare views without the
                    // padding or text style of Android's framework layouts.
                    default:
                        return null;
                }
            }
        }
    }
}
