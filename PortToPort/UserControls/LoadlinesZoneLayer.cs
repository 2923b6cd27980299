/*
 * Draws load line zones as translucent filled polygons, with each zone coloured by looking up its
 * name in a fixed table. The constructor pulls all zones from EngineService, turns each area into
 * an entry that carries its colour and owning zone, and registers those zones with HitTestService.
 * Rendering reuses that list, skips areas outside the view, and projects each vertex to pixels.
 * Nothing is drawn while ShowLayer is false, and every set of ShowLayer calls NotifyDataLoaded.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PortToPort.UserControls
{
    internal class LoadlinesZoneLayer : LayerBase
    {
        private bool _showLayer = false;
        /// <summary>
        /// Each entry holds one area, that area's fill colour and its owning zone. A zone with
        /// several areas yields several entries that share the same colour and zone.
        /// </summary>
        private readonly List<Tuple<GeoArea_Rhumb, SKColor, DALRIVIO.Navvie.Zone>> _currentLoadLinesZonePolygons;

        public LoadlinesZoneLayer()
        {
            _currentLoadLinesZonePolygons = PrepareLoadLinesZonePolygons().ToList();
            // Registration runs once per entry, so a zone with N areas is passed to
            // AddZoneToNavvieShapes N times.
            foreach (var item in _currentLoadLinesZonePolygons)
            {
                HitTestService.AddZoneToNavvieShapes(item.Item3);
            }
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            if (!ShowLayer) return Task.CompletedTask;

            var canvas = rc.DrawingContext.GetCanvas();

            foreach (var item in _currentLoadLinesZonePolygons)
            {
                // Areas that do not intersect the current view extent are skipped before
                // projection.
                if (!item.Item1.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
                    continue;

                var nodes = item.Item1.Vertices.Select(x => GetNodePointToDraw(new SPoint(x), rc)).ToArray();

                // Only a fill is drawn here. Skia closes an open contour when filling, so the path
                // needs no closing LineTo.
                using var path = new SKPath();
                path.MoveTo(nodes.First());
                for (int i = 1; i < nodes.Count(); i++)
                    path.LineTo(nodes[i]);

                // Alpha 102 of 255 gives the table colour about 40% opacity, whatever alpha the
                // table entry had.
                using var paint = new SKPaint
                {
                    Color = item.Item2.WithAlpha(102),
                    Style = SKPaintStyle.Fill
                };

                canvas.DrawPath(path, paint);
            }

            return Task.CompletedTask;
        }

        private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
        {
            var pxPoint = rc.Project(ref point);
            return new SKPoint(pxPoint._x, pxPoint._y);
        }

        /// <summary>
        /// Maps exact zone names to fill colours. Several names share a colour, for example all the
        /// Seasonal Tropical Area entries except South Indian Ocean A use (193, 255, 211). Each
        /// call returns a new list.
        /// </summary>
        public List<Tuple<string, SKColor>> GetLoadLinesZonesColours()
        {
            return new List<Tuple<string, SKColor>> {
                Tuple.Create("Seasonal Tropical Area (South Indian Ocean A)", new SKColor(159, 255, 181)),
                Tuple.Create("Summer Zone", new SKColor(255, 227, 164)),
                Tuple.Create("Summer Zone/Winter Seasonal Area (East USA)", new SKColor(255, 238, 204)),
                Tuple.Create("Seasonal Tropical Area (North Atlantic)", new SKColor(193, 255, 211)),
                Tuple.Create("Tropical Zone", new SKColor(255, 253, 187)),
                Tuple.Create("North Atlantic Winter Seasonal Zone I", new SKColor(167, 210, 254)),
                Tuple.Create("North Alantic Winter Seasonal Zone II", new SKColor(182, 235, 250)),
                Tuple.Create("North Atlantic Winter Seasonal Area", new SKColor(255, 227, 164)),
                Tuple.Create("North American Great Lakes Zone", new SKColor(32, 222, 255)),
                Tuple.Create("Summer Zone/Winter Seasonal Area (Baltic Sea)", new SKColor(255, 238, 204)),
                Tuple.Create("Summer Zone/Winter Seasonal Area (Mediterranean Sea)", new SKColor(255, 238, 204)),
                Tuple.Create("Summer Zone/Winter Seasonal Area (Black Sea)", new SKColor(255, 238, 204)),
                Tuple.Create("Summer Zone/Winter Seasonal Area (Sea of Japan)", new SKColor(255, 238, 204)),
                Tuple.Create("North Pacific Winter Seasonal Zone", new SKColor(213, 243, 247)),
                Tuple.Create("Southern Winter Seasonal Zone", new SKColor(136, 196, 255)),
                Tuple.Create("Seasonal Tropical Area (Bay of Bengal)", new SKColor(193, 255, 211)),
                Tuple.Create("Seasonal Tropical Area (South Indian Ocean B)", new SKColor(193, 255, 211)),
                Tuple.Create("Seasonal Tropical Area (Arabian Sea)", new SKColor(193, 255, 211)),
                Tuple.Create("Seasonal Tropical Area (China Sea)", new SKColor(193, 255, 211)),
                Tuple.Create("Seasonal Tropical Area (South Pacific)", new SKColor(193, 255, 211)),
                Tuple.Create("Seasonal Tropical Area (North Pacific A)", new SKColor(193, 255, 211)),
                Tuple.Create("Seasonal Tropical Area (North Pacific B)", new SKColor(193, 255, 211)),
                Tuple.Create("St. Lawrence River Winter Seasonal Zone", new SKColor(32, 222, 255))
            };
        }

        public bool ShowLayer
        {
            get => _showLayer;
            set
            {
                _showLayer = value;
                // This runs even when the value does not change.
                NotifyDataLoaded();
            }
        }

        private IEnumerable<Tuple<GeoArea_Rhumb, SKColor, DALRIVIO.Navvie.Zone>> PrepareLoadLinesZonePolygons()
        {
            // The zones are copied to a list so that they can be indexed by i.
            var loadLineZones = EngineService.GetLoadLinesZones().ToList();
            // The table is built once per enumeration rather than once per area.
            var zoneColours = GetLoadLinesZonesColours();

            for (int i = 0; i < loadLineZones.Count; i++)
            {
                foreach (var item in loadLineZones[i].Areas)
                {
                    // Matching is exact and case-sensitive. If a zone's name is not in the table,
                    // First throws InvalidOperationException, and because the constructor calls
                    // ToList, the layer cannot be constructed.
                    yield return Tuple.Create(item, zoneColours.First(x => x.Item1 == loadLineZones[i].Name).Item2, loadLineZones[i]);
                }
            }
        }
    }
}
