/*
 * Draws PSSA zones on the map as translucent filled areas and stroked boundary lines, shown only
 * while ShowPSSA is true. Zones are loaded once when the field is initialised, then flattened in
 * the constructor into (geometry, zone) pairs so rendering can walk plain lists. Each zone is also
 * registered with HitTestService. At render time each geometry whose bounds meet the current view
 * extent is projected to screen points and drawn with SkiaSharp.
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

internal class PSSAZoneLayer : LayerBase
{
    /// <summary>
    /// Field initialisers run before the constructor body, so this list is filled before the
    /// Prepare methods below read it.
    /// </summary>
    private readonly List<ZonePortToPort> pssaZones = ShapeFileToMapZoneService.LoadPSSAZones();
    private readonly List<(GeoArea_Rhumb Area, ZonePortToPort PSSAZone)> _currentPSSAAreaPolygons;
    private readonly List<(GeoLine_Rhumb Line, ZonePortToPort PSSAZone)> _currentPSSALinePolygons;
    private bool _showPSSA;

    public PSSAZoneLayer()
    {
        // ToList runs the lazy iterators once, so later renders reuse the pairs instead of
        // rebuilding them every frame.
        _currentPSSAAreaPolygons = PreparePSSAAreaPolygons().ToList();
        _currentPSSALinePolygons = PreparePSSALinePolygons().ToList();
        foreach (var zone in pssaZones)
        {
            HitTestService.AddZoneToNonNavvieShapes(zone);
        }
    }
    public bool ShowPSSA
    {
        get => _showPSSA;
        set
        {
            _showPSSA = value;
            // Called on every set, even when the value does not change.
            NotifyDataLoaded();
        }
    }

    public override Task RenderInContextAsync(IRenderContext rc)
    {
        if (!ShowPSSA)
            return Task.CompletedTask;

        var canvas = rc.DrawingContext.GetCanvas();
        // draw areas
        foreach (var (area, _) in _currentPSSAAreaPolygons)
        {
            // The view extent's vertices become a rhumb area so the intersection test works on
            // polygon shape, not just bounding boxes.
            if (area.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
            {
                var polygon = area.Vertices.Select(x => GetNodePointToDraw(new SPoint(x), rc)).ToArray();

                using var path = new SKPath();

                path.MoveTo(polygon.First());
                // The loop starts at 1 because MoveTo has already used vertex 0; a triangle gives
                // one MoveTo plus two LineTo calls.
                for (var i = 1; i < polygon.Count(); i++) path.LineTo(polygon[i]);

                using var fill = new SKPaint
                {
                    Color = new SKColor(255, 223, 191, 96),
                    Style = SKPaintStyle.Fill
                };
                canvas.DrawPath(path, fill);
            }
        }

        // draw lines
        foreach (var (line, _) in _currentPSSALinePolygons)
        {
            var extent = rc.ViewInfo.Extent;
            // Lines use only a bounding-box test against the extent, which is cheaper but can pass
            // lines that are not actually visible.
            if (line.BoundingBox.Intersects(ref extent))
            {
                var polygon = new[] { GetNodePointToDraw(new SPoint(line.Start), rc), GetNodePointToDraw(new SPoint(line.End), rc) };

                using var path = new SKPath();

                path.MoveTo(polygon.First());
                path.LineTo(polygon[1]);
                using var stroke = new SKPaint
                {
                    Color = new SKColor(255, 128, 0, 96).WithAlpha(102),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2
                };
                canvas.DrawPath(path, stroke);
            }
        }

        return Task.CompletedTask;
    }

    private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
    {
        // Converts geographic coordinates to canvas pixels for the current view.
        var projectedPoint = rc.Project(ref point);
        return new SKPoint(projectedPoint._x, projectedPoint._y);
    }

    private IEnumerable<(GeoArea_Rhumb, ZonePortToPort)> PreparePSSAAreaPolygons()
    {
        for (var i = 0; i < pssaZones.Count; i++)
        {
            // Zones without areas are skipped rather than treated as empty lists.
            if (pssaZones[i].Areas == null) continue;
            foreach (var area in pssaZones[i].Areas)
            {
                yield return (area, pssaZones[i]);
            }
        }
    }
    private IEnumerable<(GeoLine_Rhumb, ZonePortToPort)> PreparePSSALinePolygons()
    {
        for (var i = 0; i < pssaZones.Count; i++)
        {
            // Zones with no lines are skipped, so a zone with only areas adds nothing here.
            if (pssaZones[i].Lines == null) continue;
            foreach (var line in pssaZones[i].Lines)
            {
                yield return (line, pssaZones[i]);
            }
        }
    }
}
