/*
 * Adapts a mock sensor's simulator to the satellite interface of SsiSatellitesBase. The
 * constructor subscribes to the simulator's satellite updates and to the sensor's connection
 * changes, and updates reach listeners only while the streaming state is Streaming. Mask reads and
 * writes both go through the simulator's tracking options. A write first reads the current
 * options, so parameters left out of the mask keep their values. Start and stop set a transitional
 * state around the simulator call, and a lost connection forces the state back to NotStreaming.
 */
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace MockGnssAdapters
{
  internal class MockSatellites : SsiSatellitesBase
  {
    /// <summary>
    /// Source of the simulator and of connection events; every member of this class works through
    /// it.
    /// </summary>
    readonly MockSensor _sensor;

    public MockSatellites(MockSensor sensor)
    {
      _sensor = sensor;
      // Both subscriptions are made once, at construction, so updates may arrive before streaming
      // starts; the handler filters them by streaming state.
      _sensor.Simulator.NewSatelliteValues += SimulatorOnNewSatelliteValues;
      _sensor.ConnectionStateChanged += SensorConnectionStateChanged;
    }

    #region Event handling

    void SensorConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
    {
      // Only NotConnected changes the streaming state; other connection states leave it as it is.
      if (e.ConnectionState == ConnectionState.NotConnected)
        CurrentStreamingState = StreamingState.NotStreaming;
    }

    void SimulatorOnNewSatelliteValues(object sender, SatelliteUpdateEventArgs e)
    {
      // Updates that arrive while the state is Starting, Stopping or NotStreaming are dropped, not
      // queued.
      if (CurrentStreamingState == StreamingState.Streaming)
        OnSatellitesUpdate(e.SatelliteContainer);
    }

    #endregion

    #region Class Implementation

    /// <summary>
    /// These six types are the same ones handled by CreateSatelliteMaskParameter and by the switch
    /// in SetSatelliteMask.
    /// </summary>
    public override IEnumerable<SatelliteMaskParameterType> ListSupportedSatelliteMaskParameterTypes()
    {
      yield return SatelliteMaskParameterType.MinElevation;
      yield return SatelliteMaskParameterType.TrackGPS;
      yield return SatelliteMaskParameterType.TrackGlonass;
      yield return SatelliteMaskParameterType.TrackGalileo;
      yield return SatelliteMaskParameterType.TrackBeiDou;
      yield return SatelliteMaskParameterType.TrackQZSS;
    }

    public override ISatelliteMaskParameter CreateSatelliteMaskParameter(SatelliteMaskParameterType satelliteMaskParameterType)
    {
      // Types rejected by IsSupported throw here, before any of the branches below are tried.
      if (!IsSupported(satelliteMaskParameterType))
        throw new ArgumentException("Satellite mask parameter type not supported.", "satellite mask parameter type");

      if (satelliteMaskParameterType == SatelliteMaskParameterType.MinElevation)
        return new SatelliteMaskParameterMinElevation(0, 90) {MinElevation = 10};
      if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackGPS)
        return new SatelliteMaskParameterTrackGPS {TrackGPS = true};
      if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackGlonass)
        return new SatelliteMaskParameterTrackGlonass {TrackGlonass = true};
      if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackGalileo)
        return new SatelliteMaskParameterTrackGalileo {TrackGalileo = true};
      if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackBeiDou)
        return new SatelliteMaskParameterTrackBeiDou {TrackBeiDou = true};
      if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackQZSS)
        return new SatelliteMaskParameterTrackQZSS {TrackQZSS = true};

      // Reached only for a type that passes IsSupported but has no branch above.
      return null;
    }

    public override SatelliteMask GetSatelliteMask()
    {
      var minElevation = 0.0;
      var maxElevation = 0.0;
      var trackGPS = false;
      var trackGlonass = false;
      var trackGalileo = false;
      var trackBeiDou = false;
      var trackQZSS = false;

      _sensor.Simulator.GetTrackingOptions(out minElevation, out maxElevation, out trackGPS, out trackGlonass, out trackGalileo,
                                  out trackBeiDou, out trackQZSS);

      var parameterList = new List<ISatelliteMaskParameter>();
      // The returned mask always holds all six parameters, in the same order as
      // ListSupportedSatelliteMaskParameterTypes.
      parameterList.Add(new SatelliteMaskParameterMinElevation(0, 90) {MinElevation = minElevation});
      parameterList.Add(new SatelliteMaskParameterTrackGPS {TrackGPS = trackGPS});
      parameterList.Add(new SatelliteMaskParameterTrackGlonass {TrackGlonass = trackGlonass});
      parameterList.Add(new SatelliteMaskParameterTrackGalileo {TrackGalileo = trackGalileo});
      parameterList.Add(new SatelliteMaskParameterTrackBeiDou {TrackBeiDou = trackBeiDou});
      parameterList.Add(new SatelliteMaskParameterTrackQZSS {TrackQZSS = trackQZSS});

      return new SatelliteMask(parameterList);
    }

    public override void SetSatelliteMask(SatelliteMask satelliteMask)
    {
      if (satelliteMask == null)
        throw new ArgumentNullException("Satellite Mask");
      else
      {
        var minElevation = 0.0;
        var maxElevation = 0.0;
        var trackGPS = false;
        var trackGlonass = false;
        var trackGalileo = false;
        var trackBeiDou = false;
        var trackQZSS = false;

        // The current options are read first, so any parameter missing from the mask keeps its
        // present value. For example, a mask holding only TrackGPS = false disables GPS and leaves
        // the minimum elevation and the other constellations unchanged.
        _sensor.Simulator.GetTrackingOptions(out minElevation, out maxElevation, out trackGPS, out trackGlonass, out trackGalileo,
                                    out trackBeiDou, out trackQZSS);

        // If a type appears twice, the later parameter wins. Types without a case are ignored.
        foreach (ISatelliteMaskParameter parameter in satelliteMask.Parameters)
        {
          switch (parameter.Type)
          {
            case SatelliteMaskParameterType.MinElevation:
              // The cast relies on parameter.Type matching the object's interface; a mismatch
              // throws InvalidCastException.
              minElevation = ((ISatelliteMaskParameterMinElevation) parameter).MinElevation;
              break;
            case SatelliteMaskParameterType.TrackGPS:
              trackGPS = ((ISatelliteMaskParameterTrackGPS) parameter).TrackGPS;
              break;
            case SatelliteMaskParameterType.TrackGlonass:
              trackGlonass = ((ISatelliteMaskParameterTrackGlonass) parameter).TrackGlonass;
              break;
            case SatelliteMaskParameterType.TrackGalileo:
              trackGalileo = ((ISatelliteMaskParameterTrackGalileo) parameter).TrackGalileo;
              break;
            case SatelliteMaskParameterType.TrackBeiDou:
              trackBeiDou = ((ISatelliteMaskParameterTrackBeiDou) parameter).TrackBeiDou;
              break;
            case SatelliteMaskParameterType.TrackQZSS:
              trackQZSS = ((ISatelliteMaskParameterTrackQZSS) parameter).TrackQZSS;
              break;
          }
        }
        _sensor.Simulator.SetValues(minElevation, trackGPS, trackGlonass, trackGalileo, trackBeiDou, trackQZSS);
      }
    }

    public override void StartSatelliteStreaming()
    {
      // The error check runs before any state change, so if it throws, the streaming state stays
      // as it was.
      _sensor.ThrowSensorErrors();

      CurrentStreamingState = StreamingState.Starting;
      // If this call throws, the state is left at Starting and incoming updates keep being
      // dropped.
      _sensor.Simulator.StartSatelliteStreaming();
      CurrentStreamingState = StreamingState.Streaming;
    }

    public override void StopSatelliteStreaming()
    {
      _sensor.ThrowSensorErrors();

      CurrentStreamingState = StreamingState.Stopping;
      // If this call throws, the state is left at Stopping.
      _sensor.Simulator.StopSatelliteStreaming();
      CurrentStreamingState = StreamingState.NotStreaming;
    }

    public override void SetSatelliteEnabled(ISatellite satellite, bool enabled)
    {
      if (satellite == null)
        throw new ArgumentNullException("Satellite");

      // The satellite is passed straight to the simulator; unlike start and stop, no sensor error
      // check runs first.
      _sensor.Simulator.SetSatelliteEnabled(satellite, enabled);
    }

    public override void ResetSatelliteTracking()
    {
      // Only sensor errors surface here; no tracking state is changed.
      _sensor.ThrowSensorErrors();
      //does not need to be implemented
    }

    /// <summary>
    /// Seven types are listed, including GnssUnspecified and CompassRNC, which have no matching
    /// mask parameter.
    /// </summary>
    public override IEnumerable<SatelliteType> ListSupportedSatelliteTypes()
    {
      yield return SatelliteType.Beidou;
      yield return SatelliteType.CompassRNC;
      yield return SatelliteType.GPS;
      yield return SatelliteType.Galileo;
      yield return SatelliteType.Glonass;
      yield return SatelliteType.GnssUnspecified;
      yield return SatelliteType.QZSS;
    }

    #endregion
  }
}
