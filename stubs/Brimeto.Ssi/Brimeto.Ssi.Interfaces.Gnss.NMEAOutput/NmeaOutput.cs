// Stands in for Brimeto.Ssi.Interfaces.Gnss.NMEAOutput (Brimeto sensor SDK): NMEA output ports and settings.
namespace Brimeto.Ssi.Interfaces.Gnss.NMEAOutput
{
    public enum NmeaDevicePort
    {
        BluetoothOne,
        BluetoothTwo,
        BluetoothThree,
        SerialOne,
        SerialTwo,
    }

    public partial interface INmeaOutputSettings
    {
    }
}
