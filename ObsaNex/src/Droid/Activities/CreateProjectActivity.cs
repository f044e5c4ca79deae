using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// Asks for the new project's name and dictionary. Result: "FileName" (the .agi file name
    /// under the projects folder) and "Dico" (an .afs file name of the dictionary folder, or
    /// empty for the default dictionary).
    /// </summary>
    [Activity(Label = "@string/title_create_project")]
    public class CreateProjectActivity : BaseSubActivity
    {
        private EditText _name;
        private Spinner _dico;
        private readonly List<string> _dicos = new List<string>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.create_project);

            _name = FindViewById<EditText>(Resource.Id.editTextProjectName);
            _name.Text = Intent.GetStringExtra("InitialName") ?? "";

            // Entry 0 is the built-in default dictionary, then the .afs files of the Dico folder.
            _dicos.Add(GetString(Resource.String.default_dico));
            if (Directory.Exists(Global.GetDicoFolder))
            {
                _dicos.AddRange(Directory.GetFiles(Global.GetDicoFolder, "*.afs").Select(Path.GetFileName).OrderBy(f => f));
            }
            _dico = FindViewById<Spinner>(Resource.Id.spinnerDico);
            _dico.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, _dicos);

            FindViewById<Button>(Resource.Id.btnCreateProject).Click += OnCreateClick;
        }

        private void OnCreateClick(object sender, EventArgs e)
        {
            string name = (_name.Text ?? "").Trim();
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                Toast.MakeText(this, GetString(Resource.String.msg_invalid_project_name), ToastLength.Long).Show();
                return;
            }
            string fileName = name + ".agi";
            if (File.Exists(Path.Combine(Global.GetProjectFolder, fileName)))
            {
                Toast.MakeText(this, GetString(Resource.String.msg_project_exists), ToastLength.Long).Show();
                return;
            }

            Intent data = new Intent();
            data.PutExtra("FileName", fileName);
            data.PutExtra("Dico", _dico.SelectedItemPosition > 0 ? _dicos[_dico.SelectedItemPosition] : "");
            SetResult(Result.Ok, data);
            Finish();
            AnimateClose();
        }
    }
}
