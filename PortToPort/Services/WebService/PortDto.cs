namespace PortToPort.Services.WebService
{
    // These classes are duplicates of what we have in the API, not really happy about that but they are dumb containers to translate data in
    // And if we did a shared dll it would intertwine the distance tables version to the API
    // which I'm not comfortable with
    public class PortDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PortCode { get; set; }

        public string Country { get; set; }

        public double Lat { get; set; }

        public double Lon { get; set; }

        public bool Alias { get; set; }

        /// <summary>
        /// Kept nullable because not every port refers to an alias.
        /// </summary>
        public int? AliasId { get; set; }
    }
}
