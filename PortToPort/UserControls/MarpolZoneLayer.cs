/*
 * Loads zones from EngineService.GetMarpolZones once, at construction, and flattens them into one
 * entry per area, each paired with its owning zone. The constructor also registers the zones with
 * HitTestService. Rendering does nothing until ShowMarpol is true. Then each area that intersects
 * the current view extent is projected to pixels and drawn as a translucent filled polygon with a
 * stroked outline.
 */
using DALRIVIO.Navvie;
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
    internal class MarpolZoneLayer : LayerBase
    {
        /// <summary>
        /// Holds one entry per area, so a zone with three areas appears three times, each paired
        /// with the same Zone.
        /// </summary>
        private readonly List<Tuple<GeoArea_Rhumb, Zone>> _currentMarpolZonePolygons;
        private bool _showMarpol = false;

        public MarpolZoneLayer()
        {
            // ToList runs the lazy iterator once, so the engine is queried only here and every
            // render reuses this list.
            _currentMarpolZonePolygons = PrepareMarpolZonePolygons().ToList();

            foreach (Tuple<GeoArea_Rhumb, Zone> tuple in _currentMarpolZonePolygons)
            {
                // Runs once per entry, so a zone is passed once for each of its areas.
                HitTestService.AddZoneToNavvieShapes(tuple.Item2);
            }
        }

        public bool ShowMarpol
        {
            get => _showMarpol;
            set
            {
                _showMarpol = value;
                // Setting the flag to any value, even the current one, calls NotifyDataLoaded.
                NotifyDataLoaded();
            }
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            if (!ShowMarpol)
            {
                return Task.CompletedTask;
            }

            SKCanvas canvas = rc.DrawingContext.GetCanvas();

            foreach (Tuple<GeoArea_Rhumb, Zone> pair in _currentMarpolZonePolygons)
            {
                GeoArea_Rhumb mapZone = pair.Item1;
                // Builds an area from the view extent's vertices and skips zones that do not
                // intersect it, so off-screen areas are never projected.
                if (!mapZone.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
                {
                    continue;
                }

                SKPoint[] polyPoints = mapZone.Vertices.Select(x => GetNodePointToDraw(new SPoint(x), rc)).ToArray();

                using SKPath poly = new();
                // Each area needs at least one vertex, because First throws on an empty sequence.
                poly.MoveTo(polyPoints.First());

                for (int i = 1; i < polyPoints.Count(); i++)
                {
                    poly.LineTo(polyPoints[i]);
                }

                // Returns to the first point to close the ring before the fill and outline are
                // drawn.
                poly.LineTo(polyPoints.First());

                using SKPaint fill = new()
                {
                    Color = new SKColor(173, 216, 230, 128),
                    Style = SKPaintStyle.Fill,
                };
                canvas.DrawPath(poly, fill);
                using SKPaint outline = new()
                {
                    Color = new SKColor(0, 0, 255, 128).WithAlpha(102),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                };
                canvas.DrawPath(poly, outline);
            }

            return Task.CompletedTask;
        }

        private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
        {
            Zalvedor.Core.Geo.GeoPix.PixelPointF projectedPoint = rc.Project(ref point);
            return new SKPoint(projectedPoint._x, projectedPoint._y);
        }

        private IEnumerable<Tuple<GeoArea_Rhumb, Zone>> PrepareMarpolZonePolygons()
        {
            List<Zone> marpolZones = EngineService.GetMarpolZones().ToList();

            for (int index = 0; index < marpolZones.Count; index++)
            {
                foreach (GeoArea_Rhumb item in marpolZones[index].Areas)
                {
                    yield return new Tuple<GeoArea_Rhumb, Zone>(item, marpolZones[index]);
                }
            }
        }
    }

}
