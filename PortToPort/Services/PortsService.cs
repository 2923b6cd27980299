namespace PortToPort.Services
{
    using PortToPort.Model;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Builds port lists from the engine's port data, so each call creates new Port objects.
    /// </summary>
    internal static class PortsService
    {
        /// <summary>
        /// The ports panel should just show all available ports from the API
        /// </summary>
        internal static Ports GetPortsForPortsPanel()
        {
            return GetPortsUnfiltered();
        }

        /// <summary>
        /// This needs to filter out the ports that are not in the current distance tables
        /// </summary>
        internal static Ports GetPortsForVoyageBuilder()
        {
            // Only distance-table ports and their aliases are included.
            return GetDtPorts();
        }

        /// <summary>
        /// This gets the routing ports, i.e. the ports whose code contains CP, SP, RP or ZZ
        /// </summary>
        internal static List<Port> GetRoutingPorts()
        {
            // Matches the text anywhere in the code, not only at the start, so any code containing
            // one of these letter pairs counts as a routing port.
            return GetPortsUnfiltered().Where(x =>
            {
                List<string> codesToSearch = new();
                codesToSearch.Add("CP");
                codesToSearch.Add("SP");
                codesToSearch.Add("RP");
                codesToSearch.Add("ZZ");

                foreach (string codeToSearch in codesToSearch)
                {
                    if (x.PortCode.Contains(codeToSearch))
                    {
                        return true;
                    }
                }

                return false;
            }).ToList();
        }

        /// <summary>
        /// This gets the ports and aliases that are in the distance tables
        /// </summary>
        private static Ports GetDtPorts()
        {
            // Aliases get their own id and name but take the code, country, position and time zone
            // of their parent port, and AliasFor links back to it.
            Ports ports = new();

            //first we add all the ports that are in the distance tables
            foreach (DALRIVIO.Navvie.Port navviePort in EngineService.GetPorts())
            {
                Port port = new(navviePort.Id, navviePort.Name, navviePort.Code, navviePort.Country, navviePort.LatGeodetic, navviePort.Lon, navviePort.CountryCode, navviePort.TimeZone, true);
                ports.Add(port);

                foreach (DALRIVIO.Navvie.PortAlias navviePortAlias in navviePort.Aliases)
                {

                    Port alias = new(navviePortAlias.Id, navviePortAlias.Name, navviePort.Code, navviePort.Country, navviePort.LatGeodetic, navviePort.Lon, navviePort.CountryCode, navviePort.TimeZone, true);
                    alias.Alias = true;
                    alias.AliasFor = port;
                    ports.Add(alias);
                }
            }
            // Sorted before the routing entry is removed; the match is on the exact name, so an
            // alias with that name is removed too.
            ports.SortByName();
            ports.RemoveAll(x => x.Name == "Singapore - Routing");

            return ports;
        }

        /// <summary>
        /// Distance-table ports must be added first, because each non-table port looks up its
        /// nearest port among the ports already added.
        /// </summary>
        internal static Ports GetPortsUnfiltered()
        {
            Ports ports = new();
            //first we add all the ports that are in the distance tables
            foreach (DALRIVIO.Navvie.Port navviePort in EngineService.GetPorts())
            {
                Port port = new(navviePort.Id, navviePort.Name, navviePort.Code, navviePort.Country, navviePort.LatGeodetic, navviePort.Lon, navviePort.CountryCode, navviePort.TimeZone, true);
                ports.Add(port);

                foreach (DALRIVIO.Navvie.PortAlias navviePortAlias in navviePort.Aliases)
                {
                    Port alias = new(navviePortAlias.Id, navviePortAlias.Name, navviePort.Code, navviePort.Country, navviePort.LatGeodetic, navviePort.Lon, navviePort.CountryCode, navviePort.TimeZone, true);
                    alias.Alias = true;
                    alias.AliasFor = port;
                    ports.Add(alias);
                }
            }

            //then the ports that are not in the distance tables
            foreach (DALRIVIO.Navvie.NonDistanceTablePort nonDtPort in EngineService.GetNonDistanceTablePorts())
            {
                Port port = new(nonDtPort.Id, nonDtPort.Name, nonDtPort.Code, nonDtPort.Country, nonDtPort.LatGeodetic, nonDtPort.Lon, nonDtPort.CountryCode, nonDtPort.TimeZone, false);
                // Single throws unless exactly one port added so far has that id.
                port.NearestDtPort = ports.Single(p => p.PortId == nonDtPort.NearestPort.Id);
                ports.Add(port);

                foreach (DALRIVIO.Navvie.PortAlias navviePortAlias in nonDtPort.Aliases)
                {
                    Port alias = new(navviePortAlias.Id, navviePortAlias.Name, nonDtPort.Code, nonDtPort.Country, nonDtPort.LatGeodetic, nonDtPort.Lon, nonDtPort.CountryCode, nonDtPort.TimeZone, false);
                    alias.Alias = true;
                    alias.AliasFor = port;
                    ports.Add(alias);
                }
            }
            ports.SortByName();
            ports.RemoveAll(x => x.Name == "Singapore - Routing");

            return ports;
        }

    }
}
