// Stands in for Brimeto.Ssi.Interfaces.SensorProperties (Brimeto sensor SDK): the properties a sensor reports.
namespace Brimeto.Ssi.Interfaces.SensorProperties
{
    public partial interface ISensorProperty
    {
        string Value { get; }
    }

    public partial class SensorModelProperty : ISensorProperty
    {
        public string Value { get; set; }
    }

    public partial class SensorSerialNumberProperty : ISensorProperty
    {
        public string Value { get; set; }
    }

    public partial class SensorFirmwareProperty : ISensorProperty
    {
        public string Value { get; set; }
    }

    public partial class SensorNameProperty : ISensorProperty
    {
        public string Value { get; set; }
    }
}
