/*
 * Carries a via point's id, name and latitude/longitude as plain settable properties.
 */
namespace PortToPort.Services.WebService
{
    public class ViaPointDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public double Lat { get; set; }

        public double Lon { get; set; }
    }
}
