/*
 * A fragment that shows a bar of buttons and two info labels, and forwards each tap to the host
 * activity through MagnetoInterface. The host is cast to that interface in OnAttach, and the
 * button fields are filled in OnViewCreated, which then puts the bar in Disabled mode. SetMode,
 * SetInfos and SetValidationButtonText all touch views, so they must be called only after the view
 * exists. SetMode records the current mode and decides which button groups, icons and labels are
 * visible or enabled.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static ObsaNex.Droid.Activities.MagnetoFragment;

namespace ObsaNex.Droid.Activities
{
    public class MagnetoFragment : Android.App.Fragment
    {
        /// <summary>
        /// The screen states SetMode can show. Disabled and Start use ll_buttons_nothing; Rec,
        /// Sommet and Pause use ll_buttons_recording; Compass adds ll_compass on top of
        /// ll_buttons_nothing; Draw uses ll_buttons_draw.
        /// </summary>
        public enum MagnetoMode
        {
            Disabled,
            Start,
            Rec,
            Sommet,
            Pause,
            Compass,
            Draw
        }
        /// <summary>
        /// Last mode passed to SetMode, read back only by GetMode. Before OnViewCreated it holds
        /// the enum default, which is Disabled.
        /// </summary>
        MagnetoMode _magnetoMode;

        /// <summary>
        /// Button and label fields are null until OnViewCreated fills them from the inflated
        /// layout.
        /// </summary>
        Button btnStart;
        Button btnStop;
        Button btnResume;
        Button btnPause;
        Button btnSommet;
        Button btnAgiList;
        Button btnStopCompass;
        Button btnClear;
        Button btnSave;
        TextView lbInfo1;
        TextView lbInfo2;

        /// <summary>
        /// The fragment does no work on a tap itself; each click handler calls exactly one of these
        /// methods on the host.
        /// </summary>
        public interface MagnetoInterface
        {
            void onMagnetoStartButton();
            void onMagnetoPauseButton();
            void onMagnetoResumeButton();
            void onMagnetoSommetButton();
            void onMagnetoStopButton();
            void onMagnetoAgiListButton();
            void onMagnetoStopCompass();
            void onMagnetoClearButton();
            void onMagnetoSaveButton();
            void onMagnetoClickInfo();
        }
        /// <summary>
        /// Set in OnAttach. The click handlers call it without a null check, so the host must be
        /// attached before any tap arrives.
        /// </summary>
        MagnetoInterface mCallback;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.MagnetoFragmentLayout, container, false);
        }

        //It's called right after the Fragment's UI has been set up (so FindViewById works now)
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The View property returns the view built in OnCreateView, the same object as the
            // view parameter.
            btnStart = View.FindViewById<Button>(Resource.Id.btnStart);
            btnPause = View.FindViewById<Button>(Resource.Id.btnPause);
            btnResume = View.FindViewById<Button>(Resource.Id.btnResume);
            btnSommet = View.FindViewById<Button>(Resource.Id.btnSommet);
            btnStop = View.FindViewById<Button>(Resource.Id.btnStop);
            btnAgiList = View.FindViewById<Button>(Resource.Id.btnAgiList);
            btnClear = View.FindViewById<Button>(Resource.Id.btnClear);
            btnSave = View.FindViewById<Button>(Resource.Id.btnSave);
            btnStopCompass = View.FindViewById<Button>(Resource.Id.btnStopCompass);
            lbInfo1 = View.FindViewById<TextView>(Resource.Id.txt1);
            lbInfo2 = View.FindViewById<TextView>(Resource.Id.txt2);

            // Both labels start empty and stay that way until SetInfos is called.
            lbInfo1.Text = "";
            lbInfo2.Text = "";

            // Only the first label reacts to taps; the second has no handler.
            lbInfo1.Click += delegate {
                mCallback.onMagnetoClickInfo();
            };
            btnStart.Click += delegate
            {
                mCallback.onMagnetoStartButton();
            };
            btnPause.Click += delegate
            {
                mCallback.onMagnetoPauseButton();
            };
            btnResume.Click += delegate
            {
                mCallback.onMagnetoResumeButton();
            };
            btnSommet.Click += delegate
            {
                mCallback.onMagnetoSommetButton();
            };
            btnStop.Click += delegate
            {
                mCallback.onMagnetoStopButton();
            };
            btnAgiList.Click += delegate
            {
                mCallback.onMagnetoAgiListButton();
            };
            btnStopCompass.Click += delegate
            {
                mCallback.onMagnetoStopCompass();
            };
            btnClear.Click += delegate
            {
                mCallback.onMagnetoClearButton();
            };
            btnSave.Click += delegate
            {
                mCallback.onMagnetoSaveButton();
            };

            // The initial state has Start and AgiList disabled, and btnSommet hidden because the
            // flag is false.
            SetMode(MagnetoMode.Disabled, false);
        }

        //For Api 23+
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            try
            {
                // Casts the host to the interface. A cast failure caught here is rethrown with a
                // message that names the host object.
                mCallback = (MagnetoInterface)context;
            }
            catch (Java.Lang.ClassCastException)
            {
                throw new Java.Lang.ClassCastException(context?.ToString() + " must implement MagnetoInterface");
            }
        }

        //For Api 22-
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);

            try
            {
                // This overload assigns the same field as the Context overload, so either one
                // leaves mCallback pointing at the host.
                mCallback = (MagnetoInterface)activity;
            }
            catch (Java.Lang.ClassCastException)
            {
                throw new Java.Lang.ClassCastException(activity?.ToString() + " must implement MagnetoInterface");
            }
        }

        /// <summary>
        /// The colour applies only to the first label; the second keeps the colour from the layout.
        /// </summary>
        public void SetInfos(string text1, string text2, Android.Graphics.Color colorText1)
        {
            lbInfo1.SetTextColor(colorText1);
            lbInfo1.Text = text1;
            lbInfo2.Text = text2;
        }

        /// <summary>
        /// Changes only the caption of btnSave; its click still goes to onMagnetoSaveButton.
        /// </summary>
        public void SetValidationButtonText(string text)
        {
            btnSave.Text = text;
        }

        internal MagnetoMode GetMode()
        {
            return _magnetoMode;
        }

        /// <summary>
        /// Hides all four button containers and then shows only those the mode needs. A case
        /// changes only the properties it names, and every other property keeps its value from the
        /// previous mode. For example, going from Pause to Rec leaves btnSommet showing the
        /// MagnetoButtonSommetMoy text, and going from Sommet to Pause leaves btnPause disabled
        /// while it is hidden.
        /// </summary>
        internal void SetMode(MagnetoMode mode, bool moyenneSommetAvailable = false)
        {
            _magnetoMode = mode;

            // On cache tous les layouts de boutons (ils seront réaffichés par la suite)
            View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_recording).Visibility = ViewStates.Invisible;
            View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_draw).Visibility = ViewStates.Invisible;
            View.FindViewById<LinearLayout>(Resource.Id.ll_compass).Visibility = ViewStates.Invisible;
            View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_nothing).Visibility = ViewStates.Invisible;
            // No case changes btnSommet's visibility, so this flag alone decides it in every mode.
            // For example, SetMode(Rec, true) shows btnSommet, but it is disabled and uses the off
            // icon.
            btnSommet.Visibility = (moyenneSommetAvailable == true) ? ViewStates.Visible : ViewStates.Invisible;


            switch (mode)
            {
                case MagnetoMode.Disabled:
                    View.FindViewById<Button>(Resource.Id.btnAgiList).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_file_agi_off, 0, 0);
                    View.FindViewById<Button>(Resource.Id.btnStart).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_crayon_off_blanc, 0, 0);

                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_nothing).Visibility = ViewStates.Visible;
                    // Disabled and Start share ll_buttons_nothing and differ only in enabled state
                    // and icons. The "off" drawables show that Start and AgiList cannot be used
                    // here. Compass hides btnStart, so Disabled shows it again as Start does.
                    btnStart.Visibility = ViewStates.Visible;
                    btnStart.Enabled = false;
                    btnAgiList.Enabled = false;
                    break;

                // Same container as Disabled, now with both buttons enabled and the "on" icons.
                case MagnetoMode.Start:
                    View.FindViewById<Button>(Resource.Id.btnAgiList).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_file_agi_on, 0, 0);
                    View.FindViewById<Button>(Resource.Id.btnStart).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_crayon_blanc, 0, 0);

                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_nothing).Visibility = ViewStates.Visible;
                    btnStart.Visibility = ViewStates.Visible;
                    btnStart.Enabled = true;
                    btnAgiList.Enabled = true;
                    break;


                // Recording: Pause is usable with the orange icon, Resume is hidden, and Sommet is
                // disabled with the off icon.
                case MagnetoMode.Rec:
                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_recording).Visibility = ViewStates.Visible;
                    btnPause.Visibility = ViewStates.Visible;
                    btnPause.Enabled = true;
                    View.FindViewById<Button>(Resource.Id.btnPause).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_pause_orange, 0, 0);
                    btnResume.Visibility = ViewStates.Invisible;
                    btnSommet.Enabled = false;
                    View.FindViewById<Button>(Resource.Id.btnSommet).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_sommet_off_bleu, 0, 0);
                    btnStop.Visibility = ViewStates.Visible;

                    break;

                // Sommet becomes usable while Pause stays visible but disabled with the grey icon.
                // The Sommet icon is not set here, so it keeps whichever icon the previous mode
                // gave it.
                case MagnetoMode.Sommet:
                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_recording).Visibility = ViewStates.Visible;
                    btnPause.Visibility = ViewStates.Visible;
                    btnResume.Visibility = ViewStates.Invisible;
                    btnSommet.Enabled = true;
                    btnPause.Enabled = false;
                    View.FindViewById<Button>(Resource.Id.btnPause).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_pause_gris, 0, 0);


                    // Sets the plain Sommet caption; the Pause case replaces it with the
                    // MagnetoButtonSommetMoy string.
                    btnSommet.Text = GetString(Resource.String.MagnetoButtonSommet);
                    btnStop.Visibility = ViewStates.Visible;


                    break;

                // Resume takes Pause's place in the recording bar. Sommet is enabled with the on
                // icon, and btnPause.Enabled is left as the previous mode set it.
                case MagnetoMode.Pause:
                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_recording).Visibility = ViewStates.Visible;
                    btnPause.Visibility = ViewStates.Invisible;
                    btnResume.Visibility = ViewStates.Visible;
                    btnSommet.Enabled = true;
                    View.FindViewById<Button>(Resource.Id.btnSommet).SetCompoundDrawablesWithIntrinsicBounds(0, Resource.Drawable.ic_sommet_on_bleu, 0, 0);

                    btnSommet.Text = GetString(Resource.String.MagnetoButtonSommetMoy);
                    btnStop.Visibility = ViewStates.Visible;


                    break;

                // The compass panel is shown alongside ll_buttons_nothing. btnStart is hidden here
                // so that btnStopCompass is the action offered in its place.
                case MagnetoMode.Compass:
                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_nothing).Visibility = ViewStates.Visible;
                    View.FindViewById<LinearLayout>(Resource.Id.ll_compass).Visibility = ViewStates.Visible;
                    btnStopCompass.Visibility = ViewStates.Visible;
                    btnStart.Visibility = ViewStates.Invisible;

                    break;

                // Only the draw container is shown. No button inside it is enabled or relabelled
                // here, so its buttons keep the state they already had.
                case MagnetoMode.Draw:
                    View.FindViewById<LinearLayout>(Resource.Id.ll_buttons_draw).Visibility = ViewStates.Visible;
                    break;
            }
        }
    }
}
