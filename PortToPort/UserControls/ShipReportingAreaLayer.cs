/*
 * Draws ship reporting area boundaries as dashed purple lines, shown only while ShowShipRep is
 * true. In the constructor, line collections from EngineService are wrapped into new
 * ZonePortToPort zones of type ShipReportingArea. Each zone is registered with HitTestService, and
 * its lines are kept for drawing. Rendering projects each line that meets the view extent onto the
 * canvas.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Model;
using PortToPort.Services;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PortToPort.UserControls;

internal class ShipReportingAreaLayer : LayerBase
{
    private readonly List<(List<GeoLine_Rhumb> srLines, ZonePortToPort Zone)> _currentShipReportingLines;
    private bool _showShipRep;

    public ShipReportingAreaLayer()
    {
        // Materialised once, so the engine is queried and zones are built only on construction,
        // not on each render.
        _currentShipReportingLines = PrepareShipReportingLines().ToList();
        // add zones to the non navvie shapes
        foreach (var lines in _currentShipReportingLines)
        {
            HitTestService.AddZoneToNonNavvieShapes(lines.Zone);
        }
    }

    public bool ShowShipRep
    {
        get => _showShipRep;
        set
        {
            _showShipRep = value;
            // Called on every set, even when the value does not change.
            NotifyDataLoaded();
        }
    }

    public override Task RenderInContextAsync(IRenderContext rc)
    {
        if (!ShowShipRep)
            return Task.CompletedTask;
        var canvas = rc.DrawingContext.GetCanvas();
        // draw lines
        foreach (var (lines, _) in _currentShipReportingLines)
        {
            foreach (var line in lines)
            {
                var extent = rc.ViewInfo.Extent;
                // Uses a bounding-box test only; a diagonal line whose box touches the view is
                // drawn even if the segment itself is off screen.
                if (line.BoundingBox.Intersects(ref extent))
                {
                    var polygon = new[] { GetNodePointToDraw(new SPoint(line.Start), rc), GetNodePointToDraw(new SPoint(line.End), rc) };
                    var path = new SKPath();

                    path.MoveTo(polygon.First());
                    path.LineTo(polygon[1]);
                    // The dash array {4, 2} draws 4 pixels on and 2 off, repeating from phase 0.
                    canvas.DrawPath(path, new SKPaint
                    {
                        Color = new SKColor(195, 0, 255, 128),
                        PathEffect = SKPathEffect.CreateDash(new float[] { 4, 2 }, 0),
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 1
                    });
                }
            }
        }

        return Task.CompletedTask;
    }

    private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
    {
        var projectedPoint = rc.Project(ref point);
        return new SKPoint(projectedPoint._x, projectedPoint._y);
    }

    private IEnumerable<(List<GeoLine_Rhumb> srLines, ZonePortToPort Zone)> PrepareShipReportingLines()
    {
        var shipReportingAreasLineCollectionsFromEngine = EngineService.GetShipReportingAreaLineCollections();
        foreach (var lineCollection in shipReportingAreasLineCollectionsFromEngine)
        {
            // The collection's Name becomes the zone's name, and each collection gets a new zone.
            var zone = new ZonePortToPort(ZonePortToPortType.ShipReportingArea, lineCollection.Name);
            foreach (var line in lineCollection.Lines)
            {
                zone.AddLine(line);
            }
            // The returned list is a new list built from the collection's lines, paired with the
            // zone that received the same lines.
            yield return (lineCollection.Lines.ToList(), zone);
        }
    }
}
