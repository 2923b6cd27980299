/*
 * Marks highlighted ports on the map with a dot and a name label, leaving out any port that is
 * already in the current voyage.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Model;
using PortToPort.Services;
using SkiaSharp;
using System.Linq;
using System.Threading.Tasks;

namespace PortToPort.UserControls;

internal class PortsLayer : LayerBase
{
    public PortsLayer()
    {
        
    }

    /// <summary>
    /// Public wrapper so code outside the layer can raise NotifyDataLoaded.
    /// </summary>
    public void NotifyLayerChaged()
    {
        NotifyDataLoaded();
    }

    public override Task RenderInContextAsync(IRenderContext rc)
    {
        var canvas = rc.DrawingContext.GetCanvas();

        foreach (var port in HighlightedPortsService.HighlightedPorts)
        {
            // Ports are matched to voyage ports by Name only, so a highlighted port that shares a
            // voyage port's name is not drawn, even at another position.
            if (!VoyageService.Voyage.Ports.Any(voyagePort => voyagePort.Name == port.Name))
            {
                var p = GetNodePointToDraw(new(port.Position), rc);

                using var pointPaint = new SKPaint
                {
                    Color = PortToPortWvsColorSettings.PortFill(),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                };

                canvas.DrawCircle(p, 3f, pointPaint);

                using var textPaint = new SKPaint
                {
                    Color = PortToPortWvsColorSettings.PortFill(),
                    TextSize = 12,
                };

                // The label sits 5 pixels right of and 15 pixels above the 3-pixel dot, because
                // canvas y grows downward.
                canvas.DrawText(port.Name, new SKPoint(p.X + 5, p.Y - 15), textPaint);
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
