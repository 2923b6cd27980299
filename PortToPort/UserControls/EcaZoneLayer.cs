/*
 * Draws emission control area zones as translucent filled and outlined polygons on a SkiaSharp
 * canvas. The constructor builds the area list once from PrepareEcaZonePolygons, which also
 * registers zones with HitTestService. Each render reuses that list and skips areas outside the
 * current view. Nothing is drawn while ShowSeca is false, and every set of ShowSeca calls
 * NotifyDataLoaded.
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
    internal class EcaZoneLayer : LayerBase
    {
        private bool _showSeca = false;
        /// <summary>
        /// Each entry pairs one area with the zone that owns it, so a zone with three areas appears
        /// three times. It is protected so that subclasses can read it.
        /// </summary>
        protected readonly List<Tuple<GeoArea_Rhumb, DALRIVIO.Navvie.Zone>> _currentEcaZonePolygons;

        public EcaZoneLayer()
        {
            // ToList runs the virtual iterator to the end here, so an override decides the
            // contents, and any registration side effects happen during construction.
            _currentEcaZonePolygons = PrepareEcaZonePolygons().ToList();
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            if (!ShowSeca) return Task.CompletedTask;

            var canvas = rc.DrawingContext.GetCanvas();

            foreach (var item in _currentEcaZonePolygons)
            {
                // Areas that do not intersect the view extent are skipped before any vertex is
                // projected.
                if (!item.Item1.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
                    continue;

                var nodes = item.Item1.Vertices.Select(x => GetNodePointToDraw(new SPoint(x), rc)).ToArray();

                var path = new SKPath();
                path.MoveTo(nodes.First());
                for (int i = 1; i < nodes.Count(); i++)
                    path.LineTo(nodes[i]);
                // Ending at the first point draws the last edge, so the stroke pass outlines the
                // whole polygon.
                path.LineTo(nodes.First());

                var paint = new SKPaint
                {
                    Color = PortToPortWvsColorSettings.EcaArea(),
                    Style = SKPaintStyle.Fill
                };

                canvas.DrawPath(path, paint);

                // The edge is stroked over the fill at alpha 102 of 255, which is about 40%
                // opacity.
                paint = new SKPaint
                {
                    Color = PortToPortWvsColorSettings.EcaEdge().WithAlpha(102),
                    StrokeWidth = 2,
                    Style = SKPaintStyle.Stroke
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

        public bool ShowSeca
        {
            get => _showSeca;
            set
            {
                _showSeca = value;
                NotifyDataLoaded();
            }
        }

        protected virtual IEnumerable<Tuple<GeoArea_Rhumb, DALRIVIO.Navvie.Zone>> PrepareEcaZonePolygons()
        {
            foreach (var ecaZone in EngineService.GetEcaZones().ToList())
            {
                // Registration comes before the name check, so the inland zone is still registered
                // for hit testing even though this layer never draws it.
                HitTestService.AddZoneToNavvieShapes(ecaZone);

                if (ecaZone.Name == "Chinese Inland River areas")
                    continue;

                foreach (var item in ecaZone.Areas)
                {
                    yield return Tuple.Create(item, ecaZone);
                }
            }
        }
    }
}
