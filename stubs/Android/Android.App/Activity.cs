// Stands in for Android.App.Activity and ListActivity (Mono.Android): the lifecycle is run by the host (Host.cs).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public partial class Activity : ContextThemeWrapper
    {
        string _title;
        View _content;

        public Activity()
        {
            Window = new Window(t => Title = t);
            FragmentManager = new FragmentManager(this);
        }

        public Intent Intent { get; set; }
        public virtual string Title { get => _title; set => _title = value; }
        public Window Window { get; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public FragmentManager FragmentManager { get; }
        public MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }

        /// <summary>The options menu made by OnCreateOptionsMenu (null before).</summary>
        public IMenu OptionsMenu { get; internal set; }
        /// <summary>The root of the content view.</summary>
        public View ContentView => _content;

        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Started;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item);
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnBackPressed() => Finish();

        internal void Call(string step, Bundle bundle = null, Intent data = null, int requestCode = 0, Result result = Result.Canceled)
        {
            switch (step)
            {
                case "create": OnCreate(bundle); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": OnResume(); OnPostResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
                case "result": OnActivityResult(requestCode, result, data); break;
            }
        }

        public virtual void SetContentView(int layoutResID) => SetContentView(Host.Resources.InflateLayout(this, layoutResID));

        public virtual void SetContentView(View view)
        {
            _content = view;
            Window.DecorView = view;
            Host.AttachFragments(this, view);
        }

        public T FindViewById<T>(int id) where T : View => _content?.FindViewById(id) as T;

        public View FindViewById(int id) => _content?.FindViewById(id);

        public void SetTitle(int titleId) => Title = GetString(titleId);

        /// <summary>The options menu is made anew (OnCreateOptionsMenu), later on the UI thread.</summary>
        public void InvalidateOptionsMenu() => new Handler(Looper.MainLooper).Post(() => Host.CreateOptionsMenu(this));

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1, null);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivityForResult(intent, requestCode, null);

        /// <summary>
        /// The options bundle is ignored here, whereas Android applies it to the launch (for
        /// example its animation options).
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Host.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }

        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public virtual void Finish() => Host.Finish(this);

        /// <summary>
        /// The empty body means no transition animation is set in this stub, unlike Android, which
        /// applies the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
    }

    public partial class ActionBar : Java.Lang.Object
    {
        /// <summary>Whether the bar shows the up arrow (the `up` command presses it).</summary>
        public bool HomeAsUp { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; }
    }

    public partial class ListActivity : Activity
    {
        ListView _list;

        public ListView ListView
        {
            get
            {
                if (_list == null)
                {
                    var list = FindViewById<ListView>(Android.Resource.Id.List);
                    if (list == null)
                    {
                        list = new ListView(this) { Id = Android.Resource.Id.List };
                        SetContentView(list);
                    }
                    list.ItemClick += (s, e) => OnListItemClick(list, e.View, e.Position, e.Id);
                    _list = list;
                }
                return _list;
            }
        }

        public IListAdapter ListAdapter { get => ListView.Adapter; set => ListView.Adapter = value; }

        public override void SetContentView(View view)
        {
            base.SetContentView(view);
            _list = null;
        }

        protected virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    }
}
