/*
 * Ties the Android internal GPS driver to its metadata through the attribute, and builds a Sensor
 * paired with a fresh SensorImplementation each time a sensor is requested.
 */
namespace Brimeto.Ssi.Driver.AndroidInternal.Gps.Driver.Android
{
    using System.Diagnostics.CodeAnalysis;
    using App.Positioning;
    using DriverCommon;

    [SensorDriver(typeof(AndroidGpsDriverInformation))]
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used by the framework to instantiate this driver.")]
    public class Driver : DriverBase
    {
        /// <summary>
        /// The constructor is private, so it can only be reached from inside this class or by
        /// reflection; it just passes the license to DriverBase.
        /// </summary>
        private Driver(IApplicationLicense license)
            : base(license)
        {
        }

        protected override IDriverInformation CreateDriverInformation()
        {
            return new AndroidGpsDriverInformation();
        }

        protected override ISensor CreateSensorInternal()
        {
            return new Sensor(this, new SensorImplementation());
        }
    }
}
