// Stands in for Android.App.Fragment, DialogFragment, FragmentManager and FragmentTransaction (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public partial class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public FragmentManager FragmentManager => Activity?.FragmentManager;

        public virtual void OnAttach(Context context) { }
        public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }

        /// <summary>
        /// Both overloads read resources from the host whether or not the fragment is attached, so
        /// they work before OnAttach and after Detach. Android throws IllegalStateException when
        /// the fragment has no activity.
        /// </summary>
        public string GetString(int resId) => Host.Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Host.Resources.GetString(resId, formatArgs);

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        /// <summary>Attaches the fragment to an activity and makes its view (what the FragmentManager does on commit).</summary>
        internal virtual View Attach(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach((Context)activity);
            OnAttach(activity);
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(activity), container, null);
            if (View != null) OnViewCreated(View, null);
            OnActivityCreated(null);
            OnStart();
            OnResume();
            return View;
        }

        internal bool FromLayout;

        /// <summary>A layout's fragment: attached while the activity sets its content; the host runs the later steps.</summary>
        internal View AttachFromLayout(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach((Context)activity);
            OnAttach(activity);
            OnCreate(null);
            View = OnCreateView(LayoutInflater.From(activity), container, null);
            if (View != null) OnViewCreated(View, null);
            return View;
        }

        internal virtual void Detach()
        {
            OnPause();
            OnStop();
            OnDestroyView();
            OnDestroy();
            OnDetach();
            Activity = null;
        }
    }

    public partial class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }

        public virtual void Show(FragmentManager manager, string tag)
        {
            var ft = manager.BeginTransaction();
            ft.Add(this, tag);
            ft.Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        /// <summary>
        /// With no dialog, the fragment stays in the manager, because removal only happens through
        /// the dialog's Dismiss calling Dismissed. Android's Dismiss removes the fragment in any
        /// case.
        /// </summary>
        public virtual void Dismiss() { Dialog?.Dismiss(); }

        internal override View Attach(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach((Context)activity);
            OnAttach(activity);
            OnCreate(null);
            Dialog = OnCreateDialog(null);
            Dialog.Fragment = this;
            Dialog.Cancelable = Cancelable;
            View = OnCreateView(LayoutInflater.From(activity), null, null);
            if (View != null)
            {
                OnViewCreated(View, null);
                if (Dialog.ContentView == null) Dialog.SetContentView(View);
            }
            OnActivityCreated(null);
            OnStart();
            Dialog.Show();
            OnResume();
            return null;
        }

        internal void Dismissed()
        {
            var a = Activity;
            OnDismiss(Dialog);
            if (a != null) a.FragmentManager.Remove(this);
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        readonly Activity _activity;
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        internal FragmentManager(Activity activity) { _activity = activity; }

        public Fragment FindFragmentById(int id) => Fragments.LastOrDefault(f => f.Id == id);

        public Fragment FindFragmentByTag(string tag) => tag == null ? null : Fragments.LastOrDefault(f => f.Tag == tag);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.Id = containerId;
            fragment.Tag = tag;
            Fragments.Add(fragment);
            // If no view matches the id, container stays null and the fragment is attached with
            // its view never placed anywhere. Android throws IllegalArgumentException when no view
            // is found for the container id.
            var container = containerId != 0 ? _activity.FindViewById<ViewGroup>(containerId) : null;
            var view = fragment.Attach(_activity, container);
            if (container != null && view != null) container.AddView(view);
        }

        internal void Remove(Fragment fragment)
        {
            if (!Fragments.Remove(fragment)) return;
            if (fragment.View?.Parent is ViewGroup parent) parent.Remove(fragment.View);
            if (fragment is DialogFragment df && df.Dialog != null && df.Dialog.IsShowing) { df.Dialog.Fragment = null; df.Dialog.Dismiss(); }
            if (fragment.Activity != null) fragment.Detach();
        }

        internal void DetachAll()
        {
            foreach (var f in Fragments.ToArray()) Remove(f);
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Action> _ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(Fragment fragment, string tag) { _ops.Add(() => _manager.Add(fragment, 0, tag)); return this; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() =>
            {
                foreach (var f in _manager.Fragments.Where(f => f.Id == containerViewId).ToArray()) _manager.Remove(f);
                _manager.Add(fragment, containerViewId, tag);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment) { _ops.Add(() => _manager.Remove(fragment)); return this; }

        /// <summary>Runs the transaction on the UI thread (at once when already there, as the host runs it in order).</summary>
        public int Commit()
        {
            // Nothing is posted to the main looper, so the operations run on whatever thread calls
            // Commit, even one that is not the UI thread. Android always schedules a commit to run
            // later on the main thread.
            foreach (var op in _ops) op();
            _ops.Clear();
            // This always returns 0. Android returns the back-stack entry id, or a negative number
            // for a transaction not added to the back stack.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }
}
