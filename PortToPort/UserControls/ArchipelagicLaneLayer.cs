/*
 * Draws archipelagic sea lane segments as dashed purple lines, taken from zones the shape-file
 * service loads once when the layer is built. The constructor materializes the segments and
 * registers each segment's zone for hit testing. RenderInContextAsync skips everything while
 * ShowASL is false, otherwise projects each segment whose bounding box meets the view extent and
 * strokes it on the Skia canvas.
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
    internal class ArchipelagicLaneLayer : LayerBase
    {
        private bool _showASL;
        private readonly List<System.Tuple<GeoLine_Rhumb, ZonePortToPort>> _currentASLLinePolygons;


        public ArchipelagicLaneLayer()
        {
            // LoadArchipelagicSeaLanes sits inside the lazy iterator, so it runs only here, when
            // ToList enumerates it.
            _currentASLLinePolygons = PrepareASLLinePolygons().ToList();
            foreach (var zone in _currentASLLinePolygons)
            {
                // Registration is per segment, so a zone with three lines is added three times and
                // a zone with no lines is never added.
                HitTestService.AddZoneToNonNavvieShapes(zone.Item2);
            }
        }

     
        public bool ShowASL
        {
            get => _showASL;
            set 
            { 
                _showASL = value;
                // Any assignment calls NotifyDataLoaded, whether or not the value changed.
                this.NotifyDataLoaded();
            }
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            if (!this.ShowASL)
                return Task.CompletedTask;

            SKCanvas canvas = rc.DrawingContext.GetCanvas();

            foreach (System.Tuple<GeoLine_Rhumb, ZonePortToPort> lineZone in _currentASLLinePolygons)
            {
                var extent = rc.ViewInfo.Extent;
                if (lineZone.Item1.BoundingBox.Intersects(ref extent))
                {
                    var points = new SKPoint[]
                        {
                            this.GetNodePointToDraw(new SPoint(lineZone.Item1.Start), rc),
                            this.GetNodePointToDraw(new SPoint(lineZone.Item1.End), rc)
                        };

                    SKPath aslPath = new SKPath();
                    aslPath.MoveTo(points.First());
                    aslPath.LineTo(points[1]);

                    canvas.DrawPath(
                        aslPath,
                        new SKPaint
                        {
                            Color = new SKColor(195, 0, 255, 128),
                            PathEffect = SKPathEffect.CreateDash(new float[] { 4, 2 }, 0),
                            Style = SKPaintStyle.Stroke,
                            StrokeWidth = 2,
                        });
                }
            }

            return Task.CompletedTask;
        }

        private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
        {
            var pixelLocation = rc.Project(ref point);
            return new SKPoint(pixelLocation._x, pixelLocation._y);
        }

        private IEnumerable<Tuple<GeoLine_Rhumb, ZonePortToPort>> PrepareASLLinePolygons()
        {
            var aslZones = ShapeFileToMapZoneService.LoadArchipelagicSeaLanes();
            foreach (var zone in aslZones)
            {
                // Zones whose Lines is null contribute no segments.
                if (zone.Lines != null)
                {
                    foreach (var line in zone.Lines)
                    {
                        yield return new Tuple<GeoLine_Rhumb, ZonePortToPort>(line, zone);
                    }
                }
            }
        }
    }
}
