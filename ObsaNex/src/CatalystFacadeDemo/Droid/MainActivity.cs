/*
 * Connects the mock GNSS driver on a worker thread as soon as the screen opens, then shows each
 * position fix and, for each constellation, how many satellites are used out of those tracked. The
 * connect button checks _sensor: when it is null the button connects, otherwise it disconnects.
 * Driver callbacks can come from any thread, so every view update goes through RunOnUiThread. The
 * satellite counts reach the view through the SatelliteSummaryUpdate event, whose handler is
 * attached in OnCreate before the first connection starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Widget;
using Brimeto.Ssi;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using ObsaNex.Droid;

namespace CatalystFacadeDemo.Droid
{
    /// <summary>
    /// Set-up and status of the Catalyst receiver (the mock GNSS driver): connection, last
    /// position, and satellites used / tracked per constellation.
    /// </summary>
    [Activity(Label = "Catalyst")]
    public class MainActivity : Activity
    {
        /// <summary>
        /// Set only after every connection step has succeeded, and tested by the button and by
        /// Disconnect; _positioning and _satellites are assigned earlier, while connection is still
        /// in progress.
        /// </summary>
        private ISensor _sensor;
        private SsiPositioningBase _positioning;
        private SsiSatellitesBase _satellites;

        /// <summary>
        /// Raised on the UI thread with the per-constellation counts of each satellite list.
        /// </summary>
        internal event EventHandler<SatelliteSummaryUpdateArgs> SatelliteSummaryUpdate;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(ObsaNex.Droid.Resource.Layout.catalyst_main);
            FindViewById<Button>(ObsaNex.Droid.Resource.Id.btnCatalystConnect).Click += (sender, e) =>
            {
                if (_sensor == null) Connect(); else Disconnect();
            };
            SatelliteSummaryUpdate += (sender, e) =>
            {
                // One line per satellite type with its type char, then used / tracked; eleven
                // satellites of one type with eight enabled give a line ending in "8 / 11".
                FindViewById<TextView>(ObsaNex.Droid.Resource.Id.txtCatalystSatellites).Text = string.Join("\n",
                    e.SatelliteSummaries.Select(s => s.Key + " (" + s.Value.Type + "): " + s.Value.Used + " / " + s.Value.Tracked));
            };
            // Connects at once on opening, so the button is only needed to reconnect after a
            // disconnect or a failure.
            Connect();
        }

        private void Connect()
        {
            SetStatus("Connecting...");
            // Connecting blocks, so it runs on its own thread. Any exception from connecting or
            // starting the streams ends up in the status text.
            new Thread(() =>
            {
                try
                {
                    // If any step throws, _sensor stays null, so the next press of the button
                    // tries to connect again.
                    var sensor = LocatedActivity.ConnectSensor(typeof(Brimeto.Ssi.Driver.MockGnss.MockDriver), ApplicationContext);
                    _positioning = sensor.GetInterface<SsiPositioningBase>();
                    _positioning.NewPositioningObservations += OnPositioningObservations;
                    _positioning.StartPositioning(new PositioningSettings());
                    _satellites = sensor.GetInterface<SsiSatellitesBase>();
                    _satellites.SatellitesUpdate += OnSatellitesUpdate;
                    _satellites.StartSatelliteStreaming();
                    _sensor = sensor;
                    SetStatus("Connected");
                }
                catch (Exception e)
                {
                    SetStatus("Not connected: " + e.Message);
                }
            }).Start();
        }

        private void Disconnect()
        {
            // _sensor is cleared before anything is stopped, so a second call, such as OnDestroy
            // after the button, returns at once.
            var sensor = _sensor;
            _sensor = null;
            if (sensor == null) return;
            // Handlers are detached before the streams stop, so later observations no longer reach
            // this screen's handlers.
            _positioning.NewPositioningObservations -= OnPositioningObservations;
            _satellites.SatellitesUpdate -= OnSatellitesUpdate;
            // Errors while stopping are ignored, and the screen reports not connected whatever the
            // driver does.
            try
            {
                _positioning.StopPositioning();
                _satellites.StopSatelliteStreaming();
                sensor.Disconnect();
            }
            catch (Exception) { }
            SetStatus("Not connected");
        }

        private void SetStatus(string text)
        {
            RunOnUiThread(() => FindViewById<TextView>(ObsaNex.Droid.Resource.Id.txtCatalystStatus).Text = text);
        }

        private void OnPositioningObservations(object sender, PositioningObservationEventArgs e)
        {
            var observations = e.GetObservations();
            if (!observations.HasObservation<ICoordinateObservation>(ObservationType.Coordinate)) return;
            var c = observations.GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
            // The driver gives angles in radians, and they are converted to degrees here: 0.7854
            // rad shows as 45.0000000. Height is shown with three decimals.
            string text = "Lat " + (c.Latitude * 180 / Math.PI).ToString("0.0000000") + "  Lon " + (c.Longitude * 180 / Math.PI).ToString("0.0000000") + "  H " + c.Height.ToString("0.000");
            RunOnUiThread(() => FindViewById<TextView>(ObsaNex.Droid.Resource.Id.txtCatalystPosition).Text = text);
        }

        private void OnSatellitesUpdate(object sender, SatelliteUpdateEventArgs e)
        {
            // The counts are rebuilt from scratch at each update and keyed by the name of the
            // satellite type. Every satellite counts as tracked, and it counts as used only when
            // Enabled.
            var summaries = new Dictionary<string, SatelliteSummary>();
            foreach (ISatellite satellite in e.SatelliteContainer.Satellites)
            {
                string key = satellite.SatelliteType.ToString();
                if (!summaries.ContainsKey(key))
                {
                    summaries[key] = new SatelliteSummary(satellite.SatelliteTypeChar);
                }
                summaries[key].Tracked++;
                if (satellite.Enabled)
                {
                    summaries[key].Used++;
                }
            }
            // Raised on the UI thread, so handlers may change views directly.
            RunOnUiThread(() => SatelliteSummaryUpdate?.Invoke(this, new SatelliteSummaryUpdateArgs(summaries)));
        }

        protected override void OnDestroy()
        {
            // Stops the streams and releases the sensor when the screen goes away; does nothing if
            // it never connected.
            Disconnect();
            base.OnDestroy();
        }
    }
}
