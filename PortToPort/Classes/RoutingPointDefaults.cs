using System.Collections.Generic;
using System.Linq;
using PortToPort.Model;
using PortToPort.Services;

namespace PortToPort.Classes
{
    /// <summary>
    /// The user's own default routing: the routing rules and the saved open state and favourite
    /// flag of each routing point.
    /// </summary>
    public class RoutingPointDefaults
    {
        public bool DefaultAntipiracy { get; set; } = true;

        public bool DefaultEnvNavReg { get; set; } = true;

        public List<XmlRoutingPoint> XmlDefaultRoutingPoints { get; set; } = new List<XmlRoutingPoint>();

        /// <summary>
        /// The Ids of the favourite routing points, kept from one session to the next.
        /// </summary>
        public List<string> FavouriteRoutingPointCodes { get; set; } = new List<string>();

        /// <summary>
        /// The saved routing points when there are any, otherwise the engine's defaults.
        /// </summary>
        public RoutingPoints GetNonBralalorDefaultRouteOptions()
        {
            if (!XmlDefaultRoutingPoints.Any())
                return EngineService.GetDefaultRoutingPoints();

            var routingPoints = new RoutingPoints();
            routingPoints.AddRange(XmlDefaultRoutingPoints.Select(x => new RoutingPoint(x)));
            return routingPoints;
        }

        public void SetNonBralalorDefaultRouteOptions(RoutingPoints routingPoints)
        {
            XmlDefaultRoutingPoints = routingPoints.Select(rp => new XmlRoutingPoint { Id = rp.Id, Name = rp.Name, Open = rp.Open, IsFavourite = rp.IsFavourite }).ToList();
        }
    }
}
