using System;
using Brimeto.Ssi.DriverCommon.Interfaces;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Class representing a mock implementation of the <see cref="ISsiTemperature" /> feature.
    /// </summary>
    public class SsiTemperature : SsiTemperatureBase
    {
        private readonly MockSensorBase sensor;

        public SsiTemperature(MockSensorBase sensor)
        {
            this.sensor = sensor;
        }

        /// <inheritdoc />
        public override double GetTemperature()
        {
            // Throw sensor errors if any
            this.sensor.ThrowSensorErrors(true);

            // A new Random is created on each call, so calls made close together can return equal
            // values.
            Random random = new Random();
            double randomDouble = random.NextDouble();
            // Maps NextDouble's [0, 1) onto [19, 21): for example 0.25 gives (0.25 - 0.5) * 2 + 20
            // = 19.5.
            return ((randomDouble - 0.5) * 2d) + 20d;
        }
    }
}
