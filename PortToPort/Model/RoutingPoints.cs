/*
 * A list of routing points whose Copy builds a new list from each element's own Copy; Routing
 * returns a fresh copy on every read.
 */
using System.Collections.Generic;
using System.Linq;

namespace PortToPort.Model {

    public class RoutingPoints : List<RoutingPoint> {
        public RoutingPoints() {
            // empty
        }

        public IEnumerable<RoutingPoint> Routing => Copy();

        public RoutingPoints Copy() {
            RoutingPoints cp = new RoutingPoints();
            cp.AddRange(this.Select(rp => rp.Copy()));
            return cp;
        }
    }
}
