namespace PortToPort.Services
{
    using System;
    using PortToPort.Model;
    using System.Collections.Generic;

    /// <summary>
    /// Carries why the voyage changed to the VoyageHasChanged handlers.
    /// </summary>
    internal class VoyageChangeArgs : EventArgs
    {
        public VoyageChangeArgs(VoyageChangeReason reason)
        {
            this.Reason = reason;
        }

        public VoyageChangeReason Reason { get; }
    }

    /// <summary>
    /// This is intended to be used to pass information about what has been selected from the via point dialog back to the UI
    /// </summary>
    internal class WaypointsSelectedArgs : EventArgs
    {
        internal WaypointsSelectedArgs(IReadOnlyList<Waypoint> selectedWaypoints, bool centerChart)
        {
            this.SelectedWaypoints = selectedWaypoints;
            this.CenterChart = centerChart;
        }

        /// <summary>
        /// Gets the waypoints that were selected
        /// </summary>
        internal IReadOnlyList<Waypoint> SelectedWaypoints { get; }

        internal bool CenterChart { get; }
    }


    /// <summary>
    /// This class aims to provide us with a way to communicate with the voyage independentlty of the UI so that we can have multiple
    /// presentations of voyage data and those presentations can still stay in sync.
    /// </summary>
    internal class VoyageService
    {
        private static Voyage _currentVoyage;
        private static VoyageLeg _selectedLeg;

        static VoyageService()
        {
            // Voyage is never null, even before any voyage is built.
            _currentVoyage = new Voyage();
        }

        internal static void RaiseVoyageSelected()
        {
            VoyageSelected?.Invoke(null);
        }

        internal static void RaiseVoyagePanelLegSelected(VoyageLeg selectedLeg)
        {
            VoyagePanelLegSelected?.Invoke(null, selectedLeg);
        }

        internal static void RaiseVoyageHasChanged(VoyageChangeArgs voyageChangeArgs)
        {
            VoyageHasChanged?.Invoke(null, voyageChangeArgs);
        }

        internal static void RaiseWaypointsSelected(WaypointsSelectedArgs waypointsSelectedArgs)
        {
            WaypointsSelected?.Invoke(null, waypointsSelectedArgs);
        }

        internal static void RaiseWaypointsSelected(IReadOnlyList<Waypoint> selectedWaypoints, bool centerChart)
        {
            RaiseWaypointsSelected(new WaypointsSelectedArgs(selectedWaypoints, centerChart));
        }

        internal static void RaiseRoutingPointMarkerAdded(List<RoutingPoint> routingPointMarkers, RoutingPoint selectedRoutingPoint)
        {
            RoutingPointMarkerAdded?.Invoke(null, routingPointMarkers, selectedRoutingPoint);
        }

        internal static Voyage Voyage => _currentVoyage;

        /// <summary>
        /// This is being used by the 'visualiser' to draw the delta line
        /// UI
        /// </summary>
        internal static double DefaultSpeed => 13.5;

        private static void ClearVoyage()
        {
            // Replaces the instance, so any code still holding the old Voyage keeps the old data.
            _currentVoyage = new Voyage();
        }

        //UI
        internal delegate void VoyageChanged(object sender, VoyageChangeArgs e);

        //UI
        internal delegate void VoyagePanelLegSelect(object sender, VoyageLeg selectedLeg);

        //VOYAGE PANEL
        internal delegate void VoyageSelect(object sender);

        //UI
        internal delegate void WaypointsSelect(object sender, WaypointsSelectedArgs e);

        //UI
        internal delegate void RoutingPointMarkerAdd(object sender, List<RoutingPoint> routingPointMarkers, RoutingPoint selectedRoutingPoint);

        //VOYAGE TABLE
        internal delegate void SelectedLegChanged (object sender);

        internal static event VoyageChanged VoyageHasChanged;

        internal static event VoyagePanelLegSelect VoyagePanelLegSelected;

        internal static event VoyageSelect VoyageSelected;

        internal static event WaypointsSelect WaypointsSelected;


        internal static event RoutingPointMarkerAdd RoutingPointMarkerAdded;

        internal static event SelectedLegChanged SelectedLegHasChanged;

        internal static VoyageLeg SelectedLeg
        {
            get => _selectedLeg;

            // The event fires on every assignment, even when the same leg or null is set.
            set
            {
                _selectedLeg = value;
                SelectedLegHasChanged?.Invoke(null);
            }
        }

        /// <summary>
        /// Returns -1 when no leg is selected.
        /// </summary>
        internal static int SelectedLegIndex
        {
            get
            {
                if (SelectedLeg == null)
                {
                    return -1;
                }
                return Voyage.IndexOf(SelectedLeg);
            }
        }

        /// <summary>
        /// Any negative index returns null; other indexes go straight to the voyage.
        /// </summary>
        internal static VoyageLeg GetLegAtIndex(int legIndex)
        {
            return legIndex > -1 ? Voyage[legIndex] : null;
        }
    }
}
