// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Tilt (Brimeto sensor SDK): base classes of the tilt features.
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Tilt
{
    /// <summary>Level tilt feature: polls the tilt, streams it through TiltChanged.</summary>
    public abstract partial class SsiTiltBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Tilt; } }

        public event EventHandler<TiltChangedEventArgs> TiltChanged;

        public event EventHandler<TiltStateChangedEventArgs> TiltStateChanged;

        public StreamingState StreamingState { get; protected set; }

        public abstract IEnumerable<TiltState> ListSupportedTiltStates();

        public abstract LevelTilt GetTilt();

        public abstract void StartStreamingTiltValues();

        public abstract void StopStreamingTiltValues();

        protected void OnTiltChanged(TiltChangedEventArgs e)
        {
            TiltChanged?.Invoke(this, e);
        }

        protected void OnTiltStateChanged(TiltStateChangedEventArgs e)
        {
            TiltStateChanged?.Invoke(this, e);
        }
    }

    public abstract partial class SsiTiltCompensatorBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.TiltCompensator; } }

        public abstract bool IsCompensatorEnabled { get; }

        public abstract void EnableCompensator();

        public abstract void DisableCompensator();
    }
}
