/*
 * Holds the current set of highlighted ports and announces changes to it, and to port and position
 * markers, through two static events. Setting the ports stores the list before raising the event,
 * so handlers that read HighlightedPorts see the new list. Marker changes are not stored; they are
 * only forwarded to subscribers together with whether markers were added or cleared.
 */
using PortToPort.Model;
using System.Collections.Generic;
using System;

namespace PortToPort.Services
{
    class HighlightedPortsChangedEventArgs : EventArgs
    {
        public HighlightedPortsChangedEventArgs(IReadOnlyList<Port> highlightedPorts, bool centerChart) : base()
        {
            HighlightedPorts = highlightedPorts;
            CenterChart = centerChart;
        }

        public IReadOnlyList<Port> HighlightedPorts { get; }
        public bool CenterChart { get; }
    }

    class PortAndPositionMarkersChangedEventArgs : EventArgs
    {
        public enum MarkerChangeReason
        {
            Add,
            Clear
        }

        public PortAndPositionMarkersChangedEventArgs(List<Object> markers, MarkerChangeReason markerChangeReason) : base()
        {
            Markers = markers;
            Reason = markerChangeReason;
        }

        public List<Object> Markers { get; }
        public MarkerChangeReason Reason { get; }
    }

    static class HighlightedPortsService
    {
        public delegate void HighlightedPortsChanged(object sender, HighlightedPortsChangedEventArgs e);

        public delegate void PortAndPositionMarkersChanged(object sender, PortAndPositionMarkersChangedEventArgs e);

        public static event HighlightedPortsChanged HighlightedPortsHaveChanged;

        public static event PortAndPositionMarkersChanged PortAndPositionMarkersHaveChanged;

        /// <summary>
        /// Starts empty, so HighlightedPorts is not null before the first call to
        /// SetHighlightedPorts.
        /// </summary>
        private static IReadOnlyList<Port> _highlightedPorts = new List<Port>();

        public static IReadOnlyList<Port> HighlightedPorts => _highlightedPorts;

        public static void SetHighlightedPorts(IReadOnlyList<Port> highlightedPorts, bool centerChart)
        {
            _highlightedPorts = highlightedPorts;
            // Raised with a null sender; the null-conditional call skips the event when nobody has
            // subscribed.
            HighlightedPortsHaveChanged?.Invoke(null, new HighlightedPortsChangedEventArgs(highlightedPorts, centerChart));
        }

        public static void ChangePortAndPositionMarkers(List<Object> markers, PortAndPositionMarkersChangedEventArgs.MarkerChangeReason reason)
        {
            // The marker list is passed to handlers as the same instance the caller supplied.
            PortAndPositionMarkersHaveChanged?.Invoke(null, new PortAndPositionMarkersChangedEventArgs(markers, reason));
        }
    }
}
