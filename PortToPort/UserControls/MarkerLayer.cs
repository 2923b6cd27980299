/*
 * Draws a mixed list of ports and bare geographic points as black dots with text labels on a map
 * layer. Callers add to or clear the shared marker list, and each such change calls
 * NotifyDataLoaded. RenderInContextAsync then projects each marker's position to pixels through
 * the render context and draws it synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalvedor.Core.Draw;
using Zalvedor.Core.Geo;
using PortToPort.Model;
using PortToPort.Services;
using SkiaSharp;

namespace PortToPort.UserControls;

internal class MarkerLayer : LayerBase
{
    /// <summary>
    /// Only Port and GeoPoint objects can be drawn; any other type is accepted here but makes
    /// rendering throw.
    /// </summary>
    private List<object> _portsAndPositionMarkers = new();

    /// <summary>
    /// Exposes the live list, so changes made through it do not call NotifyDataLoaded.
    /// </summary>
    public List<object> PortsAndPositionMarkers => _portsAndPositionMarkers;

    public void AddPortAndOrPositionMarkers(List<object> markers)
    {
        // Appends rather than replaces, so a marker added twice is drawn twice.
        _portsAndPositionMarkers.AddRange(markers);
        NotifyDataLoaded();
    }

    public void ClearPortAndOrPositionMarkers()
    {
        _portsAndPositionMarkers.Clear();
        NotifyDataLoaded();
    }

    public override Task RenderInContextAsync(IRenderContext rc)
    {
        SKCanvas canvas = rc.DrawingContext.GetCanvas();

        foreach (object markerObject in _portsAndPositionMarkers)
        {
            GeoPoint position;
            string label;
            // Ports are labelled with their name; plain points are labelled with a text form of
            // their latitude and longitude in degrees.
            if (markerObject is Port port)
            {
                position = port.Position;
                label = port.Name;
            }
            else if (markerObject is GeoPoint point)
            {
                position = point;
                label = AsciiPositionService.GetLatAndLonAsciiText(point.LatGeodetic.Degrees, point.Lon.Degrees);
            }
            else
            {
                throw new InvalidOperationException("A marker provided to the MarkerLayerSource class is of invalid type " + markerObject.GetType() + ". Only objects of types PortToPort.Model.Port and Zalvedor.Value.GeoPoint can be provided as markers.");
            }

            SKPoint pointToDraw = GetNodePointToDraw(new SPoint(position), rc);
            using SKPaint dot = new()
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
            };
            canvas.DrawCircle(pointToDraw, 3f, dot);

            using SKPaint paint = new()
            {
                Color = SKColors.Black,
                TextSize = 12
            };

            // Puts the label baseline 5 px right of and 15 px above the dot centre, so a dot at
            // (100, 200) gets its text at (105, 185).
            canvas.DrawText(label, new SKPoint(pointToDraw.X + 5, pointToDraw.Y - 15), paint);
        }

        return Task.CompletedTask;
    }

    private SKPoint GetNodePointToDraw(SPoint point, IRenderContext rc)
    {
        Zalvedor.Core.Geo.GeoPix.PixelPointF projectedPoint = rc.Project(ref point);
        return new SKPoint(projectedPoint._x, projectedPoint._y);
    }
}
