/*
 * Draws routing points as small circles colored by their open or closed state, each outlined in
 * black and labeled with its name. SetRoutingPointMarkers replaces the whole marker list and then
 * calls NotifyDataLoaded. Rendering walks that list in order, so later points draw over earlier
 * ones.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using SkiaSharp;
using System.Collections.Generic;
using System.Threading.Tasks;
using PortToPort.Model;

namespace PortToPort.UserControls;

internal class RoutingPointLayer : LayerBase
{
    private MagnificationLevel _currentZoom;
    private List<RoutingPoint> _routingPointMarkers = [];
    private enum MagnificationLevel
    {
        Lowest,
        Low,
        MidLow,
        Mid,
        High,
        Highest
    }

    public RoutingPointLayer()
    {
        
    }

    public void SetRoutingPointMarkers(List<RoutingPoint> markers)
    {
        // The caller's list itself is kept, not a copy, so changes the caller makes to it later
        // show up at the next render.
        _routingPointMarkers = markers;
        NotifyDataLoaded();
    }

    public override Task RenderInContextAsync(IRenderContext rc)
    {
        var canvas = rc.DrawingContext.GetCanvas();

        for (var index = 0; index < _routingPointMarkers.Count; index++)
        {
            var rp = _routingPointMarkers[index];

            // Markers whose position is not valid are skipped entirely, label included.
            if (rp.Position.IsValid)
            {
                var p = GetNodePointToDraw(new(rp.Position), rc);

                var fill = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                };

                var strokePaint = new SKPaint
                {
                    Color = SKColors.Black,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    StrokeWidth = 0.75f
                };

                if (rp.Open)
                {
                    fill.Color = PortToPortWvsColorSettings.OpenRoutingPoint();
                }
                else
                {
                    fill.Color = PortToPortWvsColorSettings.ClosedRoutingPoint();
                }

                // The fill is drawn first, then a 0.75-pixel black stroke at the same 3-pixel
                // radius, so the outline sits on top of the color.
                canvas.DrawCircle(p, 3f, fill);
                canvas.DrawCircle(p, 3f, strokePaint);

                var textPaint = new SKPaint
                {
                    Color = SKColors.Black,
                    TextSize = 13,
                };

                // The label uses the same offset as the ports layer: 5 pixels right and 15 pixels
                // up from the point.
                canvas.DrawText(rp.Name, new SKPoint(p.X + 5, p.Y - 15), textPaint);
            }
        }

        return Task.CompletedTask;
    }

    private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
    {
        var p = rc.Project(ref point);
        return new SKPoint(p._x, p._y);
    }
}
