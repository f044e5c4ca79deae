// Stands in for Brimeto.Ssi.DriverCommon.Interfaces (Brimeto sensor SDK): base classes of the instrument readings.
namespace Brimeto.Ssi.DriverCommon.Interfaces
{
    public abstract partial class SsiPressureBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Pressure; } }

        public abstract double GetPressure();
    }

    public abstract partial class SsiTemperatureBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Temperature; } }

        public abstract double GetTemperature();
    }

    public abstract partial class SsiPpmCorrectionParameterBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.PpmCorrectionParameter; } }

        public abstract double CarrierWaveLength { get; }

        public abstract double RefractiveIndex { get; }
    }
}
