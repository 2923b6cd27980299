/*
 * Draws areas to be avoided on the map as filled polygons and stroked segments, taken from zones
 * the shape-file service loads once per layer. The constructor flattens every zone into area and
 * line tuples and registers each zone with the hit-test service. RenderInContextAsync does nothing
 * while ShowATBA is false; otherwise it projects each item that meets the view to pixels and draws
 * it on the context's Skia canvas.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Model;
using PortToPort.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PortToPort.UserControls
{
    internal class ATBALayer : LayerBase
    {
        private bool _showATBA;
        private readonly List<System.Tuple<GeoArea_Rhumb, ZonePortToPort>> _currentATBAAreaPolygons;
        private readonly List<System.Tuple<GeoLine_Rhumb, ZonePortToPort>> _currentATBALinePolygons;
        /// <summary>
        /// This field initializer runs before the constructor body, so the zones are already loaded
        /// when the Prepare methods enumerate them.
        /// </summary>
        private readonly List<ZonePortToPort> atbaZones = ShapeFileToMapZoneService.LoadAreasToBeAvoided();

        public ATBALayer()
        {
            // Both iterators are lazy; ToList runs them once here so each render walks fixed lists
            // instead of re-reading the zones.
            _currentATBAAreaPolygons = PrepareATBAAreaPolygons().ToList();
            _currentATBALinePolygons = PrepareATBALinePolygons().ToList();
            foreach (var zone in atbaZones)
            {
                // Every loaded zone is registered, even one with neither areas nor lines.
                HitTestService.AddZoneToNonNavvieShapes(zone);
            }
        }

        public bool ShowATBA
        {
            get => _showATBA;
            set
            {
                _showATBA = value;
                // Any assignment, even of the current value, calls NotifyDataLoaded.
                this.NotifyDataLoaded();
            }
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            if (!this.ShowATBA)
                return Task.CompletedTask;

            SKCanvas canvas = rc.DrawingContext.GetCanvas();

            foreach (System.Tuple<GeoArea_Rhumb, ZonePortToPort> areaZone in _currentATBAAreaPolygons)
            {
                var area = areaZone.Item1;
                // Areas are tested against an area built from the view extent's vertices, while
                // lines below compare only their bounding box with the extent.
                if (area.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
                {
                    // Each vertex is projected to pixels in order; a three-vertex area becomes one
                    // MoveTo followed by two LineTo calls.
                    var points = areaZone.Item1.Vertices.Select(x => this.GetNodePointToDraw(new SPoint(x), rc)).ToArray();
                    var atbaPath = new SKPath();
                    atbaPath.MoveTo(points.First());
                    for (int i = 1; i < points.Count(); i++)
                    {
                        atbaPath.LineTo(points[i]);
                    }
                    // The contour is left open because Skia closes it implicitly when filling; the
                    // fill is a pale orange at alpha 96 of 255.
                    canvas.DrawPath(
                        atbaPath,
                        new SKPaint
                        {
                            Color = new SKColor(255, 223, 191, 96),
                            Style = SKPaintStyle.Fill,
                        });
                }
            }

            foreach (System.Tuple<GeoLine_Rhumb, ZonePortToPort> lineZone in _currentATBALinePolygons)
            {
                var extent = rc.ViewInfo.Extent;
                if (lineZone.Item1.BoundingBox.Intersects(ref extent))
                {
                    var points = new SKPoint[]
                        {
                            this.GetNodePointToDraw(new SPoint(lineZone.Item1.Start), rc),
                            this.GetNodePointToDraw(new SPoint(lineZone.Item1.End), rc)
                        };
                    var atbaPath = new SKPath();
                    atbaPath.MoveTo(points.First());
                    atbaPath.LineTo(points[1]);
                    canvas.DrawPath(
                        atbaPath,
                        new SKPaint
                        {
                            Color = new SKColor(255, 128, 0, 96).WithAlpha(102),
                            Style = SKPaintStyle.Stroke,
                            StrokeWidth = 2,
                        });
                }
            }

            return Task.CompletedTask;
        }

        private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
        {
            // Project maps the geographic point to pixel coordinates, whose _x and _y become the
            // Skia point.
            var pixelLocation = rc.Project(ref point);
            return new SKPoint(pixelLocation._x, pixelLocation._y);
        }

        private IEnumerable<Tuple<GeoArea_Rhumb, ZonePortToPort>> PrepareATBAAreaPolygons()
        {
            foreach (var zone in atbaZones)
            {
                // Zones with null Areas yield nothing here; the line iterator below does the same
                // for null Lines.
                if (zone.Areas != null)
                {
                    foreach (var area in zone.Areas)
                        yield return new Tuple<GeoArea_Rhumb, ZonePortToPort>(area, zone);
                }
            }
        }

        private IEnumerable<Tuple<GeoLine_Rhumb, ZonePortToPort>> PrepareATBALinePolygons()
        {
            foreach (var zone in atbaZones)
            {
                if (zone.Lines != null)
                {
                    foreach (var line in zone.Lines)
                        yield return new Tuple<GeoLine_Rhumb, ZonePortToPort>(line, zone);
                }
            }
        }
    }
}
