/*
 * Reads the class names of the current dictionary once, on creation, and lists them; with no
 * dictionary open the list is empty. The tapped row's position indexes _classes, which is the same
 * array the adapter shows, so the name returned is the one the user tapped.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Lists the classes of the project's dictionary; a tap returns its name in "AgiClass".
    /// </summary>
    [Activity(Label = "@string/title_create_object")]
    public class CreateObjectActivity : BaseSubActivity
    {
        private string[] _classes;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.create_object);

            _classes = ProjectControler.CurrentDico?.Classes.Select(c => c.Name).ToArray() ?? new string[0];
            var list = FindViewById<ListView>(Resource.Id.classListView);
            list.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, _classes);
            list.ItemClick += (sender, e) =>
            {
                Intent data = new Intent();
                data.PutExtra("AgiClass", _classes[e.Position]);
                SetResult(Result.Ok, data);
                Finish();
                AnimateClose();
            };
        }
    }
}
