// Stands in for Brimeto.Ssi.Interfaces.Gnss (Brimeto sensor SDK): geographic coordinates.
namespace Brimeto.Ssi.Interfaces.Gnss
{
    /// <summary>Latitude and longitude in radians, height in metres.</summary>
    public partial class Coordinates
    {
        public Coordinates(double latitude, double longitude, double height)
        {
            Latitude = latitude;
            Longitude = longitude;
            Height = height;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        public double Height { get; private set; }
    }
}
