/*
 * Models ports and a list of them. A Port stores its identity, location, country, time zone and
 * optional links to an alias target and a NearestDtPort. Whenever its name or country is set, it
 * also stores a lowercase copy with punctuation removed in FilterName or FilterCountry. Ports is a
 * List<Port> that adds linear first-match lookups, a sort by name and a copy restricted to a
 * rectangle.
 */
using System.Collections.Generic;
using System.Linq;
using Zalvedor.Core.Geo;
using System;
using PortToPort.Services;

namespace PortToPort.Model {
    public class Port {
        private string _name;
        private string _country;

        /// <summary>
        /// Name and Country go through their setters, so FilterName and FilterCountry are filled
        /// here too; both must be non-null because CleanName lowercases them.
        /// </summary>
        public Port(int id, string name, string portCode, string country, double lat, double lon, string countryCode, TimeZoneInfo timezone, bool isDtPort) {
            PortId = id;
            Name = name;
            PortCode = portCode;
            Position = GeoPoint.FromGeodetic(lat, lon);
            CountryCode = countryCode;
            Country = country;
            TimeZone = timezone;
            IsDtPort = isDtPort;
        }

        /// <summary>
        /// CleanName deletes these characters outright; it handles hyphens separately and turns
        /// them into spaces.
        /// </summary>
        static readonly char[] replaceChars = new char[] { ',', '.', '\'', '(', ')', ';' };

        public string Name {
            get => _name;
            set {
                _name = value;
                FilterName = CleanName(_name);
            }
        }

        public GeoPoint Position { get; set; }

        public string CountryCode { get; set; }

        public TimeZoneInfo TimeZone { get; set; }

        public bool IsDtPort { get; set; }

        public int PortId { get; set; }

        public string PortCode { get; set; }

        public string FilterName { get; set; }

        public string Country {
            get => _country;
            set {
                _country = value;
                FilterCountry = CleanName(_country);
            }
        }
        public string FilterCountry { get; set; }

        public bool Alias { get; set; }

        public string AsciiLat => AsciiPositionService.GetLatAsciiText(Position.LatGeodetic.Degrees);
        
        public string AsciiLon => AsciiPositionService.GetLonAsciiText(Position.Lon.Degrees);
                       
        public Port AliasFor { get; set; }

        /// <summary>
        /// Gives "n/a" when no alias target is set; NearestDtPortName follows the same rule.
        /// </summary>
        public string AliasForName => (AliasFor != null) ? AliasFor.Name : "n/a";
        
        public string CountryAndPosition => Country + " " + AsciiLat + " " + AsciiLon;

        public Port NearestDtPort { get; set; }

        public string NearestDtPortName => (NearestDtPort != null) ? NearestDtPort.Name : "n/a";

        /// <summary>
        /// Example: "Kota-Kinabalu (Sabah)" is lowercased, its hyphen becomes a space and its
        /// brackets are dropped, giving "kota kinabalu sabah". The final Replace makes a single
        /// pass, so a run of three spaces shrinks to two, not one.
        /// </summary>
        private static string CleanName(string name) {
            var cleanName = name.ToLower();
            cleanName = String.Join("", cleanName.Replace("-"," ").Split(replaceChars));
            return cleanName.Replace("  ", " ");
        }

        public override string ToString() {
            return Name;
        }

    }

    public class Ports : List<Port> {

        public Ports() {
            // empty
        }

        /// <summary>
        /// These lookups compare exactly and case-sensitively, return the first match in list
        /// order, and return null when nothing matches.
        /// </summary>
        public Port GetPortByName(string name) {
            return this.FirstOrDefault(port => port.Name == name);
        }

        public Port GetPortByPortCode(string portCode) {
            return this.FirstOrDefault(port => port.PortCode == portCode);
        }

        public Port GetPortById(int id) {
            return this.FirstOrDefault(port => port.PortId == id);
        }

        public void SortByName() {
            if (this.Count == 0) {
                return;
            }
            // string.Compare uses the current culture, and List.Sort is not stable, so ports with
            // equal names may change places.
            this.Sort((p1, p2) => string.Compare(p1.Name, p2.Name));
        }

        public Port GetAliasPortByName(string name) {
            return this.FirstOrDefault(port => port.Alias && port.Name == name);
        }
        
        /// <summary>
        /// The new list holds the same Port objects, not copies, so edits to a port show in both
        /// lists.
        /// </summary>
        public Ports FilteredTo(CylRect rect) {
            var filter = new Ports();
            filter.AddRange(this.Where(port => rect.Intersects(port.Position)));
            return filter;
        }
    }
}
