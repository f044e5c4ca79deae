using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverCommon;

namespace ObsaNex.Tests.Drivers
{
    /// <summary>What the SDK host does with a driver: create it through its private constructor with a licence, ask it for a sensor.</summary>
    static class SsiHostHelper
    {
        public static DriverBase CreateDriver(Type driverType)
        {
            return DriverBase.Create(driverType, new ApplicationLicense());
        }

        public static ISensor ConnectMock()
        {
            var sensor = CreateDriver(typeof(Brimeto.Ssi.Driver.MockGnss.MockDriver)).CreateSensor();
            sensor.Connect(new ConnectionSettings(new IConnectionParameter[0]));
            return sensor;
        }

        /// <summary>Waits until the condition holds (false after the timeout).</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            return SpinWait.SpinUntil(condition, milliseconds);
        }

        public static int Count<T>(List<T> list)
        {
            lock (list) return list.Count;
        }

        public static T Last<T>(List<T> list)
        {
            lock (list) return list[list.Count - 1];
        }
    }
}
