/*
 * Holds the distances a route covers in each named zone, a zone-entry count, and a total summed
 * across the zones.
 */
namespace PortToPort.Model {
    public class SecaDistances {
        public SecaDistances() {
            // empty
        }

        public double DistanceToFirstZone { get; set; }
        public double DistanceInBalticZone { get; set; }
        public double DistanceInNorthSeaZone { get; set; }
        public double DistanceInCaliforniaZone { get; set; }
        public double DistanceInUsEcaWestZone { get; set; }
        public double DistanceInUsEcaEastZone { get; set; }
        public double DistanceInUsIslandsZone { get; set; }
        public double DistanceInUsHawaiiIslandsZone { get; set; }
        public double DistanceInChinaZone { get; set; }
        public double DistanceInKoreaZone { get; set; }

        public int NumEntries { get; set; }
        
        /// <summary>
        /// Sums only the nine in-zone distances; DistanceToFirstZone and NumEntries are left out.
        /// For example, 12 before the first zone plus 30 and 8 inside two zones gives a total of
        /// 38.
        /// </summary>
        public double TotalSecaDistance => DistanceInBalticZone +
                                           DistanceInNorthSeaZone +
                                           DistanceInCaliforniaZone +
                                           DistanceInUsEcaWestZone +
                                           DistanceInUsEcaEastZone +
                                           DistanceInUsIslandsZone +
                                           DistanceInUsHawaiiIslandsZone +
                                           DistanceInChinaZone +
                                           DistanceInKoreaZone;
        
    }
}
