using System;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase
{
    public abstract partial class MockSimulatorBase
    {
        /// <summary>
        /// The level tilt of the simulated instrument: a jitter of at most +/-0.0005 degrees per axis around level,
        /// within the compensator's range.
        /// </summary>
        public LevelTilt GetTilt()
        {
            return new LevelTilt((Rnd.NextDouble() - 0.5) * 0.001 / 180 * Math.PI,
                (Rnd.NextDouble() - 0.5) * 0.001 / 180 * Math.PI, TiltState.Enabled);
        }
    }
}
