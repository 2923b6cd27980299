/*
 * Draws only the Chinese Inland River areas zone, which EcaZoneLayer skips. The base constructor
 * calls this override, so the inherited list holds only that zone's areas.
 */
using DALRIVIO.Navvie;
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PortToPort.UserControls
{
    internal class OverLandEcaZoneLayer : EcaZoneLayer
    {
        public OverLandEcaZoneLayer()
        {
        }

        protected override IEnumerable<Tuple<GeoArea_Rhumb, DALRIVIO.Navvie.Zone>> PrepareEcaZonePolygons()
        {
            List<Zone> ecaZones = EngineService.GetEcaZones().ToList();
            // Single throws if no zone, or more than one zone, has this name.
            Zone inlandZone = ecaZones.Single(x => x.Name == "Chinese Inland River areas");
            foreach (var item in inlandZone.Areas)
            {
                yield return Tuple.Create(item, inlandZone);
            }
        }
    }
}
