/*
 * Loads zones through ShapeFileToMapZoneService.LoadTSSZones and splits them into two flat lists,
 * one of areas and one of lines, each entry paired with its owning zone. The constructor also
 * registers every zone with HitTestService as a non-Navvie shape. While ShowTSS is false,
 * rendering returns at once. Otherwise, areas that intersect the view are filled first, then lines
 * whose bounding box meets the view extent are stroked, so lines are drawn over areas.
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
    internal class TSSLayer : LayerBase
    {
        /// <summary>
        /// This field initializer runs before the constructor body, so both Prepare iterators see
        /// the loaded zones when ToList forces them.
        /// </summary>
        private readonly List<ZonePortToPort> tssZones = ShapeFileToMapZoneService.LoadTSSZones();
        private readonly List<Tuple<GeoArea_Rhumb, ZonePortToPort>> _currentTSSAreaPolygons;
        private readonly List<Tuple<GeoLine_Rhumb, ZonePortToPort>> _currentTSSLinePolygons;
        private bool _showTSS = false;
        public TSSLayer()
        {
            _currentTSSAreaPolygons = PrepareTSSAreaPolygons().ToList();
            _currentTSSLinePolygons = PrepareTSSLinePolygons().ToList();
            // Registers each zone once, whereas the area and line lists may hold several entries
            // per zone.
            foreach (ZonePortToPort zone in tssZones)
            {
                HitTestService.AddZoneToNonNavvieShapes(zone);
            }
        }

        public bool ShowTSS
        {
            get => _showTSS;
            set
            {
                _showTSS = value;
                // Setting the flag to any value, even the current one, calls NotifyDataLoaded.
                NotifyDataLoaded();
            }
        }

        public override Task RenderInContextAsync(IRenderContext rc)
        {
            if (!ShowTSS)
            {
                return Task.CompletedTask;
            }

            SKCanvas canvas = rc.DrawingContext.GetCanvas();
            foreach (Tuple<GeoArea_Rhumb, ZonePortToPort> pair in _currentTSSAreaPolygons)
            {
                GeoArea_Rhumb mapZone = pair.Item1;
                // Builds an area from the view extent's vertices and skips areas that do not
                // intersect it.
                if (!mapZone.Intersects(new GeoArea_Rhumb(rc.ViewInfo.Extent.Vertices)))
                {
                    continue;
                }

                SKPoint[] polyPoints = pair.Item1.Vertices.Select(x => GetNodePointToDraw(new SPoint(x), rc)).ToArray();

                using SKPath polygon = new();
                // Each area needs at least one vertex, because First throws on an empty sequence.
                polygon.MoveTo(polyPoints.First());

                // The path is left open; a fill still treats the contour as closed, and no outline
                // is stroked for areas.
                for (int i = 1; i < polyPoints.Count(); i++)
                {
                    polygon.LineTo(polyPoints[i]);
                }

                using SKPaint fill = new()
                {
                    Color = new SKColor(242, 184, 255, 128),
                    Style = SKPaintStyle.Fill,
                };
                canvas.DrawPath(polygon, fill);
            }

            foreach (Tuple<GeoLine_Rhumb, ZonePortToPort> pair in _currentTSSLinePolygons)
            {
                CylRect bbox = pair.Item1.BoundingBox;
                CylRect extent = rc.ViewInfo.Extent;
                // Lines are culled by comparing their bounding rectangle with the extent
                // rectangle, rather than by building an area as the loop above does.
                if (!bbox.Intersects(ref extent))
                {
                    continue;
                }

                // Only the start and end points are projected, so each line is drawn as one
                // straight pixel segment.
                SKPoint[] linePoints = new[] { GetNodePointToDraw(new SPoint(pair.Item1.Start), rc),
                    GetNodePointToDraw(new SPoint(pair.Item1.End), rc)
                };

                using SKPath line = new();
                line.MoveTo(linePoints.First());
                line.LineTo(linePoints[1]);

                using SKPaint stroke = new()
                {
                    Color = new SKColor(195, 0, 255, 128),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 1f
                };
                canvas.DrawPath(line, stroke);
            }

            return Task.CompletedTask;
        }

        private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
        {
            Zalvedor.Core.Geo.GeoPix.PixelPointF projectedPoint = rc.Project(ref point);
            return new SKPoint(projectedPoint._x, projectedPoint._y);
        }

        private IEnumerable<Tuple<GeoArea_Rhumb, ZonePortToPort>> PrepareTSSAreaPolygons()
        {
            foreach (ZonePortToPort t in tssZones)
            {
                // A zone without areas is skipped here but may still contribute lines.
                if (t.Areas == null)
                {
                    continue;
                }

                // For this one named zone, compared case-insensitively, only the first area is
                // kept; for example, that zone with four areas yields one entry. First throws if
                // its Areas list is empty.
                if (t.Name.ToUpperInvariant() == "TWO-WAY ROUTE IN THE GREAT BARRIER REEF AND TORRES STRAIT")
                {
                    yield return new Tuple<GeoArea_Rhumb, ZonePortToPort>(t.Areas.First(), t);
                    continue;
                }

                foreach (GeoArea_Rhumb x in t.Areas)
                {
                    yield return new Tuple<GeoArea_Rhumb, ZonePortToPort>(x, t);
                }
            }
        }

        private IEnumerable<Tuple<GeoLine_Rhumb, ZonePortToPort>> PrepareTSSLinePolygons()
        {
            foreach (ZonePortToPort t in tssZones)
            {
                // A zone with no line list contributes nothing here; its areas are handled
                // separately.
                if (t.Lines == null)
                {
                    continue;
                }

                foreach (GeoLine_Rhumb x in t.Lines)
                {
                    yield return new Tuple<GeoLine_Rhumb, ZonePortToPort>(x, t);
                }
            }
        }
    }
}
