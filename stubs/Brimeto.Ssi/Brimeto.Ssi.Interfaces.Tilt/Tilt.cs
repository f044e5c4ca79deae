// Stands in for Brimeto.Ssi.Interfaces.Tilt (Brimeto sensor SDK): level tilt values and their events.
using System;

namespace Brimeto.Ssi.Interfaces.Tilt
{
    public enum TiltState
    {
        Enabled,
        Disabled,
    }

    /// <summary>The tilt of the instrument's level along its two axes, in radians.</summary>
    public partial class LevelTilt
    {
        public LevelTilt(double longitudinalTilt, double transversalTilt, TiltState state)
        {
            LongitudinalTilt = longitudinalTilt;
            TransversalTilt = transversalTilt;
            State = state;
        }

        public double LongitudinalTilt { get; private set; }

        public double TransversalTilt { get; private set; }

        public TiltState State { get; private set; }
    }

    public partial class TiltChangedEventArgs : EventArgs
    {
        public TiltChangedEventArgs(LevelTilt tilt)
        {
            Tilt = tilt;
        }

        public LevelTilt Tilt { get; private set; }
    }

    public partial class TiltStateChangedEventArgs : EventArgs
    {
        public TiltStateChangedEventArgs(TiltState tiltState)
        {
            TiltState = tiltState;
        }

        public TiltState TiltState { get; private set; }
    }
}
