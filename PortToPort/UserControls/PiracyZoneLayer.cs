/*
 * Draws piracy zones as translucent filled and outlined polygons on the map while ShowLayer is on.
 * The constructor loads the zones once through EngineService, flattens them into one entry per
 * area, and registers them with HitTestService. Rendering then reuses that cached list, so later
 * changes to the engine's zones are not picked up.
 */
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Services;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALRIVIO.Navvie;

namespace PortToPort.UserControls;

internal class PiracyZoneLayer : LayerBase
{
    private bool _showLayer;
    /// <summary>
    /// Each entry pairs one area with the zone it came from, so a zone with three areas appears
    /// three times.
    /// </summary>
    private readonly List<(GeoArea_Rhumb, Zone)> _currentPiracyZonePolygons;

    public PiracyZoneLayer()
    {
        _currentPiracyZonePolygons = PreparePiracyZonePolygons().ToList();

        // Registration runs once per entry, so a zone is passed to HitTestService once for each of
        // its areas.
        foreach (var poly in _currentPiracyZonePolygons)
            HitTestService.AddZoneToNavvieShapes(poly.Item2);
    }

    public override Task RenderInContextAsync(IRenderContext rc)
    {
        if (!ShowLayer)
            return Task.CompletedTask;

        var canvas = rc.DrawingContext.GetCanvas();

        foreach (var poly in _currentPiracyZonePolygons)
        {
            // Areas that do not intersect the current view extent are skipped before any vertices
            // are projected.
            if (poly.Item1.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
            {
                var nodePointsToDraw =
                    poly.Item1.Vertices.Select(x => GetNodePointToDraw(new(x), rc))
                        .ToArray();

                var path = new SKPath();

                path.MoveTo(nodePointsToDraw.First());

                for (int i = 1; i < nodePointsToDraw.Count(); i++)
                    path.LineTo(nodePointsToDraw[i]);

                canvas.DrawPath(path, new SKPaint
                {
                    Color = new SKColor(247, 214, 210, 128),
                    Style = SKPaintStyle.Fill
                });

                // WithAlpha replaces the alpha of 128, so the outline is drawn at 0x33 opacity
                // over the fill.
                canvas.DrawPath(path, new SKPaint {
                    Color = new SKColor(255, 0, 0, 128).WithAlpha(0x33),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2f
                });
            }
        }

        return Task.CompletedTask;
    }

    public bool ShowLayer
    {
        get => _showLayer;
        set
        {
            _showLayer = value;
            NotifyDataLoaded();
        }
    }

    private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
    {
        var p = rc.Project(ref point);
        return new SKPoint(p._x, p._y);
    }

    private IEnumerable<(GeoArea_Rhumb, Zone)> PreparePiracyZonePolygons()
    {
        // ToList runs inside the iterator, so GetPiracyZones is called once, when the
        // constructor's own ToList first enumerates this method.
        var piracyZones = EngineService.GetPiracyZones().ToList();

        for (int i = 0; i < piracyZones.Count; i++)
            foreach (var area in piracyZones[i].Areas)
                yield return (area, piracyZones[i]);
    }
}
