/*
 * Drives the main map screen: it builds the map controller and recorder panel, runs a one-second
 * timer that turns GPS fixes into vertices of the object being recorded, and also lets objects be
 * drawn on the map instead. An object starts in CreateObject. It is then either filled by GPS
 * through StartRecordingGPS and onTimerPosted until onMagnetoStopButton saves it, or drawn through
 * onMagnetoDrawEditButton and saved by onMagnetoSaveButton. Project, dictionary and current entity
 * live in static ProjectControler members shared with other screens. Child screens report back
 * through OnActivityResult by request code, and most changes end with a document Save followed by
 * OpenProject to redraw.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObsaNex.Core.Projection;
using ObsaNex.Droid.FilePicker;
using CatalystFacadeDemo.Droid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using ThinkGeo.MapSuite.Android;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite.Styles;
using ObsaNex.Core.AltitudeGrid;
using ObsaNex.Droid.BTDevice;
using ObsaNex.@file.agi;
using ObsaNex.Droid.Dialogs;
using ObsaNex.Droid.ToShare;
using ObsaNex.@file.fdi;
using Java.IO;
using Java.Util;
using Environment = System.Environment;
using Activity = Android.App.Activity;
using Java.Util.Zip;
using Math = System.Math;
using System.IO;
using Android.Graphics;
using ObsaNex.Core;
using ObsaNex.Droid.BTDevice.Lasers;
using ObsaNex.Droid.BTDevice.Detectors;

using Android.Util;
using Android.Support.Design.Widget;
using ThinkGeo.MapSuite;
using Newtonsoft.Json;

namespace ObsaNex.Droid.Activities
{
    /// <summary>
    /// MainLauncher makes this the screen opened from the launcher. Because orientation, keyboard
    /// and screen-size changes are listed, Android does not recreate the activity on rotation, so
    /// OnCreate does not run again and the timer, overlays and recording state survive it.
    /// </summary>
    [Activity(Label = "ObsaNex", MainLauncher = true, ConfigurationChanges =
        ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class MapActivity : LocatedActivity, MagnetoFragment.MagnetoInterface
    {
        /// <summary>
        /// Snapping tolerance in screen pixels, given to the snapping overlay when snap-to-grid is
        /// on. With the setting off the tolerance is 0. It is applied in OnCreate and again
        /// whenever the settings screen returns.
        /// </summary>
        private const int SnapDistance = 50;
        #region constants

        /// <summary>
        /// Request codes passed to StartActivityForResult. OnActivityResult tells which screen
        /// returned by this value, so every code must stay distinct. btnAgiListRequest is internal
        /// rather than private, so code outside this class can use it as well.
        /// </summary>
        internal const int btnAgiListRequest = 126;
        private const int btnStartRequest = 125;
        private const int eFeatureEditRequest = 124;
        private const int ImportGazTrackerRequest = 123;
        private const int ExportSHPRequest = 122;
        private const int ExportGeoJsonRequest = 121;
        private const int ExportDXFRequest = 120;
        private const int ExportCSVLayoutRequest = 119;
        private const int ConfigurationRequest = 118;
        private const int NavigationRequest = 117;
        private const int UserDefinedBackGroundRequest = 116;
        private const int WMSRequest = 115;
        private const int CloseProjectAndShareRequest = 114;
        private const int OpenProjectRequest = 113;
        private const int CreateProjectRequest = 112;
        private const int layer_listRequest = 111;

        #endregion

        #region fields

        /// <summary>
        /// When true, each valid fix re-centres the map through CenterAtWithTolerance. The menu
        /// toggles it. Creating a project while it is on also re-arms the one-time zoom to the
        /// first fix.
        /// </summary>
        private bool _autoCenter = true;

        /// <summary>
        /// Recorder panel fragment, looked up in OnCreate and kept static. Almost every recording
        /// step calls SetMode or GetMode on it, so none of them may run before OnCreate has
        /// assigned it.
        /// </summary>
        public static MagnetoFragment Magneto;
        /// <summary>
        /// Background projection read from settings by ApplyConfig and applied again on every
        /// OnStart.
        /// </summary>
        private TELTEREXProjectionStyle _backGroundProjection;
        /// <summary>
        /// Class name of the object being drawn on the map. onMagnetoDrawEditButton looks it up in
        /// the document's class list to choose the track mode, so it must name an existing class
        /// whenever drawing starts. Save resets it to empty.
        /// </summary>
        private string _currentAgiClassForCreation = "";
        /// <summary>
        /// Last vertex added to the track overlay, set by the VertexAdded handler in OnCreate.
        /// Finishing or clearing a drawing long-presses at this position to end the track.
        /// </summary>
        private Vertex _endVertex;
        /// <summary>
        /// Last fix handled by onTimerPosted. The three values are compared with each new fix so
        /// that a repeated fix is not processed twice.
        /// </summary>
        private double _prevLatitude = -999;
        private double _prevLongitude = -999;
        private DateTime _prevTime = DateTime.MinValue;
        /// <summary>
        /// Number of timer ticks between kept fixes while recording, from settings. It is the
        /// divisor of the modulo in onTimerPosted.
        /// </summary>
        private int _freqGps;
        /// <summary>
        /// Antenna height from settings, passed to GetZHAE and GetZMSL whenever a fix height is
        /// computed.
        /// </summary>
        private float _hauteurAntenne;
        /// <summary>
        /// Tick counter used with _freqGps to thin out recorded fixes. It is reset when recording
        /// starts, resumes or enters averaging, so the first fresh fix after each of these is
        /// always kept.
        /// </summary>
        private int _impactCount;
        /// <summary>
        /// False until the first valid fix has centred the map. Creating a project with auto-centre
        /// on sets it back to false.
        /// </summary>
        private bool _initialExtentSet;
        /// <summary>
        /// Set when a detector reading starts a recording without the attribute screen. The first
        /// vertex kept afterwards stops the recording, so such a recording ends after a single kept
        /// vertex.
        /// </summary>
        private bool _isAutoRd8000MeasureInProgress;
        /// <summary>
        /// Options menu, null until OnCreateOptionsMenu. MenuEnabler, CloseProject and clearFilters
        /// tolerate null. Other uses assume the menu already exists.
        /// </summary>
        private IMenu _mainMenu;
        /// <summary>
        /// True when the compass target is a coordinate set by setCompass(PointShape), false when
        /// it is a feature set by setCompass(Feature). UpdateCompass picks its branch from this
        /// flag.
        /// </summary>
        private bool _manualTarget;
        /// <summary>
        /// True while fixes are collected for one averaged vertex instead of being added to the
        /// entity one by one.
        /// </summary>
        private bool _modeMoyenneSommet;
        /// <summary>
        /// Samples of the current average. onMagnetoSommetButton creates it and SaveMoyenneSommet
        /// sets it back to null, so it is only read while averaging is on.
        /// </summary>
        private agiPoints _moyenneSommets;
        /// <summary>
        /// Created once in OnCreate and started again for each kept vertex.
        /// </summary>
        private MediaPlayer _playerBeep;
        /// <summary>
        /// Player for one-off sounds. Each sound creates a new player and replaces the reference
        /// held here.
        /// </summary>
        private MediaPlayer _playerMisc;
        /// <summary>
        /// Largest horizontal accuracy, in metres, for a fix to be kept. 0 means no limit.
        /// IsPrecisionValid applies it.
        /// </summary>
        private float _precisionMaxGps;
        /// <summary>
        /// Snap-to-grid setting. Here it only decides the snapping overlay's tolerance.
        /// </summary>
        private bool _snapToGrid;
        /// <summary>
        /// Snapping edit overlay that replaces the map's default edit overlay in OnCreate and
        /// becomes TheMap.AndroidMap.EditOverlay.
        /// </summary>
        private SnapToLayerEditInteractiveOverlay _snapToLayerEditInteractiveOverlay;
        /// <summary>
        /// Feature used as compass target when _manualTarget is false.
        /// </summary>
        private Feature _targetFeature;
        /// <summary>
        /// Coordinate used as compass target when _manualTarget is true. X holds longitude and Y
        /// latitude, as returned by the navigation screen.
        /// </summary>
        private PointShape _targetWGS84;
        /// <summary>
        /// One-second timer driving onTimerPosted. It is created in OnCreate, started in OnResume,
        /// stopped in OnPause unless recording, and restarted after each tick.
        /// </summary>
        private System.Timers.Timer _tmrGps;
        private bool _transparency;
        /// <summary>
        /// True after the low-precision sound has played and until precision recovers, so each
        /// crossing of the threshold sounds once.
        /// </summary>
        private bool wentOverPrecision = false;
        /// <summary>
        /// Label choice from settings, passed along when backgrounds are opened and when project
        /// layers are built.
        /// </summary>
        private int _etiquette;
        /// <summary>
        /// Whether the compass fragment should use the device compass. It is passed on every
        /// UpdateCompass.
        /// </summary>
        private bool _usingCompass;
        /// <summary>
        /// Map controller created in OnCreate. It is static, so other classes reach the map through
        /// MapActivity.TheMap.
        /// </summary>
        public static MapController TheMap;
        /// <summary>
        /// Files of the user background. Null means none, and LoadUserBackground then does nothing.
        /// The no-background menu item resets it to null.
        /// </summary>
        private string[] bkgdFiles;
        /// <summary>
        /// Last object saved or cleared, used as the template for repeat-last. Its presence is one
        /// of the conditions for showing the repeat-last button. CloseProject clears it.
        /// </summary>
        private agiEntity lastCreatedObject;
        /// <summary>
        /// Stations of a double offset entered by drawing. deportDoubleP1 being null means the
        /// first station is still awaited.
        /// </summary>
        private PointShape deportDoubleP1;
        private PointShape deportDoubleP2;
        /// <summary>
        /// Circles of radius offsetH around the two double-offset stations. The GPS path and the
        /// drawing path both fill these same two fields.
        /// </summary>
        private EllipseShape eli1;
        private EllipseShape eli2;
        /// <summary>
        /// Stations of a double offset recorded by GPS. _deportDoubleA1 being null means the first
        /// station has not been measured yet.
        /// </summary>
        private agiPoint _deportDoubleA1;
        private agiPoint _deportDoubleA2;
        /// <summary>
        /// Armed by StartRecordingGPS and cleared by DisplayLackOfPrecisionPopup, so the
        /// low-precision popup appears at most once per recording start.
        /// </summary>
        private bool _mustDisplayLackOfPrecisionPopup;
        /// <summary>
        /// Index in SommetsToUpdate of the vertex being dragged. It is set while the vertex moves
        /// and used when the move ends. As an int field it starts at 0.
        /// </summary>
        private int position;
        /// <summary>
        /// Working copy of the current entity's vertices while a line or surface geometry is
        /// updated. The edit handlers keep it in step with the overlay, and onMagnetoSaveButton
        /// writes it back to the entity.
        /// </summary>
        private agiPoints SommetsToUpdate;
        /// <summary>
        /// True while a saved line or surface is being updated rather than created. It routes
        /// saving through SommetsToUpdate.
        /// </summary>
        private bool _update;
        /// <summary>
        /// Folder of the last background file picked, so the next picker opens there.
        /// </summary>
        private string lastBackgroundPath;
        /// <summary>
        /// False while a new shape is being tracked, true once the track has ended and the shape
        /// has moved to the edit overlay. onMagnetoDrawEditButton branches on it.
        /// </summary>
        private bool _shapeDrawed;

        #endregion

        /// <summary>
        /// Set when the feature list asks for a geometry edit. It makes onMagnetoClearButton end
        /// the replayed track at once. It is reset when onMagnetoStopButton saves a recording.
        /// </summary>
        private bool _underGeometryEdit;

        public override void OnBackPressed()
        {
            // do nothing intentionally to desactivate the "back" button
            //  otherwise user would be sent to the project list screen, leaving an open project,
            //  thus leading to crash when re-opening the app
        }

        /// <summary>
        /// Feeds the compass fragment with the current position and a target. A manual target is
        /// used as given. For a feature target, the point of the feature closest to the current
        /// position is used, so the needle follows the nearest part of a line or surface. Nothing
        /// happens without a valid fix, without a target, or when no fragment tagged COMPASS
        /// exists.
        /// </summary>
        private void UpdateCompass()
        {
            if (GpsCurrInfo.IsValid())
            {
                // The manual branch wins whenever _manualTarget is true, even if a target feature
                // is still stored.
                if (_manualTarget && _targetWGS84 != null)
                {
                    CompassFragment compass =
                        (CompassFragment)FragmentManager.FindFragmentByTag("COMPASS");
                    if (compass != null)
                    {
                        // With an active altitude grid both ends use heights above mean sea level.
                        // Otherwise they use ellipsoidal heights, so the compass never mixes the
                        // two.
                        if (TheMap.GrilleAltitude.IsActive())
                        {
                            PointShape gps = new PointShape(
                                GpsCurrInfo.Longitude,
                                GpsCurrInfo.Latitude,
                                GpsCurrInfo.GetZMSL(TheMap.GrilleAltitude, _hauteurAntenne));

                            compass.SetTarget(gps, _targetWGS84);
                        }
                        else
                        {
                            PointShape gps = new PointShape(
                                GpsCurrInfo.Longitude,
                                GpsCurrInfo.Latitude,
                                GpsCurrInfo.GetZHAE(TheMap.GrilleAltitude, _hauteurAntenne));

                            compass.SetTarget(gps, _targetWGS84);
                        }
                        // Once the target is set, the fragment gets the compass setting and the
                        // current GPS bearing on every update.
                        compass.SetUsingCompass(_usingCompass);
                        compass.OnGPSBearingChange(GpsCurrInfo.Bearing);
                    }
                }
                else if (_targetFeature != null)
                {
                    // Height is left at 0 because this point only serves to find the closest point
                    // of the feature.
                    PointShape gps =
                        new PointShape(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude, 0);

                    PointShape targetPointShape;
                    // When a map projection exists, the GPS position is converted into map
                    // coordinates to find the closest point of the target. The result is converted
                    // back to WGS84 for the compass.
                    if (TheMap.Proj4ProjectionToWGS84 != null)
                    {
                        // The search is done in map coordinates with metres as unit, so the GPS
                        // position is converted into the map projection first.
                        targetPointShape = _targetFeature.GetShape().GetClosestPointTo(
                                TheMap.Proj4ProjectionToWGS84.ConvertToInternalProjection(
                                    gps) as PointShape,
                                GeographyUnit.Meter);
                    }
                    else
                    {
                        // Without a projection the WGS84 position is searched directly, still with
                        // metres as unit.
                        targetPointShape = _targetFeature.GetShape().GetClosestPointTo(gps, GeographyUnit.Meter);
                    }

                    // GetClosestPointTo may give null, and then the compass is not updated.
                    if (targetPointShape != null)
                    {
                        CompassFragment compass =
                            (CompassFragment)FragmentManager.FindFragmentByTag("COMPASS");
                        if (compass != null)
                        {

                            if (TheMap.Proj4ProjectionToWGS84 != null)
                            {
                                targetPointShape = TheMap.Proj4ProjectionToWGS84.ConvertToExternalProjection(
                                    targetPointShape) as PointShape;
                            }

                            // Project features map back to an entity. Features of other layers
                            // give null and fall through to the Z column or to no height at all.
                            agiEntity ae = TheMap.GetAEfromFeature(_targetFeature);

                            if (TheMap.GrilleAltitude.IsActive())
                            {
                                PointShape gpsS = new PointShape(
                                    GpsCurrInfo.Longitude,
                                    GpsCurrInfo.Latitude,
                                    GpsCurrInfo.GetZMSL(TheMap.GrilleAltitude, _hauteurAntenne));

                                if (ae != null)
                                {
                                    // The target height is the entity's averaged vertex converted
                                    // to mean sea level with the same grid used for the GPS
                                    // height.
                                    PointShape targetS = new PointShape(
                                        targetPointShape.X,
                                        targetPointShape.Y,
                                        ae.objGeo.MoyenneDesSommets.getMSL(
                                            TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84));

                                    compass.SetTarget(gpsS, targetS);
                                }
                                else if (_targetFeature.ColumnValues.ContainsKey("Z"))
                                {
                                    // A feature with no project entity takes its target height
                                    // from its "Z" column, written with a dot decimal.
                                    PointShape targetS =
                                        new PointShape(targetPointShape.X, targetPointShape.Y,
                                            Double.Parse(
                                                _targetFeature.
                                                    ColumnValues["Z"], CultureInfo.InvariantCulture));

                                    compass.SetTarget(gpsS, targetS);
                                }
                                else
                                {
                                    // Without any height information the closest point is passed
                                    // as found.
                                    compass.SetTarget(gpsS, targetPointShape);
                                }
                            }
                            else
                            {
                                PointShape gpsHAE = new PointShape(
                                    GpsCurrInfo.Longitude,
                                    GpsCurrInfo.Latitude,
                                    GpsCurrInfo.GetZHAE(TheMap.GrilleAltitude, _hauteurAntenne));

                                if (ae != null)
                                {
                                    // Without an active grid, the entity's stored ellipsoidal
                                    // height is used directly.
                                    PointShape targetHAE = new PointShape(targetPointShape.X, targetPointShape.Y, ae.objGeo.MoyenneDesSommets.z_hae);
                                    compass.SetTarget(gpsHAE, targetHAE);
                                }
                                else if (_targetFeature.ColumnValues.ContainsKey("Z"))
                                {
                                    // Same Z-column case as above, here paired with an ellipsoidal
                                    // GPS height.
                                    PointShape targetHAE =
                                        new PointShape(targetPointShape.X, targetPointShape.Y,
                                            Double.Parse(
                                                _targetFeature.
                                                    ColumnValues["Z"], CultureInfo.InvariantCulture));

                                    compass.SetTarget(gpsHAE, targetHAE);
                                }
                                else
                                {
                                    compass.SetTarget(gpsHAE, targetPointShape);
                                }
                            }

                            compass.SetUsingCompass(_usingCompass);
                            compass.OnGPSBearingChange(GpsCurrInfo.Bearing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static so the nested FabAnimatorListener can read it when the closing animation ends. It
        /// is set before any animation starts, so a reopen during a close is seen by that listener.
        /// </summary>
        private static bool isFabOpen;
        /// <summary>
        /// Sub-buttons that slide out of the main button. Only those whose conditions hold are made
        /// visible.
        /// </summary>
        private FloatingActionButton fabNavigation, fabManageLayers, fabCreateRepeatLast, fabNavnextpoint, fabMain;

        /// <summary>
        /// Centre of the main button relative to bgFabMenu, set by a drag drop. A value of 0 or
        /// less means no drop has been recorded, and MenuEnabler then measures the button instead.
        /// </summary>
        private float fabMainX = 0;
        private float fabMainY = 0;
        /// <summary>
        /// Semi-transparent view behind the open menu. Its screen position is the origin for
        /// fabMainX and fabMainY.
        /// </summary>
        private View bgFabMenu;

        /// <summary>
        /// Opens the menu by stacking the visible buttons above the main one. y is the distance for
        /// the next button and grows by fab_translate_others after each one. With F as the first
        /// step and O as the others, and with repeat-last, layer manager and next-point all
        /// showing, the layer button moves F+O, next-point F+2O and navigation F+3O.
        /// </summary>
        private void ShowFabMenu()
        {
            isFabOpen = true;
            var y = this.Resources.GetDimension(Resource.Dimension.fab_translate_first);
            fabMain.Animate().Rotation(135f);
            // The background fades in here and is made visible at the end, after the buttons have
            // started moving.
            bgFabMenu.Animate().Alpha(1f);

            // The same licence, maintenance-date, setting and last-object test appears here, in
            // the drag handler and in MenuEnabler. All three must stay in step for the repeat-last
            // button to appear consistently.
            if (LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 8, 1)
                && Global.getSetting_BtnAccesRapide() && lastCreatedObject != null)
            {
                // When the repeat-last button is shown, the other buttons are pushed up one extra
                // step so they do not cover it.
                y += this.Resources.GetDimension(Resource.Dimension.fab_translate_others);
            }

            // The layer manager button shows only when its setting is on. Without it the next
            // button takes its step.
            if (Global.getSetting_LayersManager())
            {
                fabManageLayers.Visibility = ViewStates.Visible;
                fabManageLayers.Animate().TranslationYBy(-y).Rotation(0f);
                y += this.Resources.GetDimension(Resource.Dimension.fab_translate_others);
            }

            // The next-point button only appears while a navigation point list is loaded on the
            // map.
            if (TheMap.NavCsvFeatures != null)
            {
                fabNavnextpoint.Visibility = ViewStates.Visible;
                fabNavnextpoint.Animate().TranslationYBy(-y).Rotation(0f);
                y += this.Resources.GetDimension(Resource.Dimension.fab_translate_others);
            }

            // Navigation is always shown and always takes the last, highest step.
            fabNavigation.Visibility = ViewStates.Visible;
            fabNavigation.Animate().TranslationYBy(-y).Rotation(0f);

            bgFabMenu.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Closes the menu. Every sub-button slides back to the main button's Y and turns 90
        /// degrees, and the background fades out. The views are hidden only when the animation
        /// ends, by the listener attached below.
        /// </summary>
        private void CloseFabMenu()
        {
            isFabOpen = false;

            fabMain.Animate().Rotation(0f);
            bgFabMenu.Animate().Alpha(0f);

            fabManageLayers.Animate().Y(fabMain.GetY()).Rotation(90f);
            fabNavnextpoint.Animate().Y(fabMain.GetY()).Rotation(90f);
            // A single listener on the navigation animation hides the background and the three
            // buttons together.
            fabNavigation.Animate().Y(fabMain.GetY()).Rotation(90f).SetListener(new FabAnimatorListener(bgFabMenu, fabNavnextpoint, fabManageLayers, fabNavigation));
        }

        /// <summary>
        /// Sets up the screen in a fixed order: layout, map controller, settings, projection and
        /// map init, then buttons, devices, timer and overlays, and finally closes any project so
        /// the screen starts empty. The timer is only created here, and OnResume starts it. Any
        /// exception outside the two device blocks skips the rest of the setup and is shown as a
        /// message.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.MapActivity);

                LicenceHelper._SERIAL_KEY = 1;

                // The controller must exist before ApplyConfig, which stores the altitude grid on
                // it.
                TheMap = new MapController(this, FindViewById<MapView>(Resource.Id.mapView));

                // _snapToGrid and _transparency are filled here and read further down, so this
                // call stays before the overlay setup.
                ApplyConfig();

                // The projection from settings is applied before Init. It is the same value
                // ApplyConfig keeps in _backGroundProjection.
                TheMap.SetBackgroundProjection(Global.getSetting_Projection());
                TheMap.Init();

                // references to the FABs
                fabNavigation = FindViewById<FloatingActionButton>(Resource.Id.fabNavigation);
                fabManageLayers = FindViewById<FloatingActionButton>(Resource.Id.fabManageLayers);
                fabCreateRepeatLast = FindViewById<FloatingActionButton>(Resource.Id.fabCreateRepeatLast);
                fabNavnextpoint = FindViewById<FloatingActionButton>(Resource.Id.fabNavnextpoint);
                fabMain = FindViewById<FloatingActionButton>(Resource.Id.fabMain);
                bgFabMenu = FindViewById<View>(Resource.Id.bgFabMenu);

                // set the listeners for the FABs
                fabMain.Click += (o, e) =>
                {
                    if (!isFabOpen)
                    {
                        ShowFabMenu();
                    }
                    else
                    {
                        CloseFabMenu();
                    }
                };

                // Fires on the main button while a drag started by its long click is running. Only
                // the drop at the end is acted on.
                fabMain.Drag += (sender, args) =>
                {
                    var action = args.Event.Action;

                    if (action == DragAction.Ended)
                    {
                        // A drop reporting 0 or a negative coordinate is ignored, and the buttons
                        // stay where they were.
                        if (args.Event.GetX() > 0 && args.Event.GetY() > 0)
                        {
                            //position to display FAB mani on
                            fabMainX = args.Event.GetX();
                            fabMainY = args.Event.GetY();

                            int[] bgMenuLocation = new int[2];
                            bgFabMenu.GetLocationOnScreen(bgMenuLocation);

                            //absolute position - position in menu = my new position
                            fabMainX -= bgMenuLocation[0];
                            // For example, a drop at screen x 600 with bgFabMenu at screen x 20
                            // gives fabMainX 580.
                            fabMainY -= bgMenuLocation[1];
                            // The drop point is clamped to at least 1 pixel inside the background
                            // view, so the button cannot be placed off its top-left edge.
                            if (fabMainX <= 0) fabMainX = 1;
                            if (fabMainY <= 0) fabMainY = 1;

                            // Buttons are positioned by their top-left corner, so half the width
                            // and height is subtracted to centre them on the drop point.
                            fabMain.SetX(fabMainX - (fabMain.Width / 2));
                            fabMain.SetY(fabMainY - (fabMain.Height / 2));

                            // Every sub-button is centred on the same point as the main one, so
                            // ShowFabMenu's upward translations start from the new place.
                            fabNavigation.SetX(fabMainX - (fabNavigation.Width / 2));
                            fabNavigation.SetY(fabMainY - (fabNavigation.Height / 2));

                            fabManageLayers.SetX(fabMainX - (fabManageLayers.Width / 2));
                            fabManageLayers.SetY(fabMainY - (fabManageLayers.Height / 2));

                            fabNavnextpoint.SetX(fabMainX - (fabNavnextpoint.Width / 2));
                            fabNavnextpoint.SetY(fabMainY - (fabNavnextpoint.Height / 2));

                            fabCreateRepeatLast.SetX(fabMainX - (fabCreateRepeatLast.Width / 2));
                            fabCreateRepeatLast.SetY(fabMainY - (fabCreateRepeatLast.Height / 2));

                            // When the repeat-last conditions hold, that button is shown at once,
                            // one first step above the new place, even with the menu closed.
                            if (LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 8, 1)
                                && Global.getSetting_BtnAccesRapide() && lastCreatedObject != null)
                            {
                                fabCreateRepeatLast.Visibility = ViewStates.Visible;
                                fabCreateRepeatLast.Animate().TranslationYBy(-this.Resources.GetDimension(Resource.Dimension.fab_translate_first)).Rotation(0f);
                            }
                        }
                    }
                };

                // A long click starts the drag that the Drag handler ends. No clip data or local
                // state is attached, only the button's shadow.
                fabMain.LongClick += (sender, args) =>
                {
                    View.DragShadowBuilder shadowBuilder = new View.DragShadowBuilder(fabMain);
                    (sender as View).StartDragAndDrop(null, shadowBuilder, null, DragFlags.Global);
                };

                // Marks the current navigation point as done with "oui", then looks for the next
                // point still marked "non", in list order, and starts navigation to it.
                fabNavnextpoint.Click += (o, e) =>
                {
                    CloseFabMenu();
                    if (TheMap.NavCsvFeature != null)
                    {
                        TheMap.NavCsvFeature.ColumnValues["Implantation Realisée"] = "oui";
                        // Redraws the map after the column change.
                        TheMap.AndroidMap.Refresh();
                    }
                    if (TheMap.NavCsvFeatures.Where(x => x.ColumnValues["Implantation Realisée"] == "non") != null)
                    {
                        // When every point is already marked "oui", nothing more happens and the
                        // current point stays.
                        if (TheMap.NavCsvFeatures.Where(x => x.ColumnValues["Implantation Realisée"] == "non").Any())
                        {
                            var nextFeature = TheMap.NavCsvFeatures.Where(x => x.ColumnValues["Implantation Realisée"] == "non").First();
                            foreach (var layer in TheMap.BkgOverlay.Layers)
                            {
                                if (layer.IsVisible)
                                {
                                    if (layer is FeatureLayer fl)
                                    {
                                        // The next point is looked up by Id in each visible
                                        // feature layer of the background. The first layer that
                                        // has it starts navigation, and the remaining layers are
                                        // not searched.
                                        var s = fl.QueryTools.GetFeatureById(nextFeature.Id, ReturningColumnsType.NoColumns);
                                        if (s != null)
                                        {
                                            TheMap.Navigation(s, true);
                                            break;
                                        }
                                    }
                                }
                            }
                            // The list's point becomes current even when no visible layer
                            // contained it, so the next press marks it done.
                            TheMap.NavCsvFeature = nextFeature;
                        }
                    }
                };

                // Repeats the last object's class and attributes without the attribute screen and
                // starts GPS recording.
                fabCreateRepeatLast.Click += (o, e) =>
                {
                    CloseFabMenu();
                    CreateObjectAndRepeatLastAttr();
                };

                fabManageLayers.Click += (o, e) =>
                {
                    CloseFabMenu();
                    OpenManageLayers();
                };

                // The navigation screen returns a target coordinate, handled under
                // NavigationRequest.
                fabNavigation.Click += (o, e) =>
                {
                    CloseFabMenu();
                    Intent intentAction = new Intent();
                    intentAction.SetClass(this, typeof(NavigationEditActivity));
                    StartActivityForResult(intentAction, NavigationRequest);
                };

                // a semi-transparent layer behind the fab menu to display it as open
                // we can use it to close the menu by clicking outside the buttons
                bgFabMenu.Click += (o, e) =>
                {
                    CloseFabMenu();
                };

                // One player is created here and restarted for every kept vertex.
                _playerBeep = MediaPlayer.Create(this, Resource.Raw.Tring);

                // Each device is set up in its own try. A missing or disabled Bluetooth adapter is
                // reported without stopping the rest of OnCreate.
                try
                {
                    System.Console.WriteLine("> InitRD8000");
                    InitRD8000();
                }
                catch (Exception e)
                {
                    DisplayException(e.Message);
                }

                try
                {
                    System.Console.WriteLine("> InitLaser");
                    InitLaser();
                }
                catch (Exception e)
                {
                    DisplayException(e.Message);
                }

                // Elapsed runs on a pool thread every second. The timer is only created here and
                // is not started.
                _tmrGps = new System.Timers.Timer(1000.0);
                _tmrGps.Elapsed += onTimer_tick;

                // to record the stats used for saving the target feature (Edit mode)
                TheMap.AndroidMap.TrackOverlay.VertexAdded += (sender, e) =>
                {
                    _endVertex = e.AddedVertex;
                };

                // Ending a track by long press switches the drawing to edit mode.
                TheMap.AndroidMap.TrackOverlay.TrackEnded += TrackOverlayOnTrackEnded;

                // The recorder fragment is part of the layout, so it is found by id rather than
                // added.
                Magneto = (MagnetoFragment)FragmentManager.FindFragmentById(Resource.Id.fragmentMagnetoLayout);

                // create a custom overlay for layer edition event tracking and add it to the AndroidMap control
                _snapToLayerEditInteractiveOverlay = new SnapToLayerEditInteractiveOverlay
                {
                    Map = TheMap,
                    PlayerAccrochage = MediaPlayer.Create(this, Resource.Raw.MagnetoLock),
                    ControlPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.PaleGoldenrod), new GeoPen(GeoColor.StandardColors.Black), 8),
                    DraggedControlPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(GeoColor.StandardColors.Red), new GeoPen(GeoColor.StandardColors.Orange, 2), 10),
                    ToleranceType = ToleranceCoordinates.Screen,
                    Tolerance = _snapToGrid ? SnapDistance : 0
                };

                // le edit mode overlay doit rester le dernier, sinon lors du déplacement d'un sommet
                //  l'overlay des distances disparait a cause de l'instance unique d'EditSnappingOverlay
                var index = GetInteractiveOverlayIndex(TheMap.AndroidMap.InteractiveOverlays, TheMap.AndroidMap.EditOverlay);
                // The snapping overlay takes the old edit overlay's exact slot. Its position in
                // the list decides its drawing and event order, and the existing note requires it
                // to stay last.
                TheMap.AndroidMap.InteractiveOverlays.RemoveAt(index);
                TheMap.AndroidMap.InteractiveOverlays.Insert(index, _snapToLayerEditInteractiveOverlay);
                // EditOverlay now points at the snapping overlay, so every later EditOverlay
                // access in this class reaches it.
                TheMap.AndroidMap.EditOverlay = _snapToLayerEditInteractiveOverlay;

                // needed to trigger the setting of the new overlay as the current edit overlay
                TheMap.AndroidMap.EditOverlay.CalculateAllControlPoints();
                // Redraws with the replaced overlay in place.
                TheMap.AndroidMap.Refresh();

                // at startup, no project are opened
                CloseProject();
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
            }
        }

        /// <summary>
        /// Starts a new object of the last object's class without the attribute screen, copies the
        /// values of its visible and repeatable attributes from the last object, then starts GPS
        /// recording. Nothing happens when no object has been saved or cleared since the project
        /// opened.
        /// </summary>
        private void CreateObjectAndRepeatLastAttr()
        {
            if (lastCreatedObject != null)
            {
                // The attribute screen is skipped by the third argument, so the entity holds only
                // defaults before the copy below.
                CreateObject(lastCreatedObject.classe, false, false);
                fdiClass fdiClass = ProjectControler.CurrentDico.GetClassByName(ProjectControler.CurrentAgiEntity.classe);

                if (fdiClass != null)
                {
                    foreach (fdiAttribute dicAttribute in fdiClass.Attributes)
                    {
                        // Hidden or non-repeatable attributes keep the defaults just filled in.
                        if (dicAttribute.Visible && dicAttribute.Repeatable)
                        {
                            ProjectControler.CurrentAgiEntity.Attrib[dicAttribute.Name] = lastCreatedObject.Attrib[dicAttribute.Name];
                        }
                    }

                }
                StartRecordingGPS();
            }
        }

        /// <summary>
        /// The layer list's result is handled under layer_listRequest, which applies the filters
        /// again.
        /// </summary>
        private void OpenManageLayers()
        {
            // start the edit attribute activity
            Intent i = new Intent(BaseContext, typeof(LayerListActivity));

            StartActivityForResult(i, layer_listRequest);
            OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutScaleOut);
        }

        /// <summary>
        /// Finds an overlay by reference in the list, giving -1 when it is absent.
        /// </summary>
        private int GetInteractiveOverlayIndex(GeoCollection<InteractiveOverlay> overlays, InteractiveOverlay overlay)
        {
            Int32 i;
            for (i = 0; i < overlays.Count; ++i)
            {
                InteractiveOverlay io = overlays[i];
                if (io == overlay)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The flag lets only the first end of a track move the shape into the edit overlay. It
        /// goes back to false when drawing is cleared or restarted.
        /// </summary>
        private void TrackOverlayOnTrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs trackEndedTrackInteractiveOverlayEventArgs)
        {
            if (!_shapeDrawed)
            {
                _shapeDrawed = true;
                onMagnetoDrawEditButton();
            }
        }

        /// <summary>
        /// Subscribes to the detector's readings when the detector setting is on. Prerequisites are
        /// checked in order: Bluetooth adapter present, adapter enabled, detector object available.
        /// Each missing one throws with its own message, which OnCreate catches and shows.
        /// OnDestroy unsubscribes.
        /// </summary>
        private void InitRD8000()
        {
            if (Global.getSetting_RD8000())
            {
                if (BluetoothAdapter.DefaultAdapter == null)
                {
                    throw new ApplicationException(GetString(Resource.String.bt_unavaillable));
                }
                else
                {
                    if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                    {
                        throw new ApplicationException(GetString(Resource.String.bt_must_be_activated));
                    }
                    else
                    {
                        if (Global.theRD8000 == null)
                        {
                            throw new ApplicationException(GetString(Resource.String.rd8000_impossible_to_open));
                        }
                        else
                        {
                            Global.theRD8000.OnChange += theRD8000_OnChange;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same checks as InitRD8000 for the laser, with laser-specific messages. Its readings only
        /// produce a toast.
        /// </summary>
        private void InitLaser()
        {
            if (Global.GetSetting_Laser())
            {
                if (BluetoothAdapter.DefaultAdapter == null)
                {
                    throw new ApplicationException(GetString(Resource.String.bt_unavaillable));
                }
                else
                {
                    if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                    {
                        throw new ApplicationException(GetString(Resource.String.bt_must_be_activated_laser));
                    }
                    else
                    {
                        if (Global.theLaser == null)
                        {
                            throw new ApplicationException(GetString(Resource.String.laser_impossible_to_open));
                        }
                        else
                        {
                            Global.theLaser.OnChange += theLaser_OnChange;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the GPS timer, which OnPause may have stopped, and refreshes the menu after a
        /// return from another screen.
        /// </summary>
        protected override void OnResume()
        {
            Debug("OnResume MapActivity");
            base.OnResume();

            _tmrGps.Start();
            MenuEnabler();
        }

        protected override void OnStart()
        {
            Debug("OnStart MapActivity");
            base.OnStart();
            // This sleeps the UI thread for one second on every start before the background
            // projection is reapplied.
            System.Threading.Thread.Sleep(1000);
            TheMap.SetBackgroundProjection(_backGroundProjection);
        }

        /// <summary>
        /// Builds the menu and keeps it in _mainMenu. The point counter starts hidden. MenuEnabler
        /// runs now because earlier calls found no menu. After a settings change,
        /// InvalidateOptionsMenu brings the activity back here.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            MenuInflater inflater = MenuInflater;

            inflater.Inflate(Resource.Menu.MainMenu, menu);

            _mainMenu = menu;

            SetActionBarCounter(-1, true);

            MenuEnabler();

            return true;
        }

        /// <summary>
        /// Shows or hides the vertex counter in the action bar. A negative value hides it,
        /// otherwise the value is displayed. The icon is ModeContinu when modecontinue is true and
        /// ModeSommet otherwise. While averaging, onTimerPosted passes the sample count with false,
        /// so 4 samples show 4 beside ModeSommet.
        /// </summary>
        private void SetActionBarCounter(int value, bool modecontinue)
        {
            _mainMenu.FindItem(Resource.Id.miCurrentNbPoints).ActionView.FindViewById<Button>(Resource.Id.btnCurrentNbPoints)
                .SetCompoundDrawablesWithIntrinsicBounds(modecontinue ? Resource.Drawable.ModeContinu : Resource.Drawable.ModeSommet, 0, 0, 0);
            if (value < 0)
            {
                _mainMenu.FindItem(Resource.Id.miCurrentNbPoints).SetVisible(false);
            }
            else
            {
                _mainMenu.FindItem(Resource.Id.miCurrentNbPoints).ActionView.FindViewById<Button>(Resource.Id.btnCurrentNbPoints).Text = value.ToString();
                _mainMenu.FindItem(Resource.Id.miCurrentNbPoints).SetVisible(true);
            }
        }

        /// <summary>
        /// Brings menu items, the title and the repeat-last button in line with the open project
        /// and the licence. It is called after most state changes, including from OpenProjectCore
        /// through RunOnUiThread.
        /// </summary>
        private void MenuEnabler()
        {
            // The menu is created after OnCreate, so calls made earlier do nothing.
            if (_mainMenu == null)
            {
                return;
            }

            // With a project open, the title becomes its name and creating or opening another
            // project is blocked. Exports are gated by the licence checks below: some need only a
            // valid serial, others also need a maintenance date past a set threshold.
            if (ProjectControler.CurrentAgi != null)
            {
                Title = ProjectControler.CurrentAgi.name;
                _mainMenu.FindItem(Resource.Id.miCreateProject).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miOpenProject).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miCloseProject).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miExportCSV).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miExportAndShare).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miCreateProjectAndAnnexes).SetEnabled(LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 12, 1));
                _mainMenu.FindItem(Resource.Id.miImportGazTracker).SetEnabled(LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 10, 1));
                _mainMenu.FindItem(Resource.Id.miExportCSVLayout).SetEnabled(LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0);
                _mainMenu.FindItem(Resource.Id.miExportDXF).SetEnabled(LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 10, 1));
                _mainMenu.FindItem(Resource.Id.miExportSHP).SetEnabled(LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0);
                _mainMenu.FindItem(Resource.Id.miExportGeoJson).SetEnabled(LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 10, 1));
            }
            else
            {
                Title = @"ObsaNex";
                // Without a project every project action is off and the recorder panel is
                // disabled.
                _mainMenu.FindItem(Resource.Id.miCreateProject).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miOpenProject).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miCloseProject).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miExportAndShare).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miCreateProjectAndAnnexes).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miExportDXF).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miExportGeoJson).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miExportSHP).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miImportGazTracker).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miExportCSVLayout).SetEnabled(false);
                _mainMenu.FindItem(Resource.Id.miExportCSV).SetEnabled(false);
                Magneto.SetMode(MagnetoFragment.MagnetoMode.Disabled, false);
            }

            // These three are disabled on every call and enabled again only with a valid serial,
            // so a licence change takes effect at the next call.
            _mainMenu.FindItem(Resource.Id.miUserDefinedBackGround).SetEnabled(false);
            _mainMenu.FindItem(Resource.Id.miCadastreWebBrowser).SetEnabled(false);
            _mainMenu.FindItem(Resource.Id.miCadastreWMS).SetEnabled(false);

            if (LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0)
            {
                _mainMenu.FindItem(Resource.Id.miUserDefinedBackGround).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miCadastreWebBrowser).SetEnabled(true);
                _mainMenu.FindItem(Resource.Id.miCadastreWMS).SetEnabled(true);
            }

            // The cadastre browser and Geoportail entries are shown only for the French language
            // setting.
            if (Global.getSetting_Language() != "francais")
            {
                _mainMenu.FindItem(Resource.Id.miCadastreWebBrowser).SetVisible(false);
                _mainMenu.FindItem(Resource.Id.miGeoportail).SetVisible(false);
            }

            // When the test holds, the repeat-last button is centred on the main button's anchor
            // and slid up one first step.
            if (LicenceHelper.AndroidSerialNumberOK(Global.getSetting_ProductKey(), Global.DeviceId) > 0 && LicenceHelper.MaintenanceDate(Global.getSetting_ProductKey()) > new DateTime(2019, 8, 1)
                && Global.getSetting_BtnAccesRapide() && lastCreatedObject != null)
            {
                int[] bgMenuLocation = new int[2];
                bgFabMenu.GetLocationOnScreen(bgMenuLocation);

                // With no drop recorded yet, the main button's current centre, relative to the
                // background view, is used as the anchor.
                if (fabMainX <= 0 || fabMainY <= 0)
                {
                    int[] fabLocation = new int[2];
                    fabMain.GetLocationOnScreen(fabLocation);

                    // For example, a button at screen x 900 and 112 wide, with the background at
                    // screen x 20, gives fabMainX = 900 − 20 + 56 = 936.
                    fabMainX = fabLocation[0] - bgMenuLocation[0] + (fabMain.Width / 2);
                    fabMainY = fabLocation[1] - bgMenuLocation[1] + (fabMain.Height / 2);
                }

                fabCreateRepeatLast.SetX(fabMainX - (fabCreateRepeatLast.Width / 2));
                fabCreateRepeatLast.SetY(fabMainY - (fabCreateRepeatLast.Height / 2));

                fabCreateRepeatLast.Visibility = ViewStates.Visible;
                fabCreateRepeatLast.Animate().TranslationYBy(-this.Resources.GetDimension(Resource.Dimension.fab_translate_first)).Rotation(0f);
            }
        }

        /// <summary>
        /// Handles the options menu. Handled items return true, and unknown ids return false so the
        /// default handling runs. Screens started here report back through OnActivityResult by
        /// request code.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.miAutoCenter:
                    // The icon reflects the new state.
                    _autoCenter = !_autoCenter;
                    item.SetIcon(_autoCenter ? Resource.Drawable.auto_centre_actif : Resource.Drawable.auto_centre_inactif);
                    return true;

                case Resource.Id.miClearFilter:
                    // Asks before clearing. Only the positive button clears the layer filters.
                    AlertDialog.Builder alertFilter = new AlertDialog.Builder(this);
                    alertFilter.SetTitle(Resource.String.EmptyFilterTitle);
                    alertFilter.SetMessage(Resource.String.EmptyFilterMessage);

                    alertFilter.SetPositiveButton(Resource.String.OkFr, (senderAlert, arg) =>
                    {
                        clearFilters();
                    });

                    alertFilter.SetNegativeButton(Resource.String.NoFr, (senderAlert, arg) =>
                    {
                        return;
                    });

                    Dialog dialogFilter = alertFilter.Create();
                    dialogFilter.Show();
                    return true;
                case Resource.Id.miCreateProject:
                    Intent intentProject = new Intent(BaseContext, typeof(CreateProjectActivity));
                    // The new project name is suggested from the local time as 14 digits, from the
                    // year down to the second.
                    intentProject.PutExtra("InitialName", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    StartActivityForResult(intentProject, CreateProjectRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miOpenProject:
                    // Opens the file browser on the project folder, limited to .agi files. The
                    // chosen path comes back in the FileNames extra.
                    Intent intentOpenAgi = Helpers.OpenBrowser(this, false, Global.GetProjectFolder, "*.agi",
                        false, false, false, false, null, GetString(Resource.String.title_open_project));
                    StartActivityForResult(intentOpenAgi, OpenProjectRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);

                    return true;

                // Exploration reuses OpenProjectRequest, so a file picked there is opened as a
                // project.
                case Resource.Id.miExploration:
                    Intent intentExploration = Helpers.OpenBrowser(this, true, Global.UserFolder, "*.*",
                    true, false, true, true, null, null);
                    StartActivityForResult(intentExploration, OpenProjectRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miCloseProject:
                    CloseProject();
                    return true;

                case Resource.Id.miCreateProjectAndAnnexes:
                    // With CSV export on, the CSV screen runs first. Whatever it returns,
                    // CloseProjectAndShareRequest then exports, shares and closes.
                    if (Global.getSetting_ExportCSV())
                    {
                        Intent intentExportCsv = new Intent(BaseContext, typeof(ExportCSVActivity));
                        intentExportCsv.PutExtra("manualCSVExport", false);
                        StartActivityForResult(intentExportCsv, CloseProjectAndShareRequest);
                        OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    }
                    else
                    {
                        // Without CSV export, sharing and closing happen at once and in that
                        // order, so the project is still open while exporting.
                        ExportAndShare();
                        CloseProject();
                    }

                    return true;

                case Resource.Id.miGeodetic:
                    ToastInTimer(GetString(Resource.String.msg_new_background));
                    // The base map changes, then the user background files, if any, are opened
                    // again on top.
                    TheMap.OpenBackground(BackgroundEnumStyle.OpenStreetMap, null, false, 0);
                    LoadUserBackground();
                    return true;

                case Resource.Id.miROAD:
                    ToastInTimer(GetString(Resource.String.msg_new_background));
                    TheMap.OpenBackground(BackgroundEnumStyle.GoogleMapRoad, null, false, 0);
                    LoadUserBackground();
                    return true;

                case Resource.Id.miGeoportail:
                    // All three stored values must be present. Otherwise an error dialog appears
                    // and no screen opens.
                    if (Global.getGeoPortailData("GeoPortailKey") == "" || Global.getGeoPortailData("GeoPortailLogin") == "" || Global.getGeoPortailData("GeoPortailPass") == "")
                    {
                        AlertDialog.Builder alertGeoportailErr = new AlertDialog.Builder(this);
                        alertGeoportailErr.SetTitle(Resource.String.geoportailerr);
                        alertGeoportailErr.SetMessage(Resource.String.geoportailkeyerr);

                        alertGeoportailErr.SetPositiveButton(Resource.String.OkFr, (senderAlert, arg) =>
                        {
                            return;
                        });

                        Dialog dialogr = alertGeoportailErr.Create();
                        dialogr.Show();
                        return true;
                    }
                    else
                    {
                        Intent intentOther = new Intent();
                        intentOther.SetClass(this, typeof(WMSLayerActivity));
                        // The geoportail extra is set to true for this entry only.
                        intentOther.PutExtra("geoportail", true);
                        StartActivityForResult(intentOther, WMSRequest);
                        OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    }
                    return true;

                case Resource.Id.miOther:
                    ToastInTimer(GetString(Resource.String.msg_new_background));
                    TheMap.OpenBackground(BackgroundEnumStyle.GoogleMapAerien, null, false, 0);
                    LoadUserBackground();
                    return true;

                case Resource.Id.miCadastreWMS:
                    Intent intentWMS = new Intent();
                    intentWMS.SetClass(this, typeof(WMSLayerActivity));
                    // The cadastre extra is false here and true for the web browser entry, which
                    // otherwise starts the same screen.
                    intentWMS.PutExtra("cadastre", false);
                    StartActivityForResult(intentWMS, WMSRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miCadastreWMSLastChoice:
                    // Replays the last WMS choice kept in settings: URL, version, maximum width,
                    // and JSON arrays of layer and style names. Nothing happens when no URL was
                    // stored.
                    if (!string.IsNullOrEmpty(Global.getWMSUrl()))
                    {
                        TheMap.AddWms(Global.getWMSUrl(), Global.getWMSVersion(), Global.getWMSServerMaxWidth(), JsonConvert.DeserializeObject<List<string>>(Global.getWMSLayers()), JsonConvert.DeserializeObject<List<string>>(Global.getWMSStyles()), false);
                    }
                    return true;

                case Resource.Id.miCadastreWebBrowser:
                    Intent intentWebBrowser = new Intent();
                    intentWebBrowser.SetClass(this, typeof(WMSLayerActivity));
                    intentWebBrowser.PutExtra("cadastre", true);
                    StartActivityForResult(intentWebBrowser, WMSRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miUserDefinedBackGround:
                    // The picker starts in the last background folder if there is one, accepts
                    // several file types, and receives the current background names.
                    Intent intent = Helpers.OpenBrowser(this, true, string.IsNullOrEmpty(lastBackgroundPath) ? Global.UserFolder : lastBackgroundPath, "*.tif|*.shp|*.agi|*.kml|*.gpx|*.jpg|*.jp2|*.png|*.csv|*.json|*.geojson|*.dxf",
                        true, true, false, true, TheMap.BkgFileNames, GetString(Resource.String.open_background_map));
                    StartActivityForResult(intent, UserDefinedBackGroundRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miSansFdP:
                    // Clears the user background list and shows no background.
                    bkgdFiles = null;
                    TheMap.OpenBackground(BackgroundEnumStyle.None, bkgdFiles, false, 0);
                    return true;

                case Resource.Id.miMeasure:
                    // chosen again, it ends measuring and clears the measured points
                    TheMap.MeasureDistanceBetweenLocationMode = !TheMap.MeasureDistanceBetweenLocationMode;
                    return true;

                case Resource.Id.miConfig:
                    // When settings return, OnActivityResult reapplies the configuration and
                    // rebuilds the menu.
                    Intent intentAction = new Intent();
                    intentAction.SetClass(this, typeof(PreferenceWithHeadersActivity));
                    StartActivityForResult(intentAction, ConfigurationRequest);
                    return true;

                case Resource.Id.miDocumentation:
                    var uriPdfInstruction = Android.Net.Uri.Parse("http://fr.calameo.com/read/0030701912d2907918b27");
                    // Opens the documentation in whatever app handles ACTION_VIEW for it.
                    Intent intentPDfinstruction = new Intent(Intent.ActionView, uriPdfInstruction);
                    this.StartActivity(intentPDfinstruction);
                    return true;

                case Resource.Id.miDebugDetecteur:
                    // Started without a request code, so nothing is handled on return.
                    Intent debugDetecteurIntent = new Intent();
                    debugDetecteurIntent.SetClass(this, typeof(DebugDetecteurActivity));
                    this.StartActivity(debugDetecteurIntent);
                    return true;

                case Resource.Id.miExportCSVLayout:
                    // The CSV screen returns a folder in FileNames, and the export goes into a
                    // sub-folder named after the project.
                    Intent intentExportCSV = new Intent(BaseContext, typeof(ExportCSVActivity));
                    StartActivityForResult(intentExportCSV, ExportCSVLayoutRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miExportDXF:
                    // Folder picker in the export folder. The chosen folder gets a sub-folder
                    // named after the project. DXF, GeoJSON and SHP all follow this pattern.
                    Intent intentexportDXF = Helpers.OpenBrowser(this, true, Global.GetExportFolder, "*.*",
                        false, false, false, true, null, null);
                    StartActivityForResult(intentexportDXF, ExportDXFRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miExportGeoJson:
                    Intent intentExportGeoJson = Helpers.OpenBrowser(this, true, Global.GetExportFolder, "*.*",
                        false, false, false, true, null, null);
                    StartActivityForResult(intentExportGeoJson, ExportGeoJsonRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miExportSHP:
                    Intent intentExportSHP = Helpers.OpenBrowser(this, true, Global.GetExportFolder, "*.*",
                        false, false, false, true, null, null);
                    StartActivityForResult(intentExportSHP, ExportSHPRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;

                case Resource.Id.miImportGazTracker:
                    // Opens the user folder filtered on CSV files. The chosen files are imported
                    // as Gastracker points.
                    Intent intentImportGazTracker = Helpers.OpenBrowser(this, true, Global.UserFolder, "*.csv|",
                        true, true, false, true, null, GetString(Resource.String.menu_import_gaz));
                    StartActivityForResult(intentImportGazTracker, ImportGazTrackerRequest);
                    OverridePendingTransition(Resource.Animation.fadeInScaleIn, Resource.Animation.fadeOutSlideLeft);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the export in a fresh ExportAndShare folder and hands it to the share chooser.
        /// Without compression each file is shared on its own. With compression the files are
        /// copied into typed sub-folders, zipped into one .agix archive, and that single file is
        /// shared. A project must be open, since paths and names come from
        /// ProjectControler.CurrentAgi.
        /// </summary>
        private void ExportAndShare()
        {
            // The zip entry naming further down relies on this folder name.
            string exportAndSharePath = System.IO.Path.Combine(Global.GetExportFolder, "ExportAndShare");

            //force refresh
            if (System.IO.Directory.Exists(exportAndSharePath))
            {
                // Deleting recursively drops files from an earlier export, which the file loops
                // below would otherwise attach again.
                Directory.Delete(exportAndSharePath, true);
            }

            System.IO.Directory.CreateDirectory(exportAndSharePath);

            if (!Global.getSetting_ExportCompressed())
            {
                // ACTION_SEND_MULTIPLE carries a list of URIs. The text/plain type is used for
                // every kind of file.
                Intent shareIntent = new Intent(Intent.ActionSendMultiple);
                shareIntent.SetType("text/plain");
                List<IParcelable> uris = new List<IParcelable>();

                if (Global.getSetting_ExportAGI())
                {
                    // The project file is shared from its place in the project folder and is not
                    // copied into the export folder.
                    Java.IO.File temp = new Java.IO.File(ProjectControler.CurrentAgi.fileName);
                    // The authority is the package name plus ".provider". It has to match the
                    // FileProvider declared for the app, otherwise GetUriForFile throws and the
                    // whole share fails.
                    Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, Android.App.Application.Context.PackageName + ".provider", temp);
                    uris.Add(uri);
                }

                if (Global.getSetting_ExportPhotos())
                {
                    foreach (var ent in ProjectControler.Entities)
                    {
                        foreach (var att in ent.Attrib)
                        {
                            // Photos are found by scanning every attribute value of every entity
                            // for a ".jpg" suffix. They are resolved under the project folder's
                            // sub-folder named after the project file without extension. A value
                            // that names a missing file is skipped silently.
                            if (att.Value.EndsWith(".jpg"))
                            {
                                string path = System.IO.Path.Combine(Global.GetProjectFolder,
                                    System.IO.Path.GetFileNameWithoutExtension(ProjectControler.CurrentAgi.fileName),
                                    att.Value);
                                if (System.IO.File.Exists(path))
                                {
                                    Java.IO.File temp = new Java.IO.File(path);
                                    Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, Android.App.Application.Context.PackageName + ".provider", temp);
                                    // One photo may be referenced by several attributes or
                                    // entities. Without this check the same URI would be shared
                                    // twice.
                                    if (!uris.Contains(uri))
                                    {
                                        uris.Add(uri);
                                    }
                                }
                            }

                        }
                    }
                }

                if (Global.getSetting_ExportSHP())
                {
                    // SHP and DXF go straight into the export folder.
                    TheMap.ExportShp(exportAndSharePath);
                }

                if (Global.getSetting_ExportDXF())
                {
                    TheMap.ExportDxf(exportAndSharePath);
                }

                if (Global.getSetting_ExportCSV())
                {
                    // In the uncompressed branch CSV and GeoJSON are exported to a path built from
                    // the project name inside the export folder (one CSV per layer goes into that
                    // folder). SHP and DXF are exported to the folder itself. Every file written
                    // is then attached by the loop below.
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, ProjectControler.CurrentAgi.name));
                    TheMap.ExportCsv(System.IO.Path.Combine(exportAndSharePath, ProjectControler.CurrentAgi.name));
                }

                if (Global.getSetting_ExportGeoJson())
                {
                    TheMap.ExportGeoJson(System.IO.Path.Combine(exportAndSharePath, ProjectControler.CurrentAgi.name));
                }

                // The files of the sub-folders (CSV per layer, GeoJSON) are attached too.
                string[] files = System.IO.Directory.GetFiles(exportAndSharePath, "*", SearchOption.AllDirectories);

                // Every file under the export folder, sub-folders included, is added as a
                // FileProvider URI. The project file and photos were already added above.
                foreach (string file in files)
                {
                    Java.IO.File temp = new Java.IO.File(file);
                    Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, Android.App.Application.Context.PackageName + ".provider", temp);
                    uris.Add(uri);
                }

                shareIntent.PutParcelableArrayListExtra(Android.Content.Intent.ExtraStream, uris);

                // Create and start the chooser
                StartActivity(Intent.CreateChooser(shareIntent, "Share via"));
            }
            else
            {
                // The compressed branch copies everything into sub-folders named agi, media, shp,
                // dxf, geojson and csv, which become folders inside the archive.
                if (Global.getSetting_ExportAGI())
                {
                    // The folder was just recreated, so this copy does not meet an existing file.
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "agi"));
                    System.IO.File.Copy(ProjectControler.CurrentAgi.fileName,
                        System.IO.Path.Combine(exportAndSharePath, "agi",
                            System.IO.Path.GetFileName(ProjectControler.CurrentAgi.fileName)));
                }

                if (Global.getSetting_ExportPhotos())
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "media"));
                    foreach (var ent in ProjectControler.Entities)
                    {
                        foreach (var att in ent.Attrib)
                        {
                            if (att.Value.EndsWith(".jpg"))
                            {
                                string path = System.IO.Path.Combine(Global.GetProjectFolder,
                                    System.IO.Path.GetFileNameWithoutExtension(ProjectControler.CurrentAgi.fileName),
                                    att.Value);

                                if (System.IO.File.Exists(path))
                                {
                                    // Overwrite is on because the same photo can be referenced by
                                    // several attributes. The copy keeps the attribute value as
                                    // its file name.
                                    System.IO.File.Copy(path, System.IO.Path.Combine(exportAndSharePath, "media", att.Value), true);
                                }
                            }

                        }
                    }
                }

                if (Global.getSetting_ExportSHP())
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "shp"));
                    TheMap.ExportShp(System.IO.Path.Combine(exportAndSharePath, "shp"));
                }

                if (Global.getSetting_ExportDXF())
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "dxf"));
                    TheMap.ExportDxf(System.IO.Path.Combine(exportAndSharePath, "dxf"));
                }

                if (Global.getSetting_ExportGeoJson())
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "geojson"));
                    TheMap.ExportGeoJson(System.IO.Path.Combine(exportAndSharePath, "geojson"));
                }

                if (Global.getSetting_ExportCSV())
                {
                    // With "ExportCSVFileByLayer" the CSV exporter gets the csv folder. Otherwise
                    // it gets a path named after the project file, so the output is grouped under
                    // that name.
                    if (Global.getSetting_ExportCSV("ExportCSVFileByLayer"))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "csv"));
                        TheMap.ExportCsv(System.IO.Path.Combine(exportAndSharePath, "csv"));
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(exportAndSharePath, "csv"));
                        TheMap.ExportCsv(System.IO.Path.Combine(exportAndSharePath, "csv",
                            System.IO.Path.GetFileNameWithoutExtension(ProjectControler.CurrentAgi.fileName)));
                    }
                }

                // The archive name is the project file name with an "x" appended, for example
                // "site.agi" becomes "site.agix". The sharing block below rebuilds the same path
                // to find it, so both expressions must stay identical.
                using (FileStream fos = new FileStream(System.IO.Path.Combine(exportAndSharePath, System.IO.Path.GetFileName(ProjectControler.CurrentAgi.fileName) + "x"), FileMode.Create))
                {
                    // The buffer is reused for every file. Each read copies at most 1024 bytes,
                    // and only the "length" bytes actually read are written to the entry.
                    ZipOutputStream zos = new ZipOutputStream(fos);
                    byte[] data = new byte[1024];

                    // Files are listed only after every export has been written.
                    foreach (string filename in System.IO.Directory.GetFiles(exportAndSharePath, "*", SearchOption.AllDirectories))
                    {
                        // The archive is written inside the same folder it is enumerating, so its
                        // own ".agix" file shows up in GetFiles. Skipping that suffix keeps the
                        // archive from trying to contain itself.
                        if (!filename.EndsWith(".agix"))
                        {
                            FileInfo fi = new FileInfo(filename);
                            Java.IO.FileInputStream fis = new Java.IO.FileInputStream(fi.FullName);
                            // The prefix "ExportAndShare/" is 15 characters, so the entry name is
                            // the path relative to the export folder. For example
                            // ".../ExportAndShare/shp/site.shp" becomes "shp/site.shp", which
                            // keeps the agi, media, shp, dxf, geojson and csv sub-folders inside
                            // the archive. Renaming the folder in Path.Combine at the top of
                            // ExportAndShare without changing this literal and its length would
                            // produce wrong entry names.
                            ZipEntry ze = new ZipEntry(filename.Substring(filename.LastIndexOf("ExportAndShare/") + 15));

                            zos.PutNextEntry(ze);
                            int length;
                            // Read returns -1 at the end of the file, which ends the loop.
                            while ((length = fis.Read(data)) > 0)
                            {
                                zos.Write(data, 0, length);
                                zos.Flush();
                            }
                            // Each input is closed before its entry is closed and the next file is
                            // opened.
                            fis.Close();

                            zos.CloseEntry();
                        }
                    }
                    // Closing the zip stream writes the archive's central directory, so the file
                    // is a valid zip only after this.
                    zos.Close();
                    fos.Close();
                }

                {
                    Java.IO.File FileLocation = new Java.IO.File(System.IO.Path.Combine(exportAndSharePath, System.IO.Path.GetFileName(ProjectControler.CurrentAgi.fileName) + "x"));

                    // The sharing intent is built only if the archive was actually written.
                    // Otherwise a message is shown instead of opening an empty chooser.
                    if (FileLocation.Exists())
                    {
                        Android.Net.Uri FilePath =
                            Android.Support.V4.Content.FileProvider.GetUriForFile(this, Android.App.Application.Context.PackageName + ".provider", FileLocation);
                        Intent shareIntent = new Intent(Intent.ActionSend);
                        shareIntent.SetType("text/plain");
                        shareIntent.PutExtra(Intent.ExtraStream, FilePath);
                        StartActivity(Intent.CreateChooser(shareIntent, "Share via"));
                    }
                    else
                        DisplayException("Problem while sharing");

                }
            }
        }

        #region Call de la KCarte et des fonctions de la KCarte

        /// <summary>
        /// Dispatches every result by request code. Most branches act only on Result.Ok. The
        /// settings, layer list, close-and-share and feature list branches act on any result, and
        /// the attribute branch also handles a cancel. Every exception is caught and shown as a
        /// message.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Returning from any started activity clears the background-GPS flag.
            // StartActivityForResult sets it again, and StartRecordingGPS also sets it.
            _gpsNeededInBackground = false;
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (requestCode == ConfigurationRequest)
                {
                    // the menu is made anew in the language of the settings
                    PreferenceWithHeadersActivity.ApplyLanguage(Resources);
                    // Rebuilding the menu runs OnCreateOptionsMenu again, so item states are reset
                    // and then set anew by MenuEnabler.
                    InvalidateOptionsMenu();
                    // Settings are read back into the fields and the altitude grid is reloaded.
                    ApplyConfig();
                    if (ProjectControler.CurrentAgi != null)
                    {
                        // An open project is reloaded without zooming, so new display settings
                        // such as symbol sizes and labels take effect.
                        OpenProject(ProjectControler.CurrentAgi.fileName, false);
                    }
                    // Settings may have toggled snapping, so the tolerance is updated on the
                    // existing overlay.
                    _snapToLayerEditInteractiveOverlay.Tolerance = _snapToGrid ? SnapDistance : 0;
                    MenuEnabler();
                }
                else if (requestCode == CreateProjectRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        // Both extras default to empty. An empty name creates nothing, and an
                        // empty dictionary name makes CreateProject use the default dictionary.
                        string fName = data.GetStringExtra("FileName") ?? "";
                        string fDico = data.GetStringExtra("Dico") ?? "";
                        if (!string.IsNullOrEmpty(fName))
                        {
                            ToastInTimer(string.Format(GetString(Resource.String.msg_new_project), fName));

                            if (_autoCenter)
                            {
                                // The next valid fix then centres the new project at zoom level
                                // 18.
                                _initialExtentSet = false;
                            }

                            CreateProject(fName, fDico);
                        }
                    }
                }
                else if (requestCode == OpenProjectRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        if (data.GetStringArrayExtra("FileNames") != null && data.GetStringArrayExtra("FileNames").Length > 0)
                        {
                            // Only the first picked file is opened.
                            string fName = data.GetStringArrayExtra("FileNames")[0];
                            if (!string.IsNullOrEmpty(fName))
                            {
                                ToastInTimer(string.Format(GetString(Resource.String.msg_open_file),
                                    System.IO.Path.GetFileName(fName)));

                                if (OpenProject(fName, true))
                                {
                                    // The recorder panel is set to Start only when opening
                                    // succeeded.
                                    Magneto.SetMode(MagnetoFragment.MagnetoMode.Start, false);
                                }
                            }
                        }
                    }
                }
                else if (requestCode == UserDefinedBackGroundRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        // The chosen files replace the whole previous list.
                        bkgdFiles = data.GetStringArrayExtra("FileNames");
                        LoadUserBackground();
                    }
                }
                else if (requestCode == WMSRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        // The WMS screen returns the server URL, version, maximum width and lists
                        // of layer and style names.
                        string url = data.GetStringExtra("url");
                        string serverVersion = data.GetStringExtra("serverVersion");
                        int serverMaxWidth = data.GetIntExtra("serverMaxWidth", 0);
                        IList<string> itemsValue = data.GetStringArrayListExtra("items");
                        IList<string> stylesValue = data.GetStringArrayListExtra("styles");
                        bool usegeoportail = data.GetBooleanExtra("usegeoportail", false);

                        // The value GMAPS is not a server. It selects the aerial base map instead
                        // of adding a WMS layer.
                        if (url == "GMAPS")
                        {
                            ToastInTimer(GetString(Resource.String.msg_new_background));
                            TheMap.OpenBackground(BackgroundEnumStyle.GoogleMapAerien, null, false, 0);
                        }
                        else
                        {
                            // Both calls differ only in the last flag, which follows
                            // usegeoportail.
                            if (usegeoportail)
                            {
                                TheMap.AddWms(url, serverVersion, serverMaxWidth, itemsValue.ToList(),
                                stylesValue.ToList(), true);
                            }
                            else
                            {
                                TheMap.AddWms(url, serverVersion, serverMaxWidth, itemsValue.ToList(),
                                stylesValue.ToList(), false);
                            }
                        }
                    }
                }
                else if (requestCode == layer_listRequest)
                {
                    // Filters chosen in the layer list are applied to the map.
                    LayerManager.Instance.Filter();
                    // The clear-filter item is shown only while some filtered layer is hidden or
                    // has a filter.
                    _mainMenu.FindItem(Resource.Id.miClearFilter).SetVisible(LayerManager.Instance.FilteredLayers.Any(x => !x.IsVisible) || LayerManager.Instance.FilteredLayers.Any(x => x.AgiFilters?.Any() == true));
                }
                else if (requestCode == CloseProjectAndShareRequest)
                {
                    // Runs whatever the CSV screen returned, a cancel included, then closes the
                    // project.
                    ExportAndShare();

                    CloseProject();
                }
                else if (requestCode == ExportCSVLayoutRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        string[] files = data.GetStringArrayExtra("FileNames");
                        if (files != null)
                        {
                            // The picker returns a directory. The export goes into a sub-folder
                            // named after the project inside it.
                            string fileName = files[0];
                            // For example, the picked folder /export and the project site give
                            // /export/site.
                            fileName = System.IO.Path.Combine(fileName, ProjectControler.CurrentAgi.name);
                            ToastInTimer(GetString(Resource.String.msg_export_csv_directory));

                            System.IO.Directory.CreateDirectory(fileName);
                            TheMap.ExportCsv(fileName);

                            ToastInTimer(GetString(Resource.String.msg_export_success));
                        }
                    }
                }
                else if (requestCode == ExportSHPRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        string[] files = data.GetStringArrayExtra("FileNames");
                        if (files != null)
                        {
                            string fileName = files[0];
                            fileName = System.IO.Path.Combine(fileName, ProjectControler.CurrentAgi.name);
                            // The same toast text is used for every export type.
                            ToastInTimer(GetString(Resource.String.msg_export_csv_directory));

                            System.IO.Directory.CreateDirectory(fileName);
                            TheMap.ExportShp(fileName);

                            ToastInTimer(GetString(Resource.String.msg_export_success));
                        }
                    }
                }
                else if (requestCode == ExportGeoJsonRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        string[] files = data.GetStringArrayExtra("FileNames");
                        if (files != null)
                        {
                            string fileName = files[0];
                            fileName = System.IO.Path.Combine(fileName, ProjectControler.CurrentAgi.name);
                            ToastInTimer(GetString(Resource.String.msg_export_csv_directory));

                            System.IO.Directory.CreateDirectory(fileName);
                            TheMap.ExportGeoJson(fileName);

                            ToastInTimer(GetString(Resource.String.msg_export_success));
                        }
                    }
                }
                else if (requestCode == ExportDXFRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        string[] files = data.GetStringArrayExtra("FileNames");
                        if (files != null)
                        {
                            string fileName = files[0];
                            fileName = System.IO.Path.Combine(fileName, ProjectControler.CurrentAgi.name);
                            ToastInTimer(GetString(Resource.String.msg_export_csv_directory));

                            System.IO.Directory.CreateDirectory(fileName);
                            TheMap.ExportDxf(fileName);

                            ToastInTimer(GetString(Resource.String.msg_export_success));
                        }
                    }
                }
                else if (requestCode == ImportGazTrackerRequest)
                {
                    if (resultCode == Result.Ok)
                    {

                        // Every picked file is imported in turn.
                        ImportGazTracker(data.GetStringArrayExtra("FileNames"));
                    }
                }
                else if (requestCode == NavigationRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        // Each missing extra falls back to 0.
                        PointShape targetLocation = new PointShape(
                            data.GetDoubleExtra("longitude", 0),
                            data.GetDoubleExtra("latitude", 0),
                            data.GetDoubleExtra("altitude", 0));

                        // The target is drawn on the map and the compass switches to this manual
                        // target.
                        TheMap.SetNavigationTarget(targetLocation.X, targetLocation.Y, targetLocation.Z);
                        setCompass(targetLocation);
                    }
                }
                else if (requestCode == btnStartRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        string agiClass = data.GetStringExtra("AgiClass") ?? "";
                        if (!string.IsNullOrEmpty(agiClass))
                        {
                            ToastInTimer(string.Format(GetString(Resource.String.msg_new_object), agiClass));
                            // A class picked in the chooser opens the attribute screen next.
                            CreateObject(agiClass, false);
                        }
                    }
                }
                else if (requestCode == eFeatureEditRequest)
                {
                    if (resultCode == Result.Ok)
                    {
                        // The attribute screen reports whether the object is recorded by GPS, the
                        // default, or placed on the map.
                        bool isGps = data.GetBooleanExtra("GPS", true);
                        if (isGps)
                        {
                            StartRecordingGPS();
                        }
                        else
                        {
                            // For map placement the screen may also return a coordinate.
                            _currentAgiClassForCreation = data.GetStringExtra("AgiClass") ?? "";
                            double latitude = data.GetDoubleExtra("Latitude", 0);
                            double longitude = data.GetDoubleExtra("Longitude", 0);
                            if (!string.IsNullOrEmpty(_currentAgiClassForCreation))
                            {
                                // A latitude or longitude of exactly 0 is treated as no position
                                // given. The user then draws the shape on the map instead.
                                if (latitude != 0 && longitude != 0)
                                {
                                    Proj4Projection projection = ProjectionManager.GetProjection(TheMap.UserBackgroundProjection, TheMap.CurrentProjectionName == "GoogleMap" ? ProjectionManager.ProjectionStyleGoogle : TheMap.UserBackgroundProjection);

                                    // Without a projection the values go straight into the vertex,
                                    // longitude as X and latitude as Y. Otherwise they are converted
                                    // from the background projection.
                                    Vertex v = (projection == null ? new Vertex(longitude, latitude) : projection.ConvertToExternalProjection(longitude, latitude));

                                    // The typed point goes straight into the track layer, is
                                    // switched to edit mode and saved at once, so no drawing is
                                    // needed.
                                    TheMap.AndroidMap.TrackOverlay.TrackShapeLayer.InternalFeatures.Add(
                                        new Feature(v));
                                    _shapeDrawed = true;
                                    onMagnetoDrawEditButton();
                                    onMagnetoSaveButton();
                                }
                                else
                                {
                                    // Without coordinates, drawing starts in the track mode of the
                                    // class.
                                    _shapeDrawed = false;
                                    onMagnetoDrawEditButton();
                                }
                            }
                        }
                    }
                    else
                    {
                        // A cancelled attribute screen drops the new entity, which was never added
                        // to the document.
                        ProjectControler.CurrentAgiEntity = null;
                    }
                }
                else if (requestCode == btnAgiListRequest)
                {
                    // The list may close without data. The values then stay empty, and the final
                    // else saves and reloads.
                    string ReGPS = "";
                    string ReCarte = "";
                    string Select = "";
                    if (data != null)
                    {
                        ReGPS = data.GetStringExtra("ReGPS") ?? "";
                        ReCarte = data.GetStringExtra("ReCarte") ?? "";
                        Select = data.GetStringExtra("Select") ?? "";
                    }

                    if (ReGPS == "1")
                    {
                        // Re-recording a line by GPS clears its vertices first. A surface keeps
                        // its vertices and a point restarts recording, with the offset step
                        // triggered when an offset is active.
                        if (ProjectControler.CurrentAgiEntity.type == GsiShapeType.Ligne)
                        {
                            // The line's old vertices are cleared before recording replaces them.
                            ProjectControler.CurrentAgiEntity.objGeo.clearSommet();
                            StartRecordingGPS();
                        }
                        else if (ProjectControler.CurrentAgiEntity.type == GsiShapeType.Surface)
                        {
                            StartRecordingGPS();
                        }
                        else
                        {
                            // A point restarts recording. With an offset active, averaging starts
                            // at once through onMagnetoSommetButton, since the recorder is not in
                            // Sommet mode at that moment.
                            StartRecordingGPS();
                            if (ProjectControler.applyDeportSimple || ProjectControler.applyDeportDouble)
                            {
                                onMagnetoSommetButton();
                            }
                        }
                    }
                    else if (ReCarte == "1")
                    {
                        // Redraws the entity's geometry on the map.
                        ContinueNumerisation();
                    }
                    else if (ReCarte == "2")
                    {
                        // The replayed track is ended at once, so the shape goes straight into the
                        // edit overlay for vertex changes. The flag makes a later clear do the
                        // same.
                        _underGeometryEdit = true;
                        ContinueNumerisation();
                        onMagnetoSaveButton();
                    }
                    else if (Select == "1" || Select == "2")
                    {
                        //Supprimer la mécanique de la sélection pour gérer plus facilement le crash de certaines entités
                        var tempA = ProjectControler.CurrentAgiEntity;
                        ProjectControler.CurrentAgiEntity = tempA;
                    }
                    else
                    {
                        // Any other return saves the document and reloads it, so changes made in
                        // the list are drawn.
                        ProjectControler.CurrentAgi.Save();
                        OpenProject(ProjectControler.CurrentAgi.fileName, false);
                    }
                    // Select "2" also saves and reloads the project after the branch above.
                    if (Select == "2")
                    {
                        ProjectControler.CurrentAgi.Save();
                        OpenProject(ProjectControler.CurrentAgi.fileName, false);
                    }
                }
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
            }
        }

        /// <summary>
        /// Imports Gastracker CSV files as point entities of the dictionary's point class of that
        /// name. Each data row gives one point with signal, quality, saturation, number and date
        /// attributes and a single vertex at its coordinate. Rows from all files are added to the
        /// document, which is saved once at the end and reopened with zoom.
        /// </summary>
        private void ImportGazTracker(string[] files)
        {
            fdiClass gazClass;
            try
            {
                // First throws when no point class named "Gastracker" exists, ignoring case. That
                // case is reported and the import stops.
                gazClass =
                    ProjectControler.CurrentDico.Classes.First(
                        x => x.Type == ClassType.Point && x.Name.Equals("Gastracker", StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception)
            {
                DisplayException(GetString(Resource.String.msg_unable_to_find_gaztracker_class));
                return;
            }

            if (gazClass != null)
            {
                foreach (string file in files)
                {
                    // The reader is disposed for each file, even when a row throws.
                    using (CSV_reader reader = new CSV_reader(file))
                    {
                        // The first line is the header and is only checked for its column count.
                        string[] line = reader.GetCSVLine();
                        // The header line must have exactly 7 columns, or the whole file is
                        // rejected. Data rows are then read without a column count check, and a
                        // short row throws out of the import.
                        if (line != null && line.Length == 7)
                        {
                            while ((line = reader.GetCSVLine()) != null)
                            {
                                agiEntity aoe = new agiEntity(new ao_point())
                                {
                                    classe = gazClass.Name,
                                    type = GsiShapeType.Point
                                };

                                // Each row gets the next default name of the class.
                                aoe.Attrib.Add("Name", ProjectControler.GetDefaultFeatureName(gazClass.Name));
                                aoe.Attrib.Add("signal", line[1]);
                                aoe.Attrib.Add("qualite", line[2]);
                                aoe.Attrib.Add("saturation", line[3]);
                                aoe.Attrib.Add("No", line[4]);
                                aoe.Attrib.Add("date", line[0]);

                                // The date column must match "dd/MM/yyyy, HH:mm:ss" exactly in the
                                // invariant culture, or parsing throws.
                                DateTime scanTime = DateTime.ParseExact(line[0], "dd/MM/yyyy, HH:mm:ss",
                                    CultureInfo.InvariantCulture);

                                // Column 6 is used as x and column 5 as y, both parsed with
                                // invariant culture, so a decimal point is expected.
                                agiPoint ap = new agiPoint(
                                    double.Parse(line[6],
                                    CultureInfo.InvariantCulture), double.Parse(line[5], CultureInfo.InvariantCulture))
                                {
                                    date = scanTime.ToString("yyyy-MM-dd"),
                                    time = scanTime.ToString("HH:mm:ss")

                                };

                                // The vertex is added to the list directly rather than through
                                // addSommet.
                                aoe.objGeo.ListeDesSommets.Add(ap);
                                // Entities go straight into the document, not through
                                // CurrentAgiEntity.
                                ProjectControler.CurrentAgi.entities.Add(aoe);
                            }
                        }
                        else
                        {
                            // A rejected file is reported, and the remaining files are still
                            // imported.
                            DisplayException(GetString(Resource.String.msg_invalid_file));
                        }
                    }
                }

                // Saving and reopening happen even when every file was rejected.
                ProjectControler.CurrentAgi.Save();
                OpenProject(ProjectControler.CurrentAgi.fileName, true);
            }
            else
            {
                DisplayException(GetString(Resource.String.msg_unable_to_find_gaztracker_class));
            }
        }

        /// <summary>
        /// Opens the user background files, remembers their folder for the next picker, and adds
        /// their layers to the filtered list. A null list does nothing. An empty array still opens
        /// the user background, without a toast.
        /// </summary>
        private void LoadUserBackground()
        {
            if (bkgdFiles != null)
            {
                if (bkgdFiles.Length > 0)
                {
                    ToastInTimer(string.Format(GetString(Resource.String.msg_open_file), System.IO.Path.GetFileName(bkgdFiles[0])));
                    lastBackgroundPath = System.IO.Path.GetDirectoryName(bkgdFiles[0]);
                }

                TheMap.OpenBackground(BackgroundEnumStyle.UserDefined, bkgdFiles.ToArray(), _transparency, _etiquette);
                // the background's layers join the layer list and its filters, as the project's do
                LayerManager.Instance.PopulateFilteredLayers();
                LayerManager.Instance.Filter();
            }
        }

        /// <summary>
        /// Divisor for the intermediate project save while recording.
        /// </summary>
        private readonly int backupIntermediaireCounter = 50;

        #endregion Call de la KCarte

        /// <summary>
        /// Restarts drawing of the current entity's geometry from what the map shows. A point is
        /// deleted and tapped again. A line or surface has its vertices replayed as taps and enters
        /// update mode with the vertex handlers attached. An entity with no map feature yet starts
        /// a plain drawing. The current entity must be set before calling.
        /// </summary>
        private void ContinueNumerisation()
        {
            _currentAgiClassForCreation = ProjectControler.CurrentAgiEntity.classe;
            if (!string.IsNullOrEmpty(_currentAgiClassForCreation))
            {
                _shapeDrawed = false;
                // GetFeatureFromAE gives null for an entity that is not on the map yet, such as
                // one never saved.
                Feature toEditFeature = TheMap.GetFeatureFromAE(ProjectControler.CurrentAgiEntity);

                if (toEditFeature != null && toEditFeature.GetWellKnownType() == WellKnownType.Point)
                {
                    ProjectControler.CurrentAgiEntity.objGeo.clearSommet();
                    // A point is re-edited by removing its entity and saving, then simulating a
                    // tap at its old position. The user then digitises it again from scratch.
                    ProjectControler.Entities.Remove(ProjectControler.CurrentAgiEntity);
                    ProjectControler.CurrentAgi.Save();
                    onMagnetoClearButton();
                    // In point track mode the tap adds the point at its old position.
                    TheMap.AndroidMap.TrackOverlay.SingleTap(new InteractionArguments
                    {
                        WorldX =
                        ((PointShape)toEditFeature.GetShape()).X,
                        WorldY = ((PointShape)toEditFeature.GetShape()).Y
                    });
                }
                if (toEditFeature != null && toEditFeature.GetWellKnownType() == WellKnownType.Line)
                {
                    // Draw mode is set first, so the track overlay is in the class's track mode
                    // before the taps.
                    onMagnetoDrawEditButton();
                    // Each original vertex is replayed as a tap on the track overlay to rebuild
                    // the shape for editing.
                    Collection<Vertex> vertices = ((LineShape)toEditFeature.GetShape()).Vertices;
                    for (int i = 0; i < vertices.Count; i++)
                    {
                        TheMap.AndroidMap.TrackOverlay.SingleTap(new InteractionArguments
                        {
                            WorldX = vertices[i].X,
                            WorldY = vertices[i].Y
                        });
                    }
                    TheMap.AndroidMap.Refresh();

                    // The deep copy lets edits change the working list while the entity keeps its
                    // saved vertices until the edit is saved.
                    SommetsToUpdate = ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets.CloneDeep();

                    _update = true;
                    // In update mode only vertex moves and removals are allowed. Rotating,
                    // resizing, dragging the whole shape or adding vertices from the edit overlay
                    // would not be reflected in SommetsToUpdate.
                    TheMap.AndroidMap.EditOverlay.CanRotate = false;
                    TheMap.AndroidMap.EditOverlay.CanResize = false;
                    TheMap.AndroidMap.EditOverlay.CanDrag = false;
                    TheMap.AndroidMap.EditOverlay.CanAddVertex = false;
                    // These handlers are attached every time a line or surface is re-edited. They
                    // are detached in onMagnetoSaveButton, and without that they would fire more
                    // than once per edit.
                    TheMap.AndroidMap.EditOverlay.VertexMoved += EditOverlay_VertexMoved;
                    TheMap.AndroidMap.EditOverlay.VertexMoving += EditOverlay_VertexMoving;
                    TheMap.AndroidMap.EditOverlay.VertexRemoving += EditOverlay_VertexRemoving;
                    TheMap.AndroidMap.EditOverlay.VertexAdding += EditOverlay_VertexAdding;
                    TheMap.AndroidMap.TrackOverlay.VertexAdded += TrackOverlay_VertexAdded;
                }
                if (toEditFeature != null && toEditFeature.GetWellKnownType() == WellKnownType.Polygon)
                {
                    onMagnetoDrawEditButton();
                    // Checking with Contains drops every repeated vertex, not only the closing
                    // one.
                    Collection<Vertex> vertices = new Collection<Vertex>();
                    // The closing vertex of the polygon ring repeats the first one. It is dropped
                    // here so the replayed taps do not close the ring twice.
                    foreach (Vertex v in ((PolygonShape)toEditFeature.GetShape()).OuterRing.Vertices)
                    {
                        if (!vertices.Contains(v))
                            vertices.Add(v);
                    }
                    for (int i = 0; i < vertices.Count; i++)
                    {
                        TheMap.AndroidMap.TrackOverlay.SingleTap(new InteractionArguments
                        {
                            WorldX = vertices[i].X,
                            WorldY = vertices[i].Y
                        });
                    }
                    TheMap.AndroidMap.Refresh();
                    SommetsToUpdate = ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets.CloneDeep();
                    // The stored surface vertex list also ends with the closing vertex. It is
                    // removed so indices line up with the replayed vertices. The save path appends
                    // SommetsToUpdate[0] again to re-close it.
                    SommetsToUpdate.RemoveAt(SommetsToUpdate.Count - 1);
                    _update = true;
                    TheMap.AndroidMap.EditOverlay.CanRotate = false;
                    TheMap.AndroidMap.EditOverlay.CanResize = false;
                    TheMap.AndroidMap.EditOverlay.CanDrag = false;
                    TheMap.AndroidMap.EditOverlay.CanAddVertex = false;
                    TheMap.AndroidMap.EditOverlay.VertexMoved += EditOverlay_VertexMoved;
                    TheMap.AndroidMap.EditOverlay.VertexMoving += EditOverlay_VertexMoving;
                    TheMap.AndroidMap.EditOverlay.VertexRemoving += EditOverlay_VertexRemoving;
                    TheMap.AndroidMap.EditOverlay.VertexAdding += EditOverlay_VertexAdding;
                    TheMap.AndroidMap.TrackOverlay.VertexAdded += TrackOverlay_VertexAdded;
                }
                // An entity with no map feature gets a plain drawing in its class's track mode.
                if (toEditFeature == null)
                {
                    onMagnetoDrawEditButton();
                }
            }
        }

        /// <summary>
        /// Finds which stored vertex an overlay vertex stands for. Overlay positions are in map
        /// units while SommetsToUpdate holds longitude and latitude, so the position is converted
        /// to WGS84 first when the map has a projection.
        /// </summary>
        private int FindIndexSommetsToUpdate(double x, double y)
        {
            PointShape targetPointShape;
            if (TheMap.Proj4ProjectionToWGS84 != null)
            {
                targetPointShape = TheMap.Proj4ProjectionToWGS84.ConvertToExternalProjection(
                new PointShape(x, y)) as PointShape;
            }
            else
            {
                targetPointShape = new PointShape(x, y);
            }

            int id = -1;
            for (int i = 0; i < SommetsToUpdate.Count; i++)
            {
                // Distances are measured in metres, with both points read as decimal degrees.
                PointShape currentPoint = new PointShape(SommetsToUpdate[i].x, SommetsToUpdate[i].y);
                double distance = targetPointShape.GetDistanceTo(currentPoint, GeographyUnit.DecimalDegree, DistanceUnit.Meter);
                // The tolerance is 1 mm between the edited vertex and a stored vertex (kept to 8
                // decimals of a degree). The loop does not break, so when several vertices coincide the
                // last one wins. The result is -1 when none match.
                if (Math.Abs(distance) < 0.001)
                {
                    id = i;
                }
            }
            return id;
        }


        private void EditOverlay_VertexAdding(object sender, VertexAddingEditInteractiveOverlayEventArgs e)
        {
        }

        /// <summary>
        /// Removing a vertex from the shape removes its match from the working list, keeping both
        /// in the same order. A vertex without a match is ignored.
        /// </summary>
        private void EditOverlay_VertexRemoving(object sender, VertexRemovingEditInteractiveOverlayEventArgs e)
        {
            var index = FindIndexSommetsToUpdate(e.RemovingVertex.X, e.RemovingVertex.Y);
            if (index >= 0)
            {
                SommetsToUpdate.RemoveAt(index);
            }
        }

        private void EditOverlay_VertexMoving(object sender, VertexMovingEditInteractiveOverlayEventArgs e)
        {
            var index = FindIndexSommetsToUpdate(e.MovingVertex.X, e.MovingVertex.Y);
            // A move that cannot be matched keeps the previous position index. The vertex saved in
            // VertexMoved may therefore be the one matched on an earlier move.
            position = index > -1 ? index : position;
        }

        /// <summary>
        /// Writes the moved vertex's new WGS84 position into SommetsToUpdate at index position.
        /// When the vertex lands exactly on a project point, that point's height and GPS quality
        /// values are copied too, so a snapped vertex inherits the measured data.
        /// </summary>
        private void EditOverlay_VertexMoved(object sender, VertexMovedEditInteractiveOverlayEventArgs e)
        {
            if (position >= 0)
            {
                PointShape newPoint;
                if (TheMap.Proj4ProjectionToWGS84 != null)
                {
                    newPoint = TheMap.Proj4ProjectionToWGS84.ConvertToExternalProjection(new PointShape(e.MovedVertex.X, e.MovedVertex.Y)) as PointShape;
                }
                else
                {
                    newPoint = new PointShape(e.MovedVertex.X, e.MovedVertex.Y);
                }

                // The lookup uses the map-unit position, while the comparisons below use the
                // converted one.
                agiEntity newPointEntity = TheMap.GetAgiEntityAtPoint(new PointShape(e.MovedVertex.X, e.MovedVertex.Y), false);
                if (newPointEntity != null)
                {
                    // Coordinates are compared through ToString. The GPS attributes of an existing
                    // point are copied only when its averaged position prints identically to the
                    // moved vertex.
                    if (newPointEntity.objGeo.MoyenneDesSommets.x.ToString() == newPoint.X.ToString())
                    {
                        if (newPointEntity.objGeo.MoyenneDesSommets.y.ToString() == newPoint.Y.ToString())
                        {
                            SommetsToUpdate[position].z_hae = newPointEntity.objGeo.MoyenneDesSommets.z_hae;
                            SommetsToUpdate[position].Speed = newPointEntity.objGeo.MoyenneDesSommets.Speed;
                            SommetsToUpdate[position].PrecisionH = newPointEntity.objGeo.MoyenneDesSommets.PrecisionH;
                            SommetsToUpdate[position].PrecisionV = newPointEntity.objGeo.MoyenneDesSommets.PrecisionV;
                            SommetsToUpdate[position].pdop = newPointEntity.objGeo.MoyenneDesSommets.pdop;
                            SommetsToUpdate[position].angle = newPointEntity.objGeo.MoyenneDesSommets.angle;
                            SommetsToUpdate[position].offsetH = newPointEntity.objGeo.MoyenneDesSommets.offsetH;
                            SommetsToUpdate[position].offsetV = newPointEntity.objGeo.MoyenneDesSommets.offsetV;
                            SommetsToUpdate[position].dgps = newPointEntity.objGeo.MoyenneDesSommets.dgps;
                            SommetsToUpdate[position].Sat = newPointEntity.objGeo.MoyenneDesSommets.Sat;
                        }
                    }
                }

                // The position is written in every case, whether or not values were copied.
                SommetsToUpdate[position].x = newPoint.X;
                SommetsToUpdate[position].y = newPoint.Y;
            }
        }

        /// <summary>
        /// Adds a vertex tapped during update mode to the working list. New vertices are appended
        /// at the end, whatever their place in the shape, and carry the current UTC date and time.
        /// Values are copied from a project point as in EditOverlay_VertexMoved.
        /// </summary>
        private void TrackOverlay_VertexAdded(object sender, VertexAddedTrackInteractiveOverlayEventArgs e)
        {
            PointShape newPoint;
            if (TheMap.Proj4ProjectionToWGS84 != null)
            {
                newPoint = TheMap.Proj4ProjectionToWGS84.ConvertToExternalProjection(new PointShape(e.AddedVertex.X, e.AddedVertex.Y)) as PointShape;
            }
            else
            {
                newPoint = new PointShape(e.AddedVertex.X, e.AddedVertex.Y);
            }

            agiPoint point = new agiPoint(newPoint.X, newPoint.Y) { date = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd"), time = DateTime.Now.ToUniversalTime().ToString("HH:mm:ss") };

            bool alreadyListed = false;

            foreach (agiPoint s in SommetsToUpdate)
            {
                // A tracked vertex that prints identically to an existing one is not added again.
                // This keeps the replay of original vertices from duplicating SommetsToUpdate.
                if (s.x.ToString() == point.x.ToString() && s.y.ToString() == point.y.ToString())
                {
                    alreadyListed = true;
                    break;
                }
            }
            if (!alreadyListed)
            {
                agiEntity newPointEntity = TheMap.GetAgiEntityAtPoint(new PointShape(e.AddedVertex.X, e.AddedVertex.Y), false);
                if (newPointEntity != null)
                {
                    if (newPointEntity.objGeo.MoyenneDesSommets.x.ToString() == newPoint.X.ToString())
                    {
                        if (newPointEntity.objGeo.MoyenneDesSommets.y.ToString() == newPoint.Y.ToString())
                        {
                            point.z_hae = newPointEntity.objGeo.MoyenneDesSommets.z_hae;
                            point.Speed = newPointEntity.objGeo.MoyenneDesSommets.Speed;
                            point.PrecisionH = newPointEntity.objGeo.MoyenneDesSommets.PrecisionH;
                            point.PrecisionV = newPointEntity.objGeo.MoyenneDesSommets.PrecisionV;
                            point.pdop = newPointEntity.objGeo.MoyenneDesSommets.pdop;
                            point.angle = newPointEntity.objGeo.MoyenneDesSommets.angle;
                            point.offsetH = newPointEntity.objGeo.MoyenneDesSommets.offsetH;
                            point.offsetV = newPointEntity.objGeo.MoyenneDesSommets.offsetV;
                            point.dgps = newPointEntity.objGeo.MoyenneDesSommets.dgps;
                            point.Sat = newPointEntity.objGeo.MoyenneDesSommets.Sat;
                        }
                    }
                }

                SommetsToUpdate.Add(point);
            }
        }

        /// <summary>
        /// Reads settings into fields and loads the altitude grid. Only the file name of the geoid
        /// setting is kept and looked up in the geoid folder, and a missing file gives a NullGrid.
        /// It runs in OnCreate and after the settings screen.
        /// </summary>
        private void ApplyConfig()
        {
            _usingCompass = Global.getSetting_UsingCompass();
            _transparency = Global.getSetting_Transparency();
            _etiquette = Global.getSetting_EtiquetteChoice();
            _snapToGrid = Global.getSetting_SnapToGrid();

            _freqGps = Global.getSetting_GpsFrequency();
            _precisionMaxGps = Global.getSetting_GpsPrecisionMax();
            _hauteurAntenne = Global.getSetting_GpsHauteurAntenne();

            _backGroundProjection = Global.getSetting_Projection();

            string szFileName = Global.getSetting_Geoide();
            var gi = System.IO.Path.Combine(Global.GetGeoidesFolder, System.IO.Path.GetFileName(szFileName));
            // For example, a setting of a/b/grid.gtx is looked for as grid.gtx in the geoid
            // folder.
            if (System.IO.File.Exists(gi))
            {
                TheMap.GrilleAltitude = new MntGrid(gi, false);
            }
            else
            {
                TheMap.GrilleAltitude = new NullGrid();
            }
        }

        private void onTimer_tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped before posting and restarted in the finally block of
            // onTimerPosted. A slow UI pass therefore never overlaps the next tick. Elapsed fires
            // off the UI thread, which is why the work goes through RunOnUiThread.
            _tmrGps.Stop();
            RunOnUiThread(onTimerPosted);
        }

        /// <summary>
        /// Asks what to do with a recording whose fix failed the precision check. Keep hides the
        /// counter and restarts drawing of the entity. Ignore only shows a toast. Cancel deletes
        /// the entity's vertices, removes it from the document, saves, and ends through
        /// onMagnetoSaveButton.
        /// </summary>
        private void DisplayLackOfPrecisionPopup()
        {
            if (_mustDisplayLackOfPrecisionPopup)
            {
                _mustDisplayLackOfPrecisionPopup = false;
                AlertDialog.Builder alertPointAdd = new AlertDialog.Builder(this);
                alertPointAdd.SetTitle(GetString(Resource.String.title_low_precision));
                alertPointAdd.SetMessage(GetString(Resource.String.msg_low_precision_keep_point));

                alertPointAdd.SetPositiveButton(GetString(Resource.String.keep_point),
                    (senderAlert, args) =>
                    {
                        SetActionBarCounter(-1, true);
                        ContinueNumerisation();
                        ToastInTimer(GetString(Resource.String.msg_point_added));
                    });

                alertPointAdd.SetNeutralButton(GetString(Resource.String.ignore_point),
                    (senderAlert, args) =>
                    {
                        ToastInTimer(GetString(Resource.String.msg_point_ignored));
                    });

                alertPointAdd.SetNegativeButton(GetString(Resource.String.CancelFr),
                    (senderAlert, args) =>
                    {
                        ProjectControler.CurrentAgiEntity.objGeo.clearSommet();
                        ProjectControler.Entities.Remove(ProjectControler.CurrentAgiEntity);
                        ProjectControler.CurrentAgi.Save();
                        onMagnetoSaveButton();
                    });

                Dialog dialogAddPoint = alertPointAdd.Create();
                dialogAddPoint.Show();
            }
        }

        /// <summary>
        /// Only one toast is kept. Each new message cancels the previous one, so messages replace
        /// each other instead of queueing.
        /// </summary>
        private Toast toast = null;

        private void ToastInTimer(string message)
        {
            toast?.Cancel();
            toast = Toast.MakeText(this, message, ToastLength.Short);
            toast.Show();
        }

        /// <summary>
        /// Same as above with a chosen duration, used for the longer laser message.
        /// </summary>
        private void ToastInTimer(string message, ToastLength duration)
        {
            toast?.Cancel();
            toast = Toast.MakeText(this, message, duration);
            toast.Show();
        }

        /// <summary>
        /// Calls of ToastNoGps since the last fresh fix.
        /// </summary>
        private int noGpsReceptionCounter;

        /// <summary>
        /// Warns about missing GPS. It is called on every tick without a valid or fresh fix, so at
        /// the one-second timer rate the warning starts after at least twelve seconds.
        /// </summary>
        private void ToastNoGps()
        {
            // The counter is post-incremented, so the warning first appears on the 12th
            // consecutive call without a fresh fix. From then on it appears on every call until a
            // new fix resets the counter.
            if (noGpsReceptionCounter++ > 10)
            {
                bool precisionPopupDisplayed = false;
                // While an object is being recorded only the popup path is taken, and no toast is
                // shown. The toast is for the other cases.
                if (Magneto.GetMode() == MagnetoFragment.MagnetoMode.Rec ||
                    Magneto.GetMode() == MagnetoFragment.MagnetoMode.Sommet)
                {
                    if (ProjectControler.CurrentAgiEntity != null)
                    {
                        DisplayLackOfPrecisionPopup();
                        precisionPopupDisplayed = true;
                    }
                }

                if (!precisionPopupDisplayed)
                {
                    // When no precision popup was shown, a toast is shown instead. Its text
                    // depends on whether the GPS is external or internal.
                    ToastInTimer(_gpsMode == GpsMode.External
                        ? GetString(Resource.String.msg_gps_external_not_connected)
                        : GetString(Resource.String.msg_gps_internal_not_available));
                }

                // The info line is emptied and only the projection code remains, in black.
                Color infoC = Color.Black;
                Magneto.SetInfos("",
                    "EPSG:" + TheMap.UserBackgroundProjection.ProjCode,
                    infoC);
            }
        }

        /// <summary>
        /// Fresh fixes since the last stored tracklog vertex.
        /// </summary>
        private int tracklogcounter;

        /// <summary>
        /// Handles one timer tick on the UI thread. A valid, fresh fix moves the map and marker,
        /// may add a tracklog vertex, and checks the level and precision alerts. While recording,
        /// it then adds a vertex, an averaging sample or nothing, depending on frequency, filter,
        /// licence and precision. Invalid or repeated fixes only feed the no-GPS warning. Errors
        /// are shown as messages.
        /// </summary>
        private void onTimerPosted()
        {
            try
            {
                if (!GpsCurrInfo.IsValid())
                {
                    ToastNoGps();
                    return;
                }

                if (Global.getSetting_CoordsGPSCourantes())
                {
                    // The coordinates fragment is created on the first tick and receives the fix
                    // from the next tick on.
                    SetCoordsGPSFragment(GpsCurrInfo);
                }
                else
                {
                    UnsetCoordsGPSFragment();
                }

                if (!_initialExtentSet)
                {
                    // The first valid fix after opening or creating a project centres the map at
                    // zoom level 18. Later fixes only follow it when auto-centre is on.
                    TheMap.CenterAt(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude, TheMap.AndroidMap.ZoomLevelSet.ZoomLevel18.Scale);
                    _initialExtentSet = true;
                }
                if (_autoCenter)
                {
                    // Follows the position only when auto-centre is on.
                    TheMap.CenterAtWithTolerance(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude);
                }

                // Work is done only when the fix actually changed, by position or by timestamp. A
                // receiver that repeats the same fix does not add duplicate vertices or tracklog
                // points. The -999 initial values guarantee the first valid fix counts as new.
                if (GpsCurrInfo.Longitude != _prevLongitude || GpsCurrInfo.Latitude != _prevLatitude || GpsCurrInfo.DtTime != _prevTime)
                {
                    // The GPS marker moves, and the horizontal accuracy is passed along.
                    TheMap.RefreshGpsLocation(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude, GpsCurrInfo.AccuracyH);
                    _prevLatitude = GpsCurrInfo.Latitude;
                    _prevLongitude = GpsCurrInfo.Longitude;
                    _prevTime = GpsCurrInfo.DtTime;
                    // A fresh fix resets the no-reception counter used by ToastNoGps.
                    noGpsReceptionCounter = 0;

                    //Tracklog part
                    if (ProjectControler.TracklogAgi != null)
                    {
                        if (ProjectControler.CurrentTracklogAgiEntity != null)
                        {
                            tracklogcounter++;
                            // One tracklog vertex is stored every TrackLog fresh fixes, and the
                            // tracklog file is saved each time. With TrackLog = 5, every fifth new
                            // fix is stored.
                            if (tracklogcounter >= ProjectControler.CurrentDico.TrackLog)
                            {
                                tracklogcounter = 0;

                                // Speed times 3.6 converts metres per second to kilometres per
                                // hour, so 2.5 becomes 9.
                                agiPoint agiGps = new agiPoint(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude)
                                {
                                    z_hae = GpsCurrInfo.GetZHAE(TheMap.GrilleAltitude, _hauteurAntenne),
                                    date = GpsCurrInfo.DtTime.ToString("yyyy-MM-dd"),
                                    time = GpsCurrInfo.DtTime.ToString("HH:mm:ss"),
                                    pdop = (float)GpsCurrInfo.PDop,
                                    dgps = GpsCurrInfo.DGps,
                                    Sat = GpsCurrInfo.NbSatUsed,
                                    Speed = GpsCurrInfo.Speed * 3.6f,
                                    PrecisionH = GpsCurrInfo.AccuracyH,
                                    PrecisionV = GpsCurrInfo.AccuracyV
                                };

                                ProjectControler.CurrentTracklogAgiEntity.objGeo.addSommet(agiGps);
                                // Only the tracklog document is saved here, not the project
                                // document.
                                ProjectControler.TracklogAgi.Save();
                            }
                        }
                    }

                    if (Global.getSetting_Niveau())
                    {
                        SetBubbleFragment();
                        // The bubble level value is multiplied by 10 before being compared with
                        // the configured maximum. A maximum of 0 disables the check. When the
                        // slope is too great the tick returns before any recording, so no vertex
                        // is taken.
                        if (Global.getSetting_NiveauMaximum() > 0 && Global.getSetting_NiveauMaximum() < BubbleFragment.Instance.CurrentNiveau * 10)
                        {
                            // The slope warning only shows while an object is being recorded. The
                            // return below applies in every mode.
                            if (Magneto.GetMode() == MagnetoFragment.MagnetoMode.Rec ||
                                Magneto.GetMode() == MagnetoFragment.MagnetoMode.Sommet)
                            {
                                if (ProjectControler.CurrentAgiEntity != null)
                                {
                                    ToastInTimer(GetString(Resource.String.msg_slope_too_important));
                                }
                            }

                            return;
                        }
                    }
                    else
                    {
                        // The level fragment is removed when its setting is off.
                        UnsetBubbleFragment();
                    }

                    if (Global.getSetting_GpsPrecisionMaxAlert())
                    {
                        // Each sound plays once per crossing of the precision threshold.
                        // wentOverPrecision remembers which side the last tick was on, so a long
                        // stretch of low precision beeps only once.
                        if (IsPrecisionValid() && wentOverPrecision)
                        {
                            // Precision came back, so the start sound plays once.
                            _playerMisc = MediaPlayer.Create(this, Resource.Raw.Magnetostart);
                            _playerMisc.Start();
                            wentOverPrecision = false;
                        }

                        if (!IsPrecisionValid() && !wentOverPrecision)
                        {
                            // Precision was lost, so the low-precision sound plays once.
                            _playerMisc = MediaPlayer.Create(this, Resource.Raw.LowPrecision);
                            _playerMisc.Start();
                            wentOverPrecision = true;
                        }
                    }

                    // Only Rec and Sommet modes record. In Pause mode the tick ends here.
                    if (Magneto.GetMode() == MagnetoFragment.MagnetoMode.Rec ||
                        Magneto.GetMode() == MagnetoFragment.MagnetoMode.Sommet)
                    {
                        if (ProjectControler.CurrentAgiEntity != null)
                        {
                            bool alreadySaved = false;
                            // Only one GPS fix out of every _freqGps timer ticks is kept. The
                            // counter is post-incremented and reset to 0 when recording starts or
                            // resumes, so with a frequency of 3 the fixes on ticks 0, 3, 6… are
                            // recorded. A frequency of 0 makes the modulo throw, and the catch
                            // below reports it.
                            if ((_impactCount++%_freqGps) == 0)
                            {
                                // An empty filter setting accepts any differential mode. Otherwise
                                // the fix's DiffMode name must match the setting exactly.
                                if (string.IsNullOrEmpty(Global.getSetting_FiltreGps()) ||
                                    GpsCurrInfo.DiffMode.ToString().Equals(Global.getSetting_FiltreGps()))
                                {
                                    // Without the pro licence, a fix reporting better than 10 cm
                                    // horizontal accuracy is refused before any vertex is added.
                                    // The whole tick is abandoned.
                                    if (GpsCurrInfo.AccuracyH > 0 && GpsCurrInfo.AccuracyH < 0.1 && !LicenceHelper.AndroidPro(Global.getSetting_ProductKey(), Global.DeviceId))
                                    {
                                        ToastInTimer(GetString(Resource.String.msg_gps_precision_max));
                                        return;
                                    }

                                    if (IsPrecisionValid())
                                    {
                                        // Same vertex contents as the tracklog vertex above, with
                                        // the ellipsoidal height from the grid and antenna height.
                                        agiPoint agiGps = new agiPoint(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude)
                                        {
                                            z_hae = GpsCurrInfo.GetZHAE(TheMap.GrilleAltitude, _hauteurAntenne),
                                            date = GpsCurrInfo.DtTime.ToString("yyyy-MM-dd"),
                                            time = GpsCurrInfo.DtTime.ToString("HH:mm:ss"),
                                            pdop = (float)GpsCurrInfo.PDop,
                                            dgps = GpsCurrInfo.DGps,
                                            Sat = GpsCurrInfo.NbSatUsed,
                                            Speed = GpsCurrInfo.Speed * 3.6f,
                                            PrecisionH = GpsCurrInfo.AccuracyH,
                                            PrecisionV = GpsCurrInfo.AccuracyV
                                        };

                                        // In vertex-averaging mode the fixes are collected instead
                                        // of being added to the entity. They become a single
                                        // averaged vertex in SaveMoyenneSommet.
                                        if (_modeMoyenneSommet)
                                        {
                                            // Samples are kept unchanged here. The offset is
                                            // applied once to their average in SaveMoyenneSommet.
                                            _moyenneSommets.Add(agiGps);
                                            fdiClass currentTypeClass = ProjectControler.CurrentDico?.GetClassByName(ProjectControler.CurrentAgiEntity.classe);
                                            // With AutoSave > 0, averaging ends by itself once
                                            // that many samples are collected. alreadySaved then
                                            // suppresses the usual beep.
                                            if (currentTypeClass != null && currentTypeClass.AutoSave > 0 && _moyenneSommets.Count >= currentTypeClass.AutoSave)
                                            {
                                                MoyenneSommets_End();
                                                alreadySaved = true;
                                            }
                                            else
                                            {
                                                // The counter shows the number of samples with the
                                                // averaging icon.
                                                SetActionBarCounter(_moyenneSommets.Count, false);
                                            }
                                        }
                                        else
                                        {
                                            // With a simple offset, the fix is moved by offsetH
                                            // metres toward the bearing "angle". Its height is
                                            // raised by offsetV. The offset values are stored on
                                            // the vertex so they can be traced later.
                                            if (ProjectControler.applyDeportSimple)
                                            {
                                                // The fix becomes a point with mean-sea-level height
                                                // for the offset, but only X and Y are taken back.
                                                // The height gets offsetV added to z_hae instead.
                                                PointShape gpsWgs84 = new PointShape(agiGps.x, agiGps.y, agiGps.getMSL(TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84));
                                                gpsWgs84 = ApplyOffset(gpsWgs84,
                                                    ProjectControler.offsetH, ProjectControler.angle);

                                                agiGps.x = gpsWgs84.X;
                                                agiGps.y = gpsWgs84.Y;
                                                agiGps.z_hae = agiGps.z_hae + ProjectControler.offsetV;
                                                agiGps.offsetH = ProjectControler.offsetH;
                                                agiGps.offsetV = ProjectControler.offsetV;
                                                agiGps.angle = ProjectControler.angle;
                                            }

                                            // The counter shows the entity's vertex count after
                                            // each addition.
                                            ProjectControler.CurrentAgiEntity.objGeo.addSommet(agiGps);
                                            SetActionBarCounter(
                                                ProjectControler.CurrentAgiEntity.objGeo.getNbSommet(), true);

                                            //Auto save
                                            fdiClass currentTypeClass = ProjectControler.CurrentDico.GetClassByName(ProjectControler.CurrentAgiEntity.classe);
                                            // A point entity with AutoSave > 0 ends its recording
                                            // automatically once it has that many vertices. The
                                            // offset flag is cleared first so it does not carry
                                            // over to the next object.
                                            if (ProjectControler.CurrentAgiEntity.type == GsiShapeType.Point &&
                                                (currentTypeClass.AutoSave > 0 &&
                                                    ProjectControler.CurrentAgiEntity.objGeo.getNbSommet() >=
                                                    currentTypeClass.AutoSave))
                                            {
                                                ProjectControler.applyDeportSimple = false;
                                                onMagnetoStopButton();
                                                return;
                                            }

                                            // Every 50 vertices the project is saved with the
                                            // entity added if needed. A crash during a long line
                                            // or surface then loses at most 49 vertices.
                                            if (ProjectControler.CurrentAgiEntity.objGeo.getNbSommet() % backupIntermediaireCounter == 0)
                                            {
                                                //saveintermediaire
                                                if (!ProjectControler.CurrentAgi.entities.Contains(ProjectControler.CurrentAgiEntity))
                                                {
                                                    ProjectControler.CurrentAgi.entities.Add(ProjectControler.CurrentAgiEntity);
                                                }

                                                ProjectControler.CurrentAgi.Save();
                                            }
                                        }

                                        // Points and averaging samples are drawn as separate
                                        // impact marks. Lines and surfaces redraw the whole
                                        // polyline from the entity's vertex list.
                                        if (ProjectControler.CurrentAgiEntity.type == GsiShapeType.Point || _modeMoyenneSommet)
                                        {
                                            // The mark is placed at the raw fix, not at the offset
                                            // position stored in the vertex.
                                            TheMap.AddGpsImpactPoint(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude);
                                        }
                                        else
                                        {
                                            // The polyline is redrawn from the full vertex list on
                                            // every kept vertex.
                                            TheMap.AddGpsImpactPolyline(ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets);
                                        }

                                        // stop mechanism for rd8000
                                        if (_isAutoRd8000MeasureInProgress)
                                        {
                                            // The automatic detector measure stops after its first
                                            // kept vertex, and no beep plays.
                                            onMagnetoStopButton();
                                            _isAutoRd8000MeasureInProgress = false;
                                        }
                                        else if (!alreadySaved)
                                        {
                                            // The beep plays for a kept vertex unless an automatic
                                            // detector measure just stopped or an average was
                                            // ended by AutoSave.
                                            _playerBeep.Start();
                                        }
                                    }
                                    else
                                    {
                                        // The error sound plays on every rejected fix, unlike the
                                        // once-per-crossing alert above.
                                        _playerMisc = MediaPlayer.Create(this, Resource.Raw.Erreur);
                                        _playerMisc.Start();
                                        // A fix rejected for precision plays the error sound and
                                        // offers the keep, ignore or cancel popup. The popup
                                        // appears only once per recording because
                                        // DisplayLackOfPrecisionPopup clears its flag.
                                        DisplayLackOfPrecisionPopup();
                                    }
                                }
                                else
                                {
                                    // A fix whose differential mode does not match the filter is
                                    // skipped, with a toast.
                                    ToastInTimer(GetString(Resource.String.Filter_no_save));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A repeated fix is treated like missing reception, so a receiver stuck on one
                    // fix also leads to the warning.
                    ToastNoGps();
                }
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
            }
            finally
            {
                // Every path out of onTimerPosted, including the early returns, restarts the
                // one-second timer. Removing this finally would stop GPS processing after the
                // first early return.
                _tmrGps.Start();
            }
        }

        /// <summary>
        /// Decides whether the current fix is precise enough to record. It also drives the alert
        /// sounds and the red info line in OnGpsChanged. With a maximum of 0.5 m, for example, a
        /// fix at 0.3 m passes.
        /// </summary>
        private bool IsPrecisionValid()
        {
            // A configured maximum of 0 means no limit, so every fix passes.
            if (Math.Abs(_precisionMaxGps) < 0.0001)
            {
                return true; // pas de max = continue sans avertissement ni consequences
            }
            // An accuracy of 0 means the receiver reported none. Such a fix is always treated as
            // imprecise, whatever the maximum.
            if (Math.Abs(GpsCurrInfo.AccuracyH) < 0.0001)
            {
                return false; // pas d'info de précision = ne jamais considerer comme précis
            }
            // The comparison is strict. With a maximum of 0.5 m, a fix reporting exactly 0.5 m is
            // rejected.
            return GpsCurrInfo.AccuracyH < _precisionMaxGps;
        }

        /// <summary>
        /// Makes a new entity of the named class current. A class unknown to the dictionary returns
        /// at once and leaves the current entity unchanged. Point, line and surface classes give an
        /// entity of that shape with antenna method, type and height from settings, and other class
        /// types set the current entity to null. Defaults are filled, detector values are added for
        /// a detector measure, and the attribute screen or recording follows unless
        /// showAttributeActivity is false.
        /// </summary>
        private void CreateObject(string agiClass, bool isRD8000Measure, bool showAttributeActivity = true)
        {
            fdiClass objectClass = ProjectControler.CurrentDico.GetClassByName(agiClass);

            if (objectClass == null)
            {
                return;
            }

            switch (objectClass.Type)
            {
                case ClassType.Point:
                    // AntennaHeight is written with invariant culture, so 1.8 stays 1.8 even where
                    // the decimal separator is a comma.
                    ProjectControler.CurrentAgiEntity = new agiEntity(new ao_point())
                    { classe = objectClass.Name, type = GsiShapeType.Point, AntennaMethod = Global.getSetting_MethodeAntenneGPS(), AntennaType = Global.getSetting_TypeAntenneGPS(), AntennaHeight = Global.getSetting_GpsHauteurAntenne().ToString(CultureInfo.InvariantCulture) };
                    break;
                case ClassType.Ligne:
                    ProjectControler.CurrentAgiEntity = new agiEntity(new ao_polyline())
                    { classe = objectClass.Name, type = GsiShapeType.Ligne, AntennaMethod = Global.getSetting_MethodeAntenneGPS(), AntennaType = Global.getSetting_TypeAntenneGPS(), AntennaHeight = Global.getSetting_GpsHauteurAntenne().ToString(CultureInfo.InvariantCulture) };

                    break;
                case ClassType.Surface:
                    ProjectControler.CurrentAgiEntity = new agiEntity(new ao_polygon())
                    { classe = objectClass.Name, type = GsiShapeType.Surface, AntennaMethod = Global.getSetting_MethodeAntenneGPS(), AntennaType = Global.getSetting_TypeAntenneGPS(), AntennaHeight = Global.getSetting_GpsHauteurAntenne().ToString(CultureInfo.InvariantCulture) };
                    break;
                default:
                    ProjectControler.CurrentAgiEntity = null;
                    break;
            }

            if (ProjectControler.CurrentAgiEntity != null)
            {
                ProjectControler.FillInDefaultAttributes(objectClass, ProjectControler.CurrentAgiEntity);

                if (isRD8000Measure)
                {
                    FillInRd8000Measure(ProjectControler.CurrentAgiEntity);
                }

                if (showAttributeActivity)
                {
                    // Detector measures skip the attribute screen when auto-recording is on, and
                    // start recording at once.
                    if (!isRD8000Measure || (isRD8000Measure && !Global.getSetting_RD8000_EnregAuto()))
                    {
                        EditAttribute();
                    }
                    else
                    {
                        _isAutoRd8000MeasureInProgress = true;
                        StartRecordingGPS();
                    }
                }
            }
        }

        /// <summary>
        /// Starts GPS recording of the current entity, which must be set. Lines and surfaces start
        /// paused when the project setting says so, and points when the point setting says so.
        /// Otherwise recording starts at once. The second SetMode argument is true for lines and
        /// surfaces.
        /// </summary>
        public void StartRecordingGPS()
        {
            _gpsNeededInBackground = true;
            // Separate settings decide whether points and other shapes start paused. Either way
            // the precision popup is re-armed and the counter reset.
            if (Global.getSetting_ProjectStartPaused() && ProjectControler.CurrentAgiEntity.type != GsiShapeType.Point)
            {
                Magneto.SetMode(MagnetoFragment.MagnetoMode.Pause, ProjectControler.CurrentAgiEntity.type != GsiShapeType.Point);
            }
            else if (Global.getSetting_ProjectStartPausedPoint() && ProjectControler.CurrentAgiEntity.type == GsiShapeType.Point)
            {
                Magneto.SetMode(MagnetoFragment.MagnetoMode.Pause, ProjectControler.CurrentAgiEntity.type != GsiShapeType.Point);
            }
            else
            {
                Magneto.SetMode(MagnetoFragment.MagnetoMode.Rec, ProjectControler.CurrentAgiEntity.type != GsiShapeType.Point);
            }
            _mustDisplayLackOfPrecisionPopup = true;
            // With the counter at 0, the first fresh fix is kept.
            _impactCount = 0;
            // The counter shows 0 vertices in continuous mode.
            SetActionBarCounter(0, true);
        }

        /// <summary>
        /// Copies the detector's current reading into the entity's attributes, with the depth
        /// reduced by half the pipe diameter. Any exception is swallowed, so the first failing step
        /// leaves the remaining attributes as they were.
        /// </summary>
        private void FillInRd8000Measure(agiEntity entity)
        {
            try
            {
                entity.Attrib["Trame"] = Global.theRD8000.Trame;
                entity.Attrib["ID"] = Global.theRD8000.ID.ToString();
                entity.Attrib["Courant"] = Global.theRD8000.Courant.ToString();
                entity.Attrib["Gradient"] = Global.theRD8000.Gradient.ToString();
                entity.Attrib["Profondeur"] = getRD8000Profondeur_cm().ToString();
                entity.Attrib["Frequence"] = Global.theRD8000.Frequence;
            }
            catch
            {
            }
        }

        public override void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            // Every activity launched from here keeps GPS running in the background while it is in
            // front.
            _gpsNeededInBackground = true;
            base.StartActivityForResult(intent, requestCode, options);
        }

        /// <summary>
        /// Opens the attribute screen for the current entity, without extras. Its result is handled
        /// under eFeatureEditRequest.
        /// </summary>
        public void EditAttribute()
        {
            if (ProjectControler.CurrentAgiEntity != null)
            {
                Intent intentAttributes = new Intent(BaseContext, typeof(AttributesActivity));
                StartActivityForResult(intentAttributes, eFeatureEditRequest);
            }
        }

        /// <summary>
        /// Creates and saves a new project document in the project folder and makes it current. It
        /// then loads the dictionary and, when the dictionary asks for a tracklog, creates a
        /// companion tracklog document. The current user background is reopened and the overlays
        /// redrawn. Failures are shown as messages, and the state reached so far stays.
        /// </summary>
        private void CreateProject(string fName, string fDico)
        {
            try
            {
                // Layers of the previous project are removed first.
                TheMap.ProjectOverlay.Layers.Clear();
                Magneto.SetMode(MagnetoFragment.MagnetoMode.Start, false);
                _mainMenu.FindItem(Resource.Id.miTraceGpsActif).SetVisible(false);

                ProjectControler.CurrentAgi = new AgiDocument()
                {
                    name = System.IO.Path.GetFileNameWithoutExtension(fName),
                    fileName = System.IO.Path.Combine(Global.GetProjectFolder, fName),
                    dicName = fDico,
                    software = "AA",
                    version = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName
                };

                // Saved right away, so the file exists before anything is recorded.
                ProjectControler.CurrentAgi.Save();

                ProjectControler.CurrentAgiEntity = null;
                if (!string.IsNullOrEmpty(fDico))
                {
                    // The dictionary is always loaded with the ".afs" extension, whatever
                    // extension was passed.
                    fDico = System.IO.Path.ChangeExtension(fDico, ".afs");
                    // For example, the dictionary water.fdi is loaded as water.afs from the
                    // dictionary folder.
                    ProjectControler.CurrentDico = fdiDicco.Load(System.IO.Path.Combine(Global.GetDicoFolder, fDico));
                }
                else
                {
                    // Without a dictionary name a default one is built.
                    ProjectControler.CreateDefaultDico();
                }

                ProjectControler.AddEmptyClasses();

                // A TrackLog value above 0 both turns the tracklog on and sets how many fresh
                // fixes pass between stored tracklog vertices.
                if (ProjectControler.CurrentDico.TrackLog > 0)
                {
                    ProjectControler.TracklogAgi = new AgiDocument()
                    {
                        name = System.IO.Path.GetFileNameWithoutExtension(fName) + "_tracklog",
                        fileName = System.IO.Path.Combine(Global.GetProjectFolder, System.IO.Path.GetFileNameWithoutExtension(fName) + "_tracklog.agi"),
                        dicName = fDico,
                        software = "AA",
                        version = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName
                    };

                    // The tracklog document holds one line class, added only if missing.
                    ProjectControler.TracklogAgi.ListClass.AddIfNew(new agiClass("tracklog", ClassType.Ligne));
                    ProjectControler.TracklogAgi.Save();

                    ProjectControler.CurrentTracklogAgiEntity = new agiEntity(new ao_polyline()) { classe = "tracklog", type = GsiShapeType.Ligne };//loaded with gps in ontimerposted
                    // The line entity is part of the tracklog document from the start.
                    // onTimerPosted adds its vertices and saves.
                    ProjectControler.TracklogAgi.entities.Add(ProjectControler.CurrentTracklogAgiEntity);

                    // The menu indicator for an active tracklog is shown.
                    _mainMenu.FindItem(Resource.Id.miTraceGpsActif).SetVisible(true);
                }

                if (TheMap.BkgFileNames != null && TheMap.BkgFileNames.Any())
                {
                    // Background files still listed on the map are reopened for the new project.
                    TheMap.OpenBackground(BackgroundEnumStyle.UserDefined, TheMap.BkgFileNames, _transparency, _etiquette);
                }

                TheMap.RefreshProjectOverlay();

                MenuEnabler();
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
            }
        }

        /// <summary>
        /// Shows a modal progress dialog, runs OpenProjectCore on a new thread, and hides the
        /// dialog from the UI thread afterwards.
        /// </summary>
        private void OpenProjectAsync(String fName, bool zoomToExtent)
        {
            ProgressDialog progressDialog =
                ProgressDialog.Show(this, "Please wait...", "Loading project", true);
            new System.Threading.Thread(() =>
            {
                OpenProjectCore(fName, zoomToExtent);

                RunOnUiThread(() =>
                {
                    progressDialog.Hide();
                });
            }).Start();
        }

        /// <summary>
        /// Loads a project file and rebuilds everything that depends on it: document, dictionary,
        /// project layers, tracklog, layer visibility and filters. A file that fails to load throws
        /// with the loader's message, which is shown, and false is returned. True means the project
        /// is open. Map calls go through RunOnUiThread so the method can run off the UI thread.
        /// </summary>
        private bool OpenProjectCore(string fName, bool zoomToExtent)
        {
            try
            {
                _mainMenu.FindItem(Resource.Id.miTraceGpsActif).SetVisible(false);
                string message;
                // On failure Load returns null and reports the problem through message.
                ProjectControler.CurrentAgi = AgiDocument.Load(fName, out message);

                if (ProjectControler.CurrentAgi != null)
                {
                    // Layers are cleared only once the new document has loaded.
                    TheMap.ProjectOverlay.Layers.Clear();
                    if (!string.IsNullOrEmpty(ProjectControler.CurrentAgi.dicName))
                    {
                        // Only the file name of the stored dictionary is kept, so nets/water.fdi
                        // is looked for as water.afs in the dictionary folder.
                        string dicco = System.IO.Path.Combine(Global.GetDicoFolder,
                            System.IO.Path.GetFileName(ProjectControler.CurrentAgi.dicName));
                        dicco = System.IO.Path.ChangeExtension(dicco, ".afs");

                        ProjectControler.CurrentDico = fdiDicco.Load(dicco);
                        // Attributes defined in the dictionary but missing on entities are added.
                        ProjectControler.CurrentAgi.AddMissingAttributes(ProjectControler.CurrentDico);
                    }
                    else
                    {
                        ProjectControler.CreateDefaultDico();
                    }

                    // Builds the project layers into ProjectOverlay with the current display
                    // settings.
                    ImporterAGI.Process(ProjectControler.CurrentAgi, ProjectControler.CurrentDico,
                        TheMap.ProjectOverlay, TheMap.Proj4ProjectionFromWGS84,
                        _transparency, Global.getSetting_SymbolSize(), Global.getSetting_LineSize(),
                        Global.getSetting_AreaSize(), _etiquette, Global.getSetting_EtiquetteSize());

                    ProjectControler.AddEmptyClasses();

                    if (ProjectControler.CurrentDico.TrackLog > 0)
                    {
                        // The tracklog lives in the project folder as "<name>_tracklog.agi". For
                        // example "site.agi" gives "site_tracklog.agi".
                        ProjectControler.TracklogAgi = AgiDocument.Load(System.IO.Path.Combine(Global.GetProjectFolder, System.IO.Path.GetFileNameWithoutExtension(fName) + "_tracklog.agi"), out message);

                        _mainMenu.FindItem(Resource.Id.miTraceGpsActif).SetVisible(true);

                        if (ProjectControler.TracklogAgi == null)
                        {
                            //New tracklog, create agi for tracklog
                            ProjectControler.TracklogAgi = new AgiDocument()
                            {
                                name = System.IO.Path.GetFileNameWithoutExtension(fName) + "_tracklog",
                                fileName = System.IO.Path.Combine(Global.GetProjectFolder, System.IO.Path.GetFileNameWithoutExtension(fName) + "_tracklog.agi"),
                                dicName = ProjectControler.CurrentDico.Name,
                                software = "AA",
                                version = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName
                            };
                            ProjectControler.TracklogAgi.ListClass.AddIfNew(new agiClass("tracklog", ClassType.Ligne));
                            ProjectControler.TracklogAgi.Save();

                            ProjectControler.CurrentTracklogAgiEntity = new agiEntity(new ao_polyline()) { classe = "tracklog", type = GsiShapeType.Ligne };
                            ProjectControler.TracklogAgi.entities.Add(ProjectControler.CurrentTracklogAgiEntity);
                        }
                        // a tracklog file without a line yet (as Create writes it) loads without its class
                        ProjectControler.TracklogAgi.ListClass.AddIfNew(new agiClass("tracklog", ClassType.Ligne));

                        // Opening with zoom, or an empty tracklog, starts a new tracklog line.
                        // Otherwise recording continues the last one.
                        if (zoomToExtent || ProjectControler.TracklogAgi.entities.Count == 0)
                        {
                            //Current Tracklog new or zoom to extent request
                            ProjectControler.CurrentTracklogAgiEntity = new agiEntity(new ao_polyline()) { classe = "tracklog", type = GsiShapeType.Ligne };//loaded with gps in ontimerposted
                            ProjectControler.TracklogAgi.entities.Add(ProjectControler.CurrentTracklogAgiEntity);
                        }
                        else
                        {
                            // The last entity of the tracklog is continued.
                            ProjectControler.CurrentTracklogAgiEntity = ProjectControler.TracklogAgi.entities.Last();//last occurence
                        }
                    }


                    // No entity is current after opening.
                    ProjectControler.CurrentAgiEntity = null;
                }
                else
                {
                    // Caught below, shown, and turned into a false result.
                    throw new ApplicationException(message);
                }

                if (zoomToExtent)
                {
                    // UI work is posted to the UI thread because OpenProjectCore also runs on a
                    // worker thread from OpenProjectAsync.
                    RunOnUiThread(() =>
                        {
                            TheMap.SetCurrentExtentToProjectOverlay();
                        });
                }
                else
                {
                    RunOnUiThread(() =>
                        {
                            TheMap.RefreshProjectOverlay();
                        });
                }

                if (zoomToExtent)
                {
                    // Background files listed in the document are opened only on a zoomed open.
                    if (ProjectControler.CurrentAgi.ShapeFiles.Any() || ProjectControler.CurrentAgi.RasterFiles.Any())
                    {
                        var tmplist = new List<string>();
                        // Raster files are listed before shape files.
                        tmplist.AddRange(ProjectControler.CurrentAgi.RasterFiles);
                        tmplist.AddRange(ProjectControler.CurrentAgi.ShapeFiles);

                        RunOnUiThread(() =>
                            {
                                TheMap.OpenBackground(BackgroundEnumStyle.UserDefined, tmplist.ToArray(), _transparency, _etiquette);
                            });
                    }
                }

                // An empty object-list filter shows every project layer. Otherwise only the layer
                // with that name stays visible.
                if (string.IsNullOrEmpty(Global.GetObjectListFilter))
                {
                    foreach (Layer l in TheMap.ProjectOverlay.Layers)
                    {
                        l.IsVisible = true;
                    }
                }
                else
                {
                    foreach (Layer l in TheMap.ProjectOverlay.Layers)
                    {
                        l.IsVisible = false;
                    }

                    // A filter naming no existing layer leaves every project layer hidden.
                    if (TheMap.ProjectOverlay.Layers.Contains(Global.GetObjectListFilter))
                    {
                        TheMap.ProjectOverlay.Layers[Global.GetObjectListFilter].IsVisible = true;
                    }
                }

                RunOnUiThread(() => MenuEnabler());

                // The filtered layer list is rebuilt before the overlay is opened and the filter
                // applied. Filter relies on the repopulated list.
                LayerManager.Instance.PopulateFilteredLayers();
                TheMap.ProjectOverlay.Open();
                LayerManager.Instance.Filter();

                return true;
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens synchronously on the calling thread.
        /// </summary>
        private bool OpenProject(string fName, bool zoomToExtent)
        {
            return OpenProjectCore(fName, zoomToExtent);
        }

        /// <summary>
        /// Saves and closes the current project and brings the screen back to its empty state.
        /// Shared project state is cleared, layers removed, the tracklog indicator hidden, the
        /// compass stopped, the recorder disabled, filters reset and the menu updated. It also runs
        /// from OnCreate, when nothing is open yet. The tracklog document is not saved here,
        /// because onTimerPosted saves it after each stored vertex.
        /// </summary>
        private void CloseProject()
        {
            try
            {
                if (ProjectControler.CurrentAgi != null)
                {
                    ProjectControler.CurrentAgi.Save();
                }
                TheMap.ClosePopup();
                ProjectControler.CurrentAgi = null;
                ProjectControler.CurrentDico = null;
                ProjectControler.CurrentAgiEntity = null;
                ProjectControler.CurrentTracklogAgiEntity = null;
                ProjectControler.TracklogAgi = null;
                TheMap.ProjectOverlay?.Layers.Clear();
                TheMap.RefreshProjectOverlay();
                lastCreatedObject = null;
                // CloseProject runs from OnCreate before the options menu exists, hence the
                // null-conditional calls.
                _mainMenu?.FindItem(Resource.Id.miTraceGpsActif)?.SetVisible(false);
                onMagnetoStopCompass();

                Magneto.SetMode(MagnetoFragment.MagnetoMode.Disabled, false);

                clearFilters();

                MenuEnabler();
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
            }
        }

        /// <summary>
        /// Removes all layer filters and applies the empty state. The clear-filter item ends up
        /// visible only if some filtered layer is still hidden or filtered.
        /// </summary>
        private void clearFilters()
        {
            LayerManager.Instance.Clear();
            LayerManager.Instance.PopulateFilteredLayers();
            LayerManager.Instance.Filter();
            _mainMenu?.FindItem(Resource.Id.miClearFilter).SetVisible(LayerManager.Instance.FilteredLayers.Any(x => !x.IsVisible) || LayerManager.Instance.FilteredLayers.Any(x => x.AgiFilters?.Any() == true));
        }

        /// <summary>
        /// Sets a coordinate as compass target and shows the compass. A target feature set earlier
        /// stays stored but is not used while this manual target is active.
        /// </summary>
        internal void setCompass(PointShape location)
        {
            _targetWGS84 = location;
            _manualTarget = true;

            SetCompassFragment();
        }

        /// <summary>
        /// Adds the compass fragment if it is absent, switches the recorder to compass mode and
        /// updates the compass at once.
        /// </summary>
        private void SetCompassFragment()
        {
            if (FragmentManager.FindFragmentByTag("COMPASS") == null)
            {
                FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.frameCompass, new CompassFragment(), "COMPASS");
                // CommitAllowingStateLoss lets the compass be added or removed even after the
                // activity state has been saved, when a normal Commit would throw.
                fragmentTransaction.CommitAllowingStateLoss();
            }

            Magneto.SetMode(MagnetoFragment.MagnetoMode.Compass, false);
            UpdateCompass();
        }

        /// <summary>
        /// Adds the level fragment once. Later calls find it by tag and do nothing.
        /// </summary>
        private void SetBubbleFragment()
        {
            if (FragmentManager.FindFragmentByTag("BUBBLE") == null)
            {
                FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.frameBubble, new BubbleFragment(), "BUBBLE");
                fragmentTransaction.Commit();
            }
        }

        /// <summary>
        /// Removes the level fragment when present. The transaction is committed only in that case.
        /// </summary>
        private void UnsetBubbleFragment()
        {
            FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
            if (FragmentManager.FindFragmentByTag("BUBBLE") != null)
            {
                fragmentTransaction.Remove(FragmentManager.FindFragmentByTag("BUBBLE"));
                fragmentTransaction.Commit();
            }
        }

        /// <summary>
        /// Feeds the coordinates fragment, or adds it when it is missing. The fix passed on that
        /// first call is not delivered.
        /// </summary>
        private void SetCoordsGPSFragment(GpsInfo gpsCurrInfo)
        {
            CoordsGPSFragment coordsGPSFragment = (CoordsGPSFragment)(FragmentManager.FindFragmentByTag("COORDSGPS"));
            if (coordsGPSFragment != null)
            {
                coordsGPSFragment.setGpsInfo(gpsCurrInfo);
            } else
            {
                FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.frameCoordsGPS, new CoordsGPSFragment(), "COORDSGPS");
                fragmentTransaction.Commit();
            }

            
        }

        private void UnsetCoordsGPSFragment()
        {
            FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
            if (FragmentManager.FindFragmentByTag("COORDSGPS") != null)
            {
                fragmentTransaction.Remove(FragmentManager.FindFragmentByTag("COORDSGPS"));
                fragmentTransaction.Commit();
            }
        }

        /// <summary>
        /// Sets a feature as compass target. _targetWGS84 keeps any earlier value, but
        /// UpdateCompass ignores it while _manualTarget is false.
        /// </summary>
        internal void setCompass(Feature targetFeature)
        {
            _targetFeature = targetFeature;
            _manualTarget = false;

            SetCompassFragment();
        }

        /// <summary>
        /// Detector readings are handled on the UI thread, since handling shows toasts and dialogs.
        /// </summary>
        private void theRD8000_OnChange(BaseBTDetectorListener sender)
        {
            RunOnUiThread(() => HandleRD8000Measure(sender));
        }

        /// <summary>
        /// Reacts to a new detector reading. It toasts the depth and current and plays an alert
        /// when the depth is below the alert depth. Then, with a project open and a detector class:
        /// with no current entity it starts a detector object, and with a line being recorded it
        /// stores a detector point and a depth vertex, after confirmation unless auto-recording is
        /// on. A current point or surface gets nothing more.
        /// </summary>
        private async void HandleRD8000Measure(BaseBTDetectorListener sender)
        {
            if (Global.getSetting_RD8000())
            {
                // The depth shown is already reduced by half the pipe diameter.
                ToastInTimer(string.Format(GetString(Resource.String.rd8000_mesureStatus), getRD8000Profondeur_cm(), sender.Courant));

                // With an alert depth of 50 cm, a corrected depth of 40 cm plays the sound and 60
                // cm does not.
                int alertDepth = Global.getSetting_RD8000_AlerteProfondeur_cm();
                // An alert depth of 0 disables the shallow-depth sound.
                if (alertDepth != 0)
                {
                    if (getRD8000Profondeur_cm() < alertDepth)
                    {
                        _playerMisc = MediaPlayer.Create(this, Resource.Raw.DetecteurDepth);
                        _playerMisc.Start();
                    }
                }

                if (ProjectControler.CurrentAgi != null && ProjectControler.CurrentDico != null)
                {
                    fdiClass rd8000Class = ProjectControler.CurrentDico.getRD8000Class();
                    if (rd8000Class != null)
                    {
                        if (Global.getSetting_RD8000())
                        {
                            if (ProjectControler.CurrentAgiEntity == null)
                            {
                                // With no current entity, a detector reading starts a new object
                                // of the detector class. An existing line instead receives a
                                // detector point and a depth vertex.
                                CreateObject(rd8000Class.Name, true);
                            }
                            else if (ProjectControler.CurrentAgiEntity.type == GsiShapeType.Ligne)
                            {
                                if (!Global.getSetting_RD8000_EnregAuto())
                                {
                                    Show_Dialog sd = new Show_Dialog(this);
                                    // The dialog lists the device name and the reading. Only OK
                                    // stores the measure, so the awaited result decides.
                                    Show_Dialog.MessageResult result = await sd.ShowDialog(Global.theRD8000.TPDevice.Name, "ID: " + Global.theRD8000.ID.ToString() + "\nCourant: " + Global.theRD8000.Courant.ToString() + "\nGradient: " + Global.theRD8000.Gradient.ToString() + "\nProfondeur: " + getRD8000Profondeur_cm().ToString() + " cm\nFrequence: " + Global.theRD8000.Frequence,
                                           false, false, Show_Dialog.MessageResult.OK, "", Show_Dialog.MessageResult.CANCEL, "", Show_Dialog.MessageResult.NONE, "",
                                           Android.Resource.Attribute.AlertDialogIcon, 0);

                                    if (result == Show_Dialog.MessageResult.OK)
                                    {
                                        DetecteurStartLineAndStoreMesure();
                                    }
                                }
                                else
                                {
                                    DetecteurStartLineAndStoreMesure();
                                }
                            }
                        }
                        else
                        {
                            CreateObject(rd8000Class.Name, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores a detector measure along a line being recorded. A point of the detector class,
        /// carrying the reading's attributes, is added to the document at the current fix. Unless
        /// the recorder is recording, the line also gets a vertex at the same position whose height
        /// is the fix height minus the corrected depth. The document is not saved here.
        /// </summary>
        private void DetecteurStartLineAndStoreMesure()
        {
            fdiClass rd8000Class = ProjectControler.CurrentDico.getRD8000Class();
            if (rd8000Class == null)
            {
                return;
            }

            agiEntity aoe = new agiEntity(new ao_point())
            { classe = rd8000Class.Name, type = GsiShapeType.Point, AntennaMethod = Global.getSetting_MethodeAntenneGPS(), AntennaType = Global.getSetting_TypeAntenneGPS(), AntennaHeight = Global.getSetting_GpsHauteurAntenne().ToString(CultureInfo.InvariantCulture) };

            ProjectControler.FillInDefaultAttributes(rd8000Class, aoe);
            FillInRd8000Measure(aoe);

            agiPoint agiGps = new agiPoint(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude)
            {
                z_hae = GpsCurrInfo.GetZHAE(TheMap.GrilleAltitude, _hauteurAntenne),
                date = GpsCurrInfo.DtTime.ToString("yyyy-MM-dd"),
                time = GpsCurrInfo.DtTime.ToString("HH:mm:ss"),
                pdop = (float)GpsCurrInfo.PDop,
                dgps = GpsCurrInfo.DGps,
                Sat = GpsCurrInfo.NbSatUsed,
                Speed = GpsCurrInfo.Speed * 3.6f,
                PrecisionH = GpsCurrInfo.AccuracyH,
                PrecisionV = GpsCurrInfo.AccuracyV
            };

            aoe.objGeo.ListeDesSommets.Add(agiGps);
            ProjectControler.CurrentAgi.entities.Add(aoe);

            //Supprimer la mécanique du levé de point tant que la stop line n'est pas arrivé en profondeur
            if (Magneto.GetMode() != MagnetoFragment.MagnetoMode.Sommet && Magneto.GetMode() != MagnetoFragment.MagnetoMode.Rec)
            {
                // A fix height of 100.00 m and a corrected depth of 105 cm give 98.95 m.
                agiPoint agiGps2 = new agiPoint(GpsCurrInfo.Longitude, GpsCurrInfo.Latitude)
                {
                    z_hae = GpsCurrInfo.GetZHAE(TheMap.GrilleAltitude, _hauteurAntenne) - (getRD8000Profondeur_cm()) / 100f,
                    date = GpsCurrInfo.DtTime.ToString("yyyy-MM-dd"),
                    time = GpsCurrInfo.DtTime.ToString("HH:mm:ss"),
                    pdop = (float)GpsCurrInfo.PDop,
                    dgps = GpsCurrInfo.DGps,
                    Sat = GpsCurrInfo.NbSatUsed,
                    Speed = GpsCurrInfo.Speed * 3.6f,
                    PrecisionH = GpsCurrInfo.AccuracyH,
                    PrecisionV = GpsCurrInfo.AccuracyV
                };

                // The vertex goes into the current entity, which the caller checked to be a line.
                ProjectControler.CurrentAgiEntity.objGeo.addSommet(agiGps2);
                TheMap.AddGpsImpactPolyline(ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets);
                SetActionBarCounter(ProjectControler.CurrentAgiEntity.objGeo.getNbSommet(), true);
                _playerBeep.Start();
            }
        }

        private int getRD8000Profondeur_cm()
        {
            // The reported depth is reduced by half the configured pipe diameter and clamped at 0.
            // With depth 120 cm and diameter 30 cm the result is 105 cm. The division is integer,
            // so a 25 cm diameter subtracts 12 cm.
            int profondeur_cm = Global.theRD8000.Profondeur - Global.getSetting_RD8000_DiametreCanalisation_cm() / 2;
            if (profondeur_cm < 0)
            {
                profondeur_cm = 0;
            }
            return profondeur_cm;
        }


        /// <summary>
        /// Shows a laser reading as a long toast: horizontal and vertical distances, laser
        /// distance, inclination and azimuth, each with up to three decimals in invariant culture,
        /// so 12.3456 shows as 12.346 and 5 as 5. Nothing is recorded.
        /// </summary>
        private void theLaser_OnChange(BaseBTLaserListener sender)
        {
            string str = "Laser: nouvelle mesure";

            str = str + System.Environment.NewLine + "Distance horizontale: " + sender.DistanceH.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " m";
            str = str + System.Environment.NewLine + "Distance verticale: " + sender.Hauteur.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " m";
            str = str + System.Environment.NewLine + "Distance laser: " + sender.Pente.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " m";
            str = str + System.Environment.NewLine + "Inclinaison: " + sender.Angle.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " °";
            str = str + System.Environment.NewLine + "Azimut: " + sender.Azimuth.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " °";
            ToastInTimer(str, ToastLength.Long);
        }

        /// <summary>
        /// Opens MainActivity only when the external GPS setting names one specific receiver. For
        /// any other setting the tap does nothing.
        /// </summary>
        public void onMagnetoClickInfo()
        {
            if (Global.getSetting_GpsExterne() == "Catalyst")
            {
                Intent intent = new Intent();
                intent.SetClass(this.BaseContext, typeof(MainActivity));
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Closes any open popup and opens the class chooser. The chosen class comes back under
        /// btnStartRequest.
        /// </summary>
        public void onMagnetoStartButton()
        {
            TheMap.ClosePopup();
            Intent intent = new Intent(BaseContext, typeof(CreateObjectActivity));
            StartActivityForResult(intent, btnStartRequest);
        }

        /// <summary>
        /// Pauses recording with the stop sound. The timer keeps ticking, but onTimerPosted records
        /// nothing in Pause mode. A current entity is required, since its type sets the second
        /// SetMode argument.
        /// </summary>
        public void onMagnetoPauseButton()
        {
            Magneto.SetMode(MagnetoFragment.MagnetoMode.Pause, ProjectControler.CurrentAgiEntity.type != GsiShapeType.Point);
            _playerMisc = MediaPlayer.Create(this, Resource.Raw.Magnetostop);
            _playerMisc.Start();
        }

        /// <summary>
        /// Turns the collected samples into one vertex, adds it to the current entity, then leaves
        /// averaging mode. Callers make sure at least one sample exists. Fields not summed here,
        /// such as pdop, dgps and angle, keep the first sample's values.
        /// </summary>
        private void SaveMoyenneSommet()
        {
            // The first sample is used as the accumulator, so it is modified in place. Its start
            // date and time are kept and the last sample's date and time become the end values.
            // For example x values 10, 11 and 12 give 11. Sat is an integer division, so 7, 8 and
            // 8 average to 7.
            agiPoint moyenneSommet = _moyenneSommets[0];
            moyenneSommet.date_end = _moyenneSommets[_moyenneSommets.Count - 1].date;
            moyenneSommet.time_end = _moyenneSommets[_moyenneSommets.Count - 1].time;

            for (int i = 1; i < _moyenneSommets.Count; i++)
            {
                agiPoint currentGpsPoint = _moyenneSommets[i];
                moyenneSommet.x += currentGpsPoint.x;
                moyenneSommet.y += currentGpsPoint.y;
                moyenneSommet.z_hae += currentGpsPoint.z_hae;
                moyenneSommet.Sat += currentGpsPoint.Sat;
                moyenneSommet.Speed += currentGpsPoint.Speed;
                moyenneSommet.PrecisionH += currentGpsPoint.PrecisionH;
                moyenneSommet.PrecisionV += currentGpsPoint.PrecisionV;
            }

            moyenneSommet.x = moyenneSommet.x / _moyenneSommets.Count;
            moyenneSommet.y = moyenneSommet.y / _moyenneSommets.Count;
            moyenneSommet.z_hae = moyenneSommet.z_hae / _moyenneSommets.Count;
            moyenneSommet.Sat = moyenneSommet.Sat / _moyenneSommets.Count;
            moyenneSommet.Speed = moyenneSommet.Speed / _moyenneSommets.Count;
            moyenneSommet.PrecisionH = moyenneSommet.PrecisionH / _moyenneSommets.Count;
            moyenneSommet.PrecisionV = moyenneSommet.PrecisionV / _moyenneSommets.Count;

            // The offset is applied once to the averaged position, in the same way as for a single
            // fix in onTimerPosted.
            if (ProjectControler.applyDeportSimple)
            {
                PointShape gpsWgs84 = new PointShape(moyenneSommet.x, moyenneSommet.y, moyenneSommet.getMSL(TheMap.GrilleAltitude, ProjectionManager.ProjectionStyleWgs84));
                gpsWgs84 = ApplyOffset(gpsWgs84,
                    ProjectControler.offsetH, ProjectControler.angle);

                moyenneSommet.x = gpsWgs84.X;
                moyenneSommet.y = gpsWgs84.Y;
                moyenneSommet.z_hae = moyenneSommet.z_hae + ProjectControler.offsetV;
                moyenneSommet.offsetH = ProjectControler.offsetH;
                moyenneSommet.offsetV = ProjectControler.offsetV;
                moyenneSommet.angle = ProjectControler.angle;
            }

            // The simple offset is applied at most once per averaged vertex and then cleared.
            ProjectControler.applyDeportSimple = false;

            ProjectControler.CurrentAgiEntity.objGeo.addSommet(moyenneSommet);

            _modeMoyenneSommet = false;
            // Dropping the list marks averaging as finished.
            _moyenneSommets = null;
        }

        /// <summary>
        /// Resumes recording. With the counter reset, the next fresh fix is kept at once.
        /// </summary>
        public void onMagnetoResumeButton()
        {
            Magneto.SetMode(MagnetoFragment.MagnetoMode.Rec, ProjectControler.CurrentAgiEntity.type != GsiShapeType.Point);
            _impactCount = 0;
        }

        /// <summary>
        /// Toggles averaging. In Sommet mode a press ends the average and pauses. Otherwise a new
        /// sample list starts and the recorder enters Sommet mode with the counter reset.
        /// </summary>
        public void onMagnetoSommetButton()
        {
            if (Magneto.GetMode() == MagnetoFragment.MagnetoMode.Sommet)
            {
                MoyenneSommets_End();
            }
            else
            {
                _modeMoyenneSommet = true;
                _moyenneSommets = new agiPoints();
                Magneto.SetMode(MagnetoFragment.MagnetoMode.Sommet, true);
                _impactCount = 0;
            }
        }

        /// <summary>
        /// Ends averaging. The average becomes one vertex, the sample marks are cleared, the line
        /// is redrawn from the entity's vertices, and the counter shows the new vertex count.
        /// </summary>
        private void MoyenneSommets_End()
        {
            // Ending an empty average adds no vertex, but still pauses recording.
            if (ProjectControler.CurrentAgiEntity != null && _modeMoyenneSommet && _moyenneSommets.Count > 0)
            {
                SaveMoyenneSommet();
                // Only the impact points are removed. The polyline is drawn again from the vertex
                // list.
                TheMap.ClearGpsImpactOverlayPointsOnly();
                TheMap.AddGpsImpactPolyline(ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets);
                SetActionBarCounter(ProjectControler.CurrentAgiEntity.objGeo.getNbSommet(), true);
            }
            _modeMoyenneSommet = false;

            // Pausing afterwards needs a current entity.
            onMagnetoPauseButton();
        }

        private void playFinEnregistrement(int fichierFR)
        {
            // French, France and Canada-French locales get the per-shape clip passed in. Every
            // other locale gets the generic end clip.
            if ((Resources.Configuration.Locale.Equals(Locale.France)) || (Resources.Configuration.Locale.Equals(Locale.French)) || (Resources.Configuration.Locale.Equals(Locale.CanadaFrench)))
            {
                _playerMisc = MediaPlayer.Create(this, fichierFR);
            }
            else
            {
                _playerMisc = MediaPlayer.Create(this, Resource.Raw.endRec);
                _playerMisc.Start();
            }
            _playerMisc.Start();
        }

        /// <summary>
        /// Ends a GPS recording. The recorder returns to Start first and any pending average is
        /// saved. Then the entity is checked by type: a point handles simple and double offsets, a
        /// line needs 2 vertices and a surface 3. A complete entity is added, saved, kept for
        /// repeat-last, and the project reloaded. On every path that does not return early, the
        /// current entity is cleared at the end.
        /// </summary>
        public void onMagnetoStopButton()
        {
            _gpsNeededInBackground = false;
            Magneto.SetMode(MagnetoFragment.MagnetoMode.Start, false);
            try
            {
                if (ProjectControler.CurrentAgiEntity != null)
                {
                    bool mustSave = false;
                    if (_modeMoyenneSommet && _moyenneSommets.Count > 0)
                    {
                        SaveMoyenneSommet();
                    }
                    _modeMoyenneSommet = false;

                    switch (ProjectControler.CurrentAgiEntity.type)
                    {
                        case GsiShapeType.Point:
                            // A point with no vertex is not saved and is dropped at the end.
                            if (ProjectControler.CurrentAgiEntity.objGeo.getNbSommet() > 0)
                            {
                                if (ProjectControler.applyDeportSimple)
                                {
                                    // The simple offset was already applied to each vertex during
                                    // recording, so only the flag is cleared.
                                    ProjectControler.applyDeportSimple = false;
                                }
                                else if (ProjectControler.applyDeportDouble)
                                {
                                    //Wait for a cross from the two 
                                    if (_deportDoubleA1 == null)
                                    {
                                        // This is the first pass of a double offset. The first
                                        // recorded vertex is stored as station one, with a circle
                                        // of radius offsetH around it. Its vertices are cleared
                                        // and recording pauses until the second station is
                                        // measured.
                                        _deportDoubleA1 = ProjectControler.CurrentAgiEntity.objGeo.getSommetAt(0);
                                        FragmentTransaction ft = FragmentManager.BeginTransaction();
                                        DeportDoubleStep2DialogFrgt fr = new DeportDoubleStep2DialogFrgt();
                                        // The step-two dialog of the double offset opens while
                                        // recording pauses.
                                        fr.Show(ft, "deportDoubleFrg");
                                        eli1 = new EllipseShape(
                                            new PointShape(_deportDoubleA1.x, _deportDoubleA1.y),
                                            ProjectControler.offsetH,
                                            GeographyUnit.DecimalDegree, DistanceUnit.Meter);

                                        ProjectControler.CurrentAgiEntity.objGeo.clearSommet();
                                        onMagnetoPauseButton();
                                        return;
                                    }
                                    else if (_deportDoubleA2 == null)
                                    {
                                        // The second station is cloned because its vertex is
                                        // overwritten below with the intersection point.
                                        _deportDoubleA2 = (agiPoint)ProjectControler.CurrentAgiEntity.objGeo.getSommetAt(0).Clone();
                                        eli2 = new EllipseShape(
                                           new PointShape(_deportDoubleA2.x, _deportDoubleA2.y),
                                           ProjectControler.offsetH,
                                           GeographyUnit.DecimalDegree,
                                           DistanceUnit.Meter);
                                        // The intersections of the two circles are the candidate
                                        // positions.
                                        MultipointShape crossing = eli1.GetCrossing(eli2);

                                        // Two intersections are indexed below, so a crossing that
                                        // returns a single point (tangent circles) counts as none.
                                        if (crossing.Points.Count > 1)
                                        {
                                            PointShape pointRight, pointLeft;
                                            // The two circle intersections are labelled left and
                                            // right as seen going from the first station to the
                                            // second. ProjectControler.orientation then chooses
                                            // which side is kept.
                                            if (!IsLeft(eli1.Center, eli2.Center, crossing.Points[0]))
                                            {
                                                pointRight = crossing.Points[0];
                                                pointLeft = crossing.Points[1];
                                            }
                                            else
                                            {
                                                pointLeft = crossing.Points[0];
                                                pointRight = crossing.Points[1];
                                            }

                                            PointShape point;
                                            if (ProjectControler.orientation)
                                            {
                                                point = pointLeft;
                                            }
                                            else
                                            {
                                                point = pointRight;
                                            }

                                            // Vertex 0 is the second station's own vertex, moved
                                            // to the chosen intersection.
                                            agiPoint p = ProjectControler.CurrentAgiEntity.objGeo.getSommetAt(0);
                                            p.x = point.X;
                                            p.y = point.Y;
                                            // The kept vertex takes the intersection position and
                                            // the height raised by offsetV. The angle is
                                            // recomputed from station two toward the result.
                                            p.z_hae = p.z_hae + ProjectControler.offsetV;
                                            p.offsetH = ProjectControler.offsetH;
                                            p.offsetV = ProjectControler.offsetV;
                                            // A degree of longitude is cos(latitude) times as long as one of latitude.
                                            double a = Math.Atan2(point.Y - _deportDoubleA2.y, (point.X - _deportDoubleA2.x) * Math.Cos(_deportDoubleA2.y * Math.PI / 180));
                                            // Atan2 gives a mathematical angle, counter-clockwise
                                            // from east. 90 minus that angle in degrees gives a
                                            // bearing clockwise from north. For example a = 0
                                            // (east) gives 90 and a = π/2 (north) gives 0. The %
                                            // only limits the magnitude, so a = π gives -90 rather
                                            // than 270.
                                            ProjectControler.angle = (float)((90 - (a * 180 / Math.PI)) % 360);
                                            p.angle = ProjectControler.angle;

                                            ProjectControler.CurrentAgiEntity.objGeo.clearSommet();
                                            // The entity ends up with this single vertex.
                                            ProjectControler.CurrentAgiEntity.objGeo.addSommet(p);

                                            _deportDoubleA1 = null;
                                            _deportDoubleA2 = null;
                                        }
                                        else
                                        {
                                            // If the circles do not meet, the entity is dropped,
                                            // the offset state is reset and the project is
                                            // reloaded, so nothing of this object is saved.
                                            ToastInTimer("No intersection found");
                                            ProjectControler.CurrentAgiEntity = null;
                                            _deportDoubleA1 = null;
                                            _deportDoubleA2 = null;
                                            ProjectControler.applyDeportDouble = false;
                                            SetActionBarCounter(-1, true);

                                            TheMap.ClearGpsImpactOverlay();
                                            // Reloading redraws the project without the dropped
                                            // object.
                                            OpenProject(ProjectControler.CurrentAgi.fileName, false);
                                            return;
                                        }
                                    }

                                    // The double offset ends after one successful use.
                                    ProjectControler.applyDeportDouble = false;
                                }
                                // The end-of-point clip plays before saving.
                                playFinEnregistrement(Resource.Raw.endRecPointFR);
                                mustSave = true;
                            }
                            break;

                        case GsiShapeType.Ligne:
                            // A line needs at least 2 vertices and a surface at least 3. Otherwise
                            // the user chooses between continuing (pause) and quitting without
                            // saving.
                            if (ProjectControler.CurrentAgiEntity.objGeo.getNbSommet() <= 1)
                            {
                                AlertDialog.Builder alerta = new AlertDialog.Builder(this);
                                alerta.SetTitle(GetString(Resource.String.end_recording));
                                alerta.SetMessage(GetString(Resource.String.not_enough_point));

                                alerta.SetPositiveButton(GetString(Resource.String.continue_GPS), (senderAlert, args) =>
                                {
                                    Toast.MakeText(this, GetString(Resource.String.continue_GPS), ToastLength.Short).Show();
                                    onMagnetoPauseButton();
                                });

                                alerta.SetNeutralButton(GetString(Resource.String.quit_GPS), (senderAlert, args) =>
                                {
                                    // Quit hides the counter and saves nothing.
                                    Toast.MakeText(this, GetString(Resource.String.quit_GPS), ToastLength.Short).Show();

                                    SetActionBarCounter(-1, true);
                                });

                                Dialog diag = alerta.Create();
                                diag.Show();
                                return;
                            }
                            playFinEnregistrement(Resource.Raw.endRecLineFR);
                            mustSave = true;

                            break;

                        case GsiShapeType.Surface:
                            if (ProjectControler.CurrentAgiEntity.objGeo.getNbSommet() <= 2)
                            {
                                AlertDialog.Builder alerta = new AlertDialog.Builder(this);
                                alerta.SetTitle(GetString(Resource.String.end_recording));

                                alerta.SetMessage(GetString(Resource.String.not_enough_point_surface));
                                alerta.SetPositiveButton(GetString(Resource.String.continue_GPS), (senderAlert, args) =>
                                {
                                    Toast.MakeText(this, GetString(Resource.String.continue_GPS), ToastLength.Short).Show();
                                    onMagnetoPauseButton();
                                });

                                alerta.SetNeutralButton(GetString(Resource.String.quit_GPS), (senderAlert, args) =>
                                {
                                    Toast.MakeText(this, GetString(Resource.String.quit_GPS), ToastLength.Short).Show();

                                    SetActionBarCounter(-1, true);
                                });

                                Dialog diag = alerta.Create();
                                diag.Show();
                                return;
                            }
                            playFinEnregistrement(Resource.Raw.endRecSurfaceFR);
                            mustSave = true;
                            break;
                    }

                    // Every branch that gets here announces the end of recording.
                    ToastInTimer(GetString(Resource.String.msg_end_recording));
                    SetActionBarCounter(-1, true);
                    // Only an entity that reached the end of its case is added if needed and
                    // saved. It then becomes the template for "repeat last", and the project is
                    // reloaded to redraw it.
                    if (mustSave)
                    {
                        if (!ProjectControler.CurrentAgi.entities.Contains(ProjectControler.CurrentAgiEntity))
                        {
                            ProjectControler.CurrentAgi.entities.Add(ProjectControler.CurrentAgiEntity);
                        }

                        ProjectControler.CurrentAgi.Save();
                        // The saved entity becomes the repeat-last template.
                        lastCreatedObject = ProjectControler.CurrentAgiEntity;
                        _underGeometryEdit = false;
                        TheMap.ClearGpsImpactOverlay();
                        OpenProject(ProjectControler.CurrentAgi.fileName, false);
                    }

                    ProjectControler.CurrentAgiEntity = null;

                    MenuEnabler();
                }
            }
            catch (Exception e)
            {
                DisplayException(e.Message);
            }
        }

        /// <summary>
        /// Moves location by offset metres in the direction offsetDir, in degrees, with coordinates
        /// read as decimal degrees.
        /// </summary>
        private PointShape ApplyOffset(PointShape location, float offset, double offsetDir)
        {
            // TranslateByDegree moves the passed point itself, so the caller's PointShape is
            // changed as well as returned.
            location.TranslateByDegree(offset, offsetDir, GeographyUnit.DecimalDegree, DistanceUnit.Meter);

            return location;
        }

        /// <summary>
        /// Opens the feature list. Its ReGPS, ReCarte and Select extras are handled under
        /// btnAgiListRequest.
        /// </summary>
        public void onMagnetoAgiListButton()
        {
            Intent i = new Intent(BaseContext, typeof(FeatureListActivity));
            StartActivityForResult(i, btnAgiListRequest);
            OverridePendingTransition(Resource.Animation.slideInUpSlow, Resource.Animation.slideOutUp);
        }

        /// <summary>
        /// Stops navigation. It removes the compass fragment if shown, clears the map's navigation
        /// target and both compass targets, and sets the recorder to Start with a project open or
        /// to Disabled without one.
        /// </summary>
        public void onMagnetoStopCompass()
        {
            FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
            if (FragmentManager.FindFragmentByTag("COMPASS") != null)
            {
                fragmentTransaction.Remove(
                    FragmentManager.FindFragmentByTag("COMPASS")
                    );
                fragmentTransaction.CommitAllowingStateLoss();
            }

            TheMap.CleanNavigationTarget();

            _targetWGS84 = null;
            _targetFeature = null;
            Magneto.SetMode(
                ProjectControler.CurrentAgi == null ? MagnetoFragment.MagnetoMode.Disabled : MagnetoFragment.MagnetoMode.Start,
                false);
        }

        /// <summary>
        /// Puts the screen into drawing mode, and map taps stop going to the normal tap handler.
        /// Before a shape is drawn, the track mode follows the shape type of
        /// _currentAgiClassForCreation. Once drawn, the tracked features move into the edit overlay
        /// with their control points, and the validation button text changes to match.
        /// </summary>
        public void onMagnetoDrawEditButton()
        {
            TheMap.RemoveTapEvent();
            Magneto.SetMode(MagnetoFragment.MagnetoMode.Draw, false);

            if (!_shapeDrawed)
            {
                Magneto.SetValidationButtonText(GetString(Resource.String.MagnetoFinishDrawing));
                // The class is looked up by name in the open document's class list.
                switch (ProjectControler.CurrentAgi.ListClass.getClassByName(_currentAgiClassForCreation).ShapeType)
                {
                    case GsiShapeType.Point:
                        TheMap.AndroidMap.TrackOverlay.TrackMode = TrackMode.Point;
                        break;

                    case GsiShapeType.Ligne:
                        TheMap.AndroidMap.TrackOverlay.TrackMode = TrackMode.Line;
                        break;

                    case GsiShapeType.Surface:
                        TheMap.AndroidMap.TrackOverlay.TrackMode = TrackMode.Polygon;
                        break;
                }
            }
            else
            {
                Magneto.SetValidationButtonText(GetString(Resource.String.MagnetoValidEditing));
                TheMap.AndroidMap.TrackOverlay.TrackMode = TrackMode.None;

                // Track features are copied into the edit layer, then removed from the track
                // layer.
                foreach (Feature item in TheMap.AndroidMap.TrackOverlay.TrackShapeLayer.InternalFeatures)
                {
                    TheMap.AndroidMap.EditOverlay.EditShapesLayer.InternalFeatures.Add(item);
                }

                TheMap.AndroidMap.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();

                // Control points are rebuilt so the moved shape can be edited at once.
                TheMap.AndroidMap.EditOverlay.CalculateAllControlPoints();
                TheMap.AndroidMap.Refresh();
            }
        }

        /// <summary>
        /// Throws away the shape being drawn and starts drawing again, using the current entity's
        /// saved geometry when there is one. In geometry-edit mode the replayed track is also ended
        /// at once.
        /// </summary>
        public void onMagnetoClearButton()
        {
            TerminateNumerisation();
            onMagnetoDrawEditButton();
            ContinueNumerisation();
            if (_underGeometryEdit)
            {
                onMagnetoSaveButton();
            }
        }

        /// <summary>
        /// Checks that a drawn line has at least 2 distinct vertices. If not, a dialog offers to
        /// continue drawing or to quit, which clears the drawing and ends through Save. The method
        /// returns false at once, before the choice is made.
        /// </summary>
        private bool validLine(LineShape lineshape)
        {
            // Only distinct vertices count. Two taps on the same spot do not make a valid line,
            // and a surface needs 3 distinct vertices.
            if (lineshape.Vertices.Distinct().Count() < 2)
            {
                AlertDialog.Builder alerta = new AlertDialog.Builder(this);
                alerta.SetTitle(GetString(Resource.String.end_recording));
                alerta.SetMessage(GetString(Resource.String.not_enough_point));

                alerta.SetPositiveButton(GetString(Resource.String.continue_GPS), (senderAlert, args) =>
                {
                    onMagnetoDrawEditButton();
                    Toast.MakeText(this, GetString(Resource.String.continue_GPS), ToastLength.Short).Show();
                });

                alerta.SetNeutralButton(GetString(Resource.String.quit_GPS), (senderAlert, args) =>
                {
                    onMagnetoClearButton();
                    Save();
                    Toast.MakeText(this, GetString(Resource.String.quit_GPS), ToastLength.Short).Show();
                });

                Dialog diag = alerta.Create();
                diag.Show();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same check for a surface, which needs at least 3 distinct outer-ring vertices.
        /// </summary>
        private bool validPolygone(PolygonShape polyshape)
        {
            if (polyshape.OuterRing.Vertices.Distinct().Count() < 3)
            {
                AlertDialog.Builder alerta = new AlertDialog.Builder(this);
                alerta.SetTitle(GetString(Resource.String.end_polygon));
                alerta.SetMessage(GetString(Resource.String.not_enough_point_surface));

                alerta.SetPositiveButton(GetString(Resource.String.continue_GPS), (senderAlert, args) =>
                {
                    onMagnetoDrawEditButton();
                    Toast.MakeText(this, GetString(Resource.String.continue_GPS), ToastLength.Short).Show();
                });

                alerta.SetNeutralButton(GetString(Resource.String.quit_GPS), (senderAlert, args) =>
                {
                    onMagnetoClearButton();
                    Save();
                    Toast.MakeText(this, GetString(Resource.String.quit_GPS), ToastLength.Short).Show();
                });

                Dialog diag = alerta.Create();
                diag.Show();

                return false;
            }

            return true;
        }

        /// <summary>
        /// For example, a (0,0), b (1,0) and c (0,1) give 1·1 − 0·0 = 1, so c is on the left.
        /// </summary>
        private static bool IsLeft(PointShape a, PointShape b, PointShape c)
        {
            // This is the sign of the 2D cross product of a→b and a→c. It is true when c lies to
            // the left of the direction from a to b, and false when c is on the line or to the
            // right.
            return ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) > 0;
        }

        /// <summary>
        /// Treats two vertices as equal when X and Y match exactly. It is used to drop repeated
        /// vertices before drawn lines and surfaces are saved.
        /// </summary>
        internal class VertexComparer : IEqualityComparer<Vertex>
        {
            public bool Equals(Vertex v1, Vertex v2)
            {
                if (v1.X == v2.X && v1.Y == v2.Y)
                    return true;
                return false;
            }

            public int GetHashCode(Vertex obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Java.Lang.Object is the base a C# class needs to implement a Java listener interface.
        /// </summary>
        private class FabAnimatorListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
        {
            private readonly View[] viewsToHide;

            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }

            public void OnAnimationCancel(Android.Animation.Animator animation)
            {
            }

            public void OnAnimationEnd(Android.Animation.Animator animation)
            {
                // The buttons are hidden only if the menu is still closed when the closing
                // animation ends. Reopening it mid-animation leaves them visible.
                if (!isFabOpen)
                {
                    foreach (View view in viewsToHide)
                    {
                        view.Visibility = ViewStates.Gone;
                    }
                }
            }

            public void OnAnimationRepeat(Android.Animation.Animator animation)
            {
            }

            public void OnAnimationStart(Android.Animation.Animator animation)
            {
            }
        }

        /// <summary>
        /// Validates and saves a drawn shape over two presses. While tracking, drawn lines and
        /// surfaces are checked and the track is ended by a long press at the last vertex, which
        /// moves the shape into the edit overlay. Once in edit mode, each edit feature is converted
        /// back to WGS84 and stored in the current entity by type, with offsets for points. Save
        /// then reloads the project and the update handlers are detached.
        /// </summary>
        public void onMagnetoSaveButton()
        {
            if (TheMap.AndroidMap.TrackOverlay.TrackMode != TrackMode.None)
            {
                bool enableSave = true;
                foreach (Feature feat in TheMap.AndroidMap.TrackOverlay.TrackShapeLayer.InternalFeatures)
                {
                    WellKnownType wkt = feat.GetWellKnownType();//For projection
                    switch (wkt)
                    {
                        case WellKnownType.Line:
                            LineShape linestring = feat.GetShape() as LineShape;
                            // Validation runs on the WGS84 shape.
                            linestring = (LineShape)TheMap.GetDeprojectedPointShape(linestring);
                            enableSave &= validLine(linestring);
                            break;

                        case WellKnownType.Polygon:
                            PolygonShape polystring = feat.GetShape() as PolygonShape;
                            polystring = (PolygonShape)TheMap.GetDeprojectedPointShape(polystring);
                            enableSave &= validPolygone(polystring);
                            break;
                    }
                }

                if (enableSave)
                {

                    // A long press at the last added vertex is what finishes the track, and
                    // TrackEnded then switches to edit mode. _endVertex is set by the VertexAdded
                    // handler in OnCreate.
                    TheMap.AndroidMap.TrackOverlay.LongPress(
                    new InteractionArguments() { WorldX = _endVertex.X, WorldY = _endVertex.Y }
                    );
                }
            }
            else
            {
                if (TheMap.AndroidMap.EditOverlay.EditShapesLayer.InternalFeatures.Count > 0)
                {
                    ToastInTimer(GetString(Resource.String.msg_end_recording));
                    SetActionBarCounter(-1, true);
                }
                foreach (Feature feat in TheMap.AndroidMap.EditOverlay.EditShapesLayer.InternalFeatures)
                {
                    WellKnownType wkt = feat.GetWellKnownType();//For projection
                    switch (wkt)
                    {
                        case WellKnownType.Point:
                            PointShape point = feat.GetShape() as PointShape;
                            // Drawn positions are converted back to WGS84 before any offset.
                            point = (PointShape)TheMap.GetDeprojectedPointShape(point);
                            if (ProjectControler.applyDeportSimple)
                            {
                                point = ApplyOffset(point,
                                    ProjectControler.offsetH, ProjectControler.angle);

                                ProjectControler.applyDeportSimple = false;
                            }

                            if (ProjectControler.applyDeportDouble)
                            {
                                if (deportDoubleP1 == null)
                                {
                                    // The first drawn point is the first station. The step-two
                                    // dialog opens and drawing restarts, and the return skips
                                    // saving.
                                    deportDoubleP1 = point;

                                    eli1 = new EllipseShape(
                                        deportDoubleP1,
                                        ProjectControler.offsetH,
                                        GeographyUnit.DecimalDegree, DistanceUnit.Meter);

                                    FragmentTransaction ft = FragmentManager.BeginTransaction();
                                    DeportDoubleStep2DialogFrgt fr = new DeportDoubleStep2DialogFrgt();
                                    fr.Show(ft, "deportDoubleFrg");
                                    ContinueNumerisation();
                                    return;
                                }
                                else if (deportDoubleP2 == null)
                                {
                                    // The first edit feature is skipped while waiting for the
                                    // second station, as the existing note says.
                                    if (feat == TheMap.AndroidMap.EditOverlay.EditShapesLayer.InternalFeatures[0])
                                    {
                                        // skips 2 times (first the feature's current, then the ones to add) 
                                        break;
                                    }
                                    else
                                    {
                                        // A second station at the same place as the first cannot
                                        // give an intersection, so the double offset is abandoned.
                                        if (!point.Equal2D(deportDoubleP1))
                                        {
                                            deportDoubleP2 = point;
                                        }
                                        else
                                        {
                                            ProjectControler.applyDeportDouble = false;
                                            break;
                                        }
                                    }

                                    eli2 = new EllipseShape(
                                       deportDoubleP2,
                                       ProjectControler.offsetH,
                                       GeographyUnit.DecimalDegree,
                                       DistanceUnit.Meter);

                                    MultipointShape crossing = eli1.GetCrossing(eli2);

                                    if (crossing.Points.Count > 1)
                                    {
                                        PointShape pointRight, pointLeft;
                                        if (!IsLeft(eli1.Center, eli2.Center, crossing.Points[0]))
                                        {
                                            pointRight = crossing.Points[0];
                                            pointLeft = crossing.Points[1];
                                        }
                                        else
                                        {
                                            pointLeft = crossing.Points[0];
                                            pointRight = crossing.Points[1];
                                        }

                                        if (ProjectControler.orientation)
                                        {
                                            point = pointLeft;
                                        }
                                        else
                                        {
                                            point = pointRight;
                                        }

                                        // Angle from the second station toward the kept point,
                                        // computed as in the GPS path.
                                        double a = Math.Atan2(point.Y - deportDoubleP2.Y, (point.X - deportDoubleP2.X) * Math.Cos(deportDoubleP2.Y * Math.PI / 180));
                                        ProjectControler.angle = (float)((90 - (a * 180 / Math.PI)) % 360);

                                        deportDoubleP1 = null;
                                        deportDoubleP2 = null;
                                    }
                                    else
                                    {
                                        ToastInTimer("No intersection found");
                                        deportDoubleP1 = null;
                                        deportDoubleP2 = null;
                                        ProjectControler.applyDeportDouble = false;
                                        break;
                                    }
                                }

                                ProjectControler.applyDeportDouble = false;
                            }


                            playFinEnregistrement(Resource.Raw.endRecPointFR);

                            // A drawn point has no measured height, so z_hae holds only the
                            // vertical offset.
                            agiPoint agipoint = new agiPoint(point.X, point.Y)
                            {
                                z_hae = ProjectControler.offsetV,
                                offsetH = ProjectControler.offsetH,
                                offsetV = ProjectControler.offsetV,
                                angle = ProjectControler.angle,
                                date = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd"),
                                time = DateTime.Now.ToUniversalTime().ToString("HH:mm:ss"),
                                dgps = 7
                            };

                            // The drawn point becomes the entity's vertex, and the entity is added
                            // to the document.
                            ProjectControler.CurrentAgiEntity.objGeo.addSommet(agipoint);
                            ProjectControler.CurrentAgi.entities.Add(ProjectControler.CurrentAgiEntity);
                            ProjectControler.CurrentAgi.Save();
                            break;

                        case WellKnownType.Line:
                            LineShape linestring = feat.GetShape() as LineShape;
                            linestring = (LineShape)TheMap.GetDeprojectedPointShape(linestring);

                            // remove duplicated vertices
                            List<Vertex> linest = linestring.Vertices.Distinct(new VertexComparer()).ToList();
                            // A line with fewer than 2 distinct vertices is not written to the
                            // entity.
                            if (linest.Count > 1)
                            {
                                linestring.Vertices.Clear();
                                foreach (Vertex cur in linest)
                                {
                                    linestring.Vertices.Add(cur);
                                }
                                playFinEnregistrement(Resource.Raw.endRecLineFR);

                                // When editing, the vertex list tracked by the edit handlers
                                // replaces the entity's vertices. This keeps the GPS attributes of
                                // unchanged vertices, rather than rebuilding plain vertices from
                                // the shape.
                                if (_update)
                                {
                                    // The working list itself becomes the entity's vertex list.
                                    ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets = SommetsToUpdate;
                                }
                                else
                                {
                                    // A new line gets plain vertices from the shape and joins the
                                    // document.
                                    AddPointFromVertices(linestring.Vertices);
                                    ProjectControler.CurrentAgi.entities.Add(ProjectControler.CurrentAgiEntity);
                                }

                                ProjectControler.CurrentAgi.Save();
                            }

                            break;

                        case WellKnownType.Polygon:
                            PolygonShape polygonshape = feat.GetShape() as PolygonShape;
                            polygonshape = (PolygonShape)TheMap.GetDeprojectedPointShape(polygonshape);

                            // remove duplicated vertices
                            List<Vertex> currentvert = polygonshape.OuterRing.Vertices.Distinct(new VertexComparer()).ToList();
                            polygonshape.OuterRing.Vertices.Clear();
                            foreach (Vertex cur in currentvert)
                            {
                                polygonshape.OuterRing.Vertices.Add(cur);
                            }

                            playFinEnregistrement(Resource.Raw.endRecSurfaceFR);

                            if (_update)
                            {
                                // This re-closes the ring that was opened in ContinueNumerisation
                                // before the list replaces the entity's vertices.
                                SommetsToUpdate.Add(SommetsToUpdate[0]);
                                ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets = SommetsToUpdate;
                            }
                            else
                            {
                                AddPointFromVertices(polygonshape.OuterRing.Vertices);
                                ProjectControler.CurrentAgi.entities.Add(ProjectControler.CurrentAgiEntity);
                            }

                            ProjectControler.CurrentAgi.Save();

                            break;

                        default:
                            // Any other shape type leaves no current entity.
                            ProjectControler.CurrentAgiEntity = null;
                            break;
                    }
                }

                // Recorded as the repeat-last template before Save clears the current entity.
                lastCreatedObject = ProjectControler.CurrentAgiEntity;
                Save();
                _update = false;
                // Detaching the edit handlers here ends update mode. Together with _update =
                // false, later drawing is not routed into SommetsToUpdate.
                TheMap.AndroidMap.TrackOverlay.VertexAdded -= TrackOverlay_VertexAdded;
                TheMap.AndroidMap.EditOverlay.VertexMoving -= EditOverlay_VertexMoving;
                TheMap.AndroidMap.EditOverlay.VertexMoved -= EditOverlay_VertexMoved;
                TheMap.AndroidMap.EditOverlay.VertexRemoving -= EditOverlay_VertexRemoving;
                TheMap.AndroidMap.EditOverlay.VertexAdding -= EditOverlay_VertexAdding;

                MenuEnabler();
            }
        }

        /// <summary>
        /// Adds one vertex per shape vertex, carrying only the position and the current UTC date
        /// and time, with no height or GPS quality values.
        /// </summary>
        private void AddPointFromVertices(Collection<Vertex> vertices)
        {
            foreach (Vertex v in vertices)
            {
                agiPoint point = new agiPoint(v.X, v.Y) { date = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd"), time = DateTime.Now.ToUniversalTime().ToString("HH:mm:ss") };

                ProjectControler.CurrentAgiEntity.objGeo.addSommet(point);
            }
        }

        /// <summary>
        /// Clears both drawing layers, ends drawing, then gives map taps back to the normal
        /// handler. The current entity is stored as the repeat-last template.
        /// </summary>
        private void TerminateNumerisation()
        {
            if (_update)
            {
                // In update mode a clear restores the working list from the entity's saved
                // vertices.
                SommetsToUpdate = ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets.CloneDeep();
            }

            lastCreatedObject = ProjectControler.CurrentAgiEntity;

            // The long press closes any track still in progress before both layers are cleared.
            TheMap.AndroidMap.TrackOverlay.LongPress(new InteractionArguments() { WorldX = _endVertex.X, WorldY = _endVertex.Y });
            // Edit control points are removed before the layers are emptied.
            TheMap.AndroidMap.EditOverlay.ClearAllControlPoints();
            TheMap.AndroidMap.EditOverlay.EditShapesLayer.Open();
            TheMap.AndroidMap.EditOverlay.EditShapesLayer.Clear();

            TheMap.AndroidMap.TrackOverlay.TrackShapeLayer.Open();
            TheMap.AndroidMap.TrackOverlay.TrackShapeLayer.Clear();
            TheMap.AndroidMap.Refresh();

            _shapeDrawed = false;
            TheMap.AddTapEvent();
            MenuEnabler();
        }

        /// <summary>
        /// Ends drawing, reloads the project so the saved geometry shows, drops the current entity
        /// and returns the recorder to Start.
        /// </summary>
        private void Save()
        {
            TerminateNumerisation();
            OpenProject(ProjectControler.CurrentAgi.fileName, false);

            ProjectControler.CurrentAgiEntity = null;
            Magneto.SetMode(MagnetoFragment.MagnetoMode.Start, false);
            _currentAgiClassForCreation = "";
        }

        protected override void OnPause()
        {
            Debug("OnPause MapActivity");

            // The GPS timer keeps running while paused only in Rec mode, so recording continues
            // behind other activities.
            if (Magneto.GetMode() != MagnetoFragment.MagnetoMode.Rec)
            {
                _tmrGps.Stop();
            }

            base.OnPause();
        }

        /// <summary>
        /// Detaches the device handlers so readings no longer reach this activity, then disposes
        /// the timer and the map controller.
        /// </summary>
        protected override void OnDestroy()
        {
            Debug("OnDestroy MapActivity");
            if (Global.getSetting_RD8000() && Global.theRD8000 != null)
            {
                Global.theRD8000.OnChange -= theRD8000_OnChange;
            }
            if (Global.theLaser != null)
            {
                Global.theLaser.OnChange -= theLaser_OnChange;
            }
            _tmrGps.Dispose();
            TheMap.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Runs on each GPS update from the base class. It writes the GPS text and projection code
        /// on the recorder panel, updates the compass when a target is set, and broadcasts the text
        /// locally under the gpsinfo extra.
        /// </summary>
        protected override void OnGpsChanged()
        {
            string gpsInfo = GpsCurrInfo.getGPSInfo(this);

            Color infoC;
            // The info line turns red whenever a GPS filter is set or the current precision is
            // rejected.
            if (Global.getSetting_FiltreGps() != "" || !IsPrecisionValid())
            {
                infoC = Color.Red;
            }
            else
            {
                infoC = Color.Black;
            }

            Magneto.SetInfos(
                gpsInfo,
                "EPSG:" + TheMap.UserBackgroundProjection.ProjCode,
                infoC);

            if (this._targetWGS84 != null || this._targetFeature != null)
            {
                UpdateCompass();
            }

            Intent intent = new Intent("onGPSChanged");
            intent.PutExtra("gpsinfo", gpsInfo);
            // Other screens get the GPS text through this local broadcast named "onGPSChanged".
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }
    }
}
