/*
 * Draws the current voyage from VoyageService onto the map canvas each time the layer renders.
 * Each leg's full waypoint list becomes one stroked segment per consecutive pair, coloured by
 * route type. Waypoint dots, then port circles with names, then the selected waypoints follow, so
 * each later group paints over the earlier ones. The selected list is kept between renders and
 * replaced only through SetSelectedWaypoints.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Zalvedor.Core.Draw;
using Zalvedor.Core.Draw.Geometry;
using Zalvedor.Core.Draw.Skia;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;
using PortToPort.Model;
using PortToPort.Services;
using SkiaSharp;

namespace PortToPort.UserControls
{
    internal class VoyageLayer : LayerBase
    {
        /// <summary>
        ///   Pool of paths to store the painted paths.
        /// </summary>
        // Important: The pool here must be static to re-use paths over all map instances
        // otherwise we would may memory fast through Skia memory management
        private static readonly PathPool _pathPool = PathPool.Default;

        private List<Waypoint> _selectedwaypoints = new List<Waypoint>();

        public VoyageLayer()
        {
        }

        /// <summary>
        ///   Sets the selected waypoints.
        /// </summary>
        public void SetSelectedWaypoints(List<Waypoint> selectedWaypoints)
        {
            // Keeps the caller's list reference, so later changes the caller makes to that list
            // show up on the next render.
            _selectedwaypoints = selectedWaypoints;
        }

        /// <summary>
        ///   Notifies teh comonents about the fact that the underlaying
        ///   data set has been changed. This does not force the map to do a refresh.
        ///   It is up to the caller to call "Refresh()".
        /// </summary>
        public void NotifyLayerChaged()
        {
            NotifyDataLoaded();
        }

        /// <summary>
        ///   Draw the layer into the given drawing context.
        /// </summary>
        public override Task RenderInContextAsync(IRenderContext rc)
        {
            var canvas = rc.DrawingContext.GetCanvas();
            

            // One pipeline is set up per render and reused for every segment, with a fresh pooled
            // path swapped in for each one.
            var pipeline = new SKPathPipeline(false);
            // Prepending puts the ClipAntimeridian stage ahead of the pipeline's other stages
            // before it is bound to the render context.
            pipeline.Prepend(new ClipAntimeridian());
            pipeline.Use(rc);

            //Draw Line
            foreach (VoyageLeg leg in VoyageService.Voyage)
            {
                List<Waypoint> waypoints = leg.FullWaypoints;
                // Stops one short of the end so each pass pairs a waypoint with the next one;
                // three waypoints give two segments, and a list of zero or one draws nothing.
                for (int i = 0; i<waypoints.Count-1; i++)
                {
                    SPoint wp1 = new SPoint(waypoints[i].Position);
                    SPoint wp2 = new SPoint(waypoints[i+1].Position);
                    pipeline.Path = _pathPool.Rent();
                    SKColor color;
                    // The flag is read from the later waypoint because it describes the segment
                    // arriving at that point. Great-circle segments use round joins and rhumb
                    // segments use miter joins.
                    if (waypoints[i + 1].GreatCircleToPrevious)
                    {
                        pipeline.Sink.StartLine(LineJoin.RoundJoin);
                        color = PortToPortWvsColorSettings.GreatCircleLine();
                    }
                    else
                    {
                        pipeline.Sink.StartLine(LineJoin.MiterJoin);
                        color = PortToPortWvsColorSettings.RhumbLine();
                    }
                    pipeline.Sink.LinePoint(wp1);
                    pipeline.Sink.LinePoint(wp2);
                    pipeline.Sink.EndLine();
                    using var paint = new SKPaint() { Color = color, Style = SKPaintStyle.Stroke, StrokeWidth = 1 };
                    canvas.DrawPath(pipeline.Path, paint);
                    // RemovePath detaches the finished path from the pipeline before it goes back
                    // to the pool, so the next segment's Rent starts clean.
                    _pathPool.Return(pipeline.RemovePath());
                }
            }

            //Draw WayPoints
            foreach (VoyageLeg leg in VoyageService.Voyage)
            {
                // Starts at 1 and stops before the last index, so a leg's first and last entries
                // get no dot; a leg with two or fewer entries draws none.
                for(int i = 1; i<leg.Count-1; i++)
                {
                    SKPoint wpd = GetNodePointToDraw(new SPoint(leg[i].Position), rc);
                    
                    //Black outline around circle.
                    using var fill = new SKPaint
                    {
                        Color = PortToPortWvsColorSettings.WaypointFill(),
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true
                    };
                    using var outline = new SKPaint
                    {
                        Color = SKColors.Black,
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                        StrokeWidth = 0.5f,
                    };
                    // The fill goes down first and the black outline is stroked over its edge at
                    // the same radius of 2.
                    canvas.DrawCircle(wpd, 2, fill);
                    canvas.DrawCircle(wpd, 2, outline);
                }
            }

            //Draws Port
            foreach (Port port in VoyageService.Voyage.Ports)
            {
                SKPoint pd = GetNodePointToDraw(new SPoint(port.Position), rc);

                //Black outline around circle.
                using var fill = new SKPaint
                {
                    Color = PortToPortWvsColorSettings.VoyagePortFill(),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                };
                using var outline = new SKPaint
                {
                    Color = SKColors.Black,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    StrokeWidth = 1,
                };
                // Ports use radius 4, twice the plain waypoint radius, so they stand out from
                // waypoint dots.
                canvas.DrawCircle(pd, 4, fill);
                canvas.DrawCircle(pd, 4, outline);

                using var textBrush = new SKPaint
                {
                    Color = SKColors.Black,
                    TextSize = 13
                };
                // The name sits 5 px right of and 15 px above the port centre, since canvas Y
                // grows downward.
                canvas.DrawText(port.Name, new SKPoint(pd.X+5,pd.Y-15), textBrush);
            }

            //Colour the selected Waypoints.
            for(int i = 0; i < _selectedwaypoints.Count; i++)
            {
                // Selected waypoints are drawn last at radius 4 in the selection colour, covering
                // any plain dot at the same spot.
                SKPoint wpd = GetNodePointToDraw(new SPoint(_selectedwaypoints[i].Position), rc);

                //Black outline around circle.
                using var fill = new SKPaint
                {
                    Color = PortToPortWvsColorSettings.WaypointSelectFill(),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                };
                using var outline = new SKPaint
                {
                    Color = SKColors.Black,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    StrokeWidth = 1,
                };
                canvas.DrawCircle(wpd, 4, fill);
                canvas.DrawCircle(wpd, 4, outline);
            }        

            // All drawing above runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets where to draw the points.
        /// </summary>
        private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
        {
            // Projects the geographic point into pixel space through the current render context,
            // and the pixel X and Y become the Skia point.
            PixelPointF projectedPoint = rc.Project(ref point);
            return new SKPoint(projectedPoint._x,projectedPoint._y);
        }
    }
}
