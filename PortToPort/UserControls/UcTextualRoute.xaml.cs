/*
 * Builds a plain-text report of the current voyage and exposes it through the bindable RouteText.
 * The report holds a distance line, then an ECA distance summary when ECA scanning is enabled,
 * then a list of waypoints with the distance to each from the previous one. The text is rebuilt
 * whenever VoyageService reports a change and the voyage does not need recalculation; ClearText
 * empties it on demand.
 */
using System;
using System.Text;
using PortToPort.Classes;
using PortToPort.Model;
using PortToPort.Services;
using System.ComponentModel;
using System.Linq;
using UserControl = System.Windows.Controls.UserControl;

namespace PortToPort.UserControls
{
    public partial class UcTextualRoute : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for CopyToClipboard, which is exposed for binding through
        /// NotifyPropertyChanged.
        /// </summary>
        private bool _copyToClipboard;
        private string _routeText;

        public UcTextualRoute()
        {
            InitializeComponent();
            // Lets the XAML bind straight to RouteText and CopyToClipboard on this control.
            DataContext = this;

            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
        }

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            // While a recalculation is pending, the previous text is left in place until a later
            // change event arrives with a settled voyage.
            if (!VoyageService.Voyage.RecalculationRequired)
            {
                UpdateRouteTextForChangedVoyage();
            }
        }

        public string RouteText
        {
            get
            {
                return _routeText;
            }
            set
            {
                // The setter notifies on every assignment, even when the text is unchanged, so
                // bindings always refresh.
                _routeText = value;
                NotifyPropertyChanged("RouteText");
            }
        }

        public bool CopyToClipboard
        {
            get
            {
                return _copyToClipboard;
            }
            set
            {
                _copyToClipboard = value;
                NotifyPropertyChanged("CopyToClipboard");
            }
        }

        public void ClearText()
        {
            RouteText = string.Empty;
        }

        /// <summary>
        /// An empty or legless voyage yields an empty string rather than a report with headers and
        /// no data.
        /// </summary>
        private void UpdateRouteTextForChangedVoyage()
        {
            if (VoyageService.Voyage.State == Model.Voyage.VoyageState.Empty || VoyageService.Voyage.Legless)
            {
                RouteText = string.Empty;
                return;
            }

            var waypointsText = new StringBuilder();
            waypointsText.AppendLine("Waypoints summary");
            waypointsText.AppendLine("-----------------");
            waypointsText.AppendLine();

            // Only the first leg prints its first waypoint. Each later leg starts from its second
            // waypoint, so a leg's opening point is not listed. Upper-case names mark the voyage
            // start and each leg's end.
            bool firstInVoyage = true;
            foreach (var leg in VoyageService.Voyage)
            {
                if (firstInVoyage && leg.Any())
                {
                    var first = leg.First();
                    waypointsText.AppendLine(
                        $"{FormatForTextualRoute(first.WptDistanceToPrevious)} - {first.Name.ToUpper()}");
                }
                // Skip(1).Take(Count - 2) yields the interior waypoints; for example, five
                // waypoints give indexes 1 to 3. With one or zero waypoints, Take gets a negative
                // count and yields nothing.
                foreach (var waypoint in leg.Skip(1).Take(leg.Count - 2).ToList())
                {
                    waypointsText.AppendLine(
                        $"{FormatForTextualRoute(waypoint.WptDistanceToPrevious)} - {waypoint.Name}");
                }
                // A leg with a single waypoint is not printed again as its own last point.
                if (leg.Count > 1)
                {
                    var last = leg.Last();
                    waypointsText.AppendLine(
                        $"{FormatForTextualRoute(last.WptDistanceToPrevious)} - {last.Name.ToUpper()}");
                }

                firstInVoyage = false;
            }

            // This uses the same canal choice as the distance shown by UcSecaMileages, so both
            // controls report matching totals.
            var voyageDistanceToUse =
                ProjectConfiguration.IsBralalor
                    ? VoyageService.Voyage.DistanceExcludingCanals
                    : VoyageService.Voyage.Distance;

            var ecaText = new StringBuilder();
            if (EngineService.VoyageOptions.EnableEcaScanning)
            {
                var secaMileages = VoyageService.Voyage.SecaDistances;
                // The nine zones are summed here rather than read from a stored total, and
                // DistanceToFirstZone is left out. For example, a distance of 1000 with zones
                // summing to 250.5 gives a non-ECA value of 749.5.
                var totalSeca = secaMileages.DistanceInBalticZone +
                                secaMileages.DistanceInNorthSeaZone +
                                secaMileages.DistanceInUsEcaEastZone +
                                secaMileages.DistanceInUsIslandsZone +
                                secaMileages.DistanceInUsEcaWestZone +
                                secaMileages.DistanceInCaliforniaZone +
                                secaMileages.DistanceInUsHawaiiIslandsZone +
                                secaMileages.DistanceInChinaZone;
                totalSeca += secaMileages.DistanceInKoreaZone;
                var nonSeca = voyageDistanceToUse - totalSeca;

                ecaText.AppendLine("ECA distances summary");
                ecaText.AppendLine("---------------------");
                ecaText.AppendLine();
                if (ProjectConfiguration.IsBralalor)
                {
                    // The WS distance line appears only for Bralalor; the zone lines appear in
                    // every configuration.
                    ecaText.AppendLine(FormatForTextualRoute(voyageDistanceToUse) + " - voy_distance_ws");
                }
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInBalticZone) + " - voy_distance_baltic");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInNorthSeaZone) + " - voy_distance_n_sea");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInUsEcaEastZone) + " - voy_distance_us_east");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInUsIslandsZone) + " - voy_distance_us_isle");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInUsEcaWestZone) + " - voy_distance_us_west");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInCaliforniaZone) + " - voy_distance_us_california");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInUsHawaiiIslandsZone) + " - voy_distance_us_hawaii");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInChinaZone) + " - voy_distance_china");
                ecaText.AppendLine(FormatForTextualRoute(secaMileages.DistanceInKoreaZone) + " - voy_distance_repKorea");
                ecaText.AppendLine(FormatForTextualRoute(totalSeca) + " - voy_distance_eca");
                ecaText.AppendLine(FormatForTextualRoute(nonSeca) + " - voy_distance_non_eca");
            }

            var distanceLine = ProjectConfiguration.IsBralalor
                ? $"{FormatForTextualRoute(voyageDistanceToUse)} - WS Distance (excluding Canal Distances)"
                : $"{FormatForTextualRoute(voyageDistanceToUse)} - Distance";

            // The output runs in this order: a blank line, the distance line, blank lines, the ECA
            // block if enabled, and then the waypoints. Each appended block already ends in a
            // newline, so AppendLine adds one more blank line after it.
            var routeText = new StringBuilder();
            routeText.AppendLine();
            routeText.AppendLine(distanceLine);
            routeText.AppendLine();
            if (EngineService.VoyageOptions.EnableEcaScanning)
            {
                routeText.AppendLine();
                routeText.AppendLine(ecaText.ToString());
            }

            routeText.AppendLine();
            routeText.AppendLine(waypointsText.ToString());

            RouteText = routeText.ToString();
        }

        private static string FormatForTextualRoute(double d)
        {
            // Group separators and two decimals follow the current culture, right-aligned to 10
            // characters so the numbers line up. For example, 1234.5 becomes "  1,234.50". Longer
            // values are not cut, so 1234567.89 takes 12 characters.
            return d.ToString("#,##0.00").PadLeft(10);
        }

    }
}
