/*
 * Shows the waypoints of the current voyage, or of one selected leg, in a Telerik grid and turns
 * the user's grid selections into waypoint-selection notifications on VoyageService. Voyage
 * service events replace the grid's items, and each replacement publishes an empty selection.
 * Selection changes, double-clicks, right-clicks and a context menu each publish the chosen
 * waypoints with a boolean flag. A footer appears only when two or more rows are selected. Its
 * visibility, height and text are computed on demand from the selection and refreshed by raising
 * PropertyChanged after every path that can change the rows or the selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PortToPort.Classes;
using PortToPort.Model;
using PortToPort.Services;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace PortToPort.UserControls
{
    public partial class UcLegWaypointsGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// When false, WaypointsSelectionChanged returns at once. The select-all menu action sets
        /// it false so that adding rows one by one does not publish a selection for every row.
        /// </summary>
        private bool _updateForSelectionChanged = true;

        /// <summary>
        /// using canals have meaning in terms of bralalor calculation only
        /// </summary>
        public UcLegWaypointsGrid()
        {
            // The control is its own data context, so XAML bindings to FooterVisibility,
            // FooterHeight and FooterText resolve against this instance and react to its
            // PropertyChanged.
            DataContext = this;
            InitializeComponent();

            // The canal disclaimer only applies to bralalor calculation.
            if (!ProjectConfiguration.IsBralalor)
            {
                this.CanalDistanceDisclaimer.Visibility = Visibility.Collapsed;
            }

            // The handlers are attached here and never detached in this class, so the service
            // keeps a reference to the control.
            VoyageService.VoyageSelected += VoyageService_VoyageSelected;
            VoyageService.VoyagePanelLegSelected += VoyageService_VoyagePanelLegSelected;
            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reset the view according to changes of the current voyage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            // Only the calculated-and-current and no-valid-voyage states replace the rows. Any
            // other state leaves the grid showing its previous items, but the footer is still
            // refreshed.
            if (VoyageService.Voyage.State == Voyage.VoyageState.CalculatedAndCurrent)
            {
                // The waypoints are copied into a new ObservableCollection, so later changes to
                // the voyage's own list are not reflected until the next event.
                this.radGridViewWaypoints.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Waypoint>(VoyageService.Voyage.Waypoints);
            }
            if (VoyageService.Voyage.State == Voyage.VoyageState.NoValidVoyage)
            {
                this.radGridViewWaypoints.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Waypoint>(Enumerable.Empty<Waypoint>());

            }
            this.NotifyFooterRelatedPropertiesChanged();
        }

        /// <summary>
        /// Refresh the grid if a new voyage is selected
        /// </summary>
        /// <param name="sender"></param>
        // ReSharper disable once InconsistentNaming
        private void VoyageService_VoyageSelected(object sender)
        {
            // Shows every waypoint of the whole voyage rather than a single leg.
            this.radGridViewWaypoints.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Waypoint>(VoyageService.Voyage.Waypoints);
            // Remove selections when using voyage distance grid
            VoyageService.RaiseWaypointsSelected(new List<Waypoint>() { }, false);
            this.NotifyFooterRelatedPropertiesChanged();
        }

        /// <summary>
        /// Refresh the grid if a new leg is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="selectedLeg"></param>
        private void VoyageService_VoyagePanelLegSelected(object sender, VoyageLeg selectedLeg)
        {
            // The leg is enumerated directly as a sequence of waypoints and copied into the grid's
            // collection.
            this.radGridViewWaypoints.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Waypoint>(selectedLeg);
            VoyageService.RaiseWaypointsSelected(new List<Waypoint>() { }, false);
            this.NotifyFooterRelatedPropertiesChanged();
        }

        /// <summary>
        /// Notify listeners that selection related properties may have changed
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Notify listeners that distance-related properties may have changed
        /// </summary>
        private void NotifyFooterRelatedPropertiesChanged()
        {
            // All three footer properties depend only on the selection and the row count, so they
            // are always announced together.
            this.NotifyPropertyChanged(nameof(FooterVisibility));
            this.NotifyPropertyChanged(nameof(FooterHeight));
            this.NotifyPropertyChanged(nameof(FooterText));
        }

        #region Event handlers

        /// <summary>
        /// Raise a waypoint selection when the grid selection changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        // ReSharper disable once InconsistentNaming
        private void WaypointsSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Suppressed during the select-all loop, except for the last row added.
            if (!_updateForSelectionChanged)
            {
                return;
            }

            // Publishes the grid's whole current selection, not just the rows that changed, with
            // the flag false.
            VoyageService.RaiseWaypointsSelected(this.radGridViewWaypoints.SelectedItems.Select(x => (Waypoint)x).ToList(), false);
            this.NotifyFooterRelatedPropertiesChanged();
        }

        /// <summary>
        /// Handler to handle waypoints selection by double-click on the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void WaypointDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A double-click outside a data row, such as on a header or empty space, yields null
            // and is ignored.
            var waypoint = TryGetWaypointFromMouseButtonEvent(e);
            if (waypoint == null)
            {
                return;
            }

            // Set the selected to just the row that was double clicked.
            this.radGridViewWaypoints.SelectedItems.Clear();
            this.radGridViewWaypoints.SelectedItems.Add(waypoint);
            // This is the only mouse path that publishes with the flag true.
            VoyageService.RaiseWaypointsSelected(new List<Waypoint>() { waypoint }, true);
        }

        /// <summary>
        /// Handler to handle waypoints selection by right-click on the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        // ReSharper disable once InconsistentNaming
        public void WaypointPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var waypoint = TryGetWaypointFromMouseButtonEvent(e);
            // Right-clicking a row that is already selected keeps the existing selection, so a
            // context menu opened there acts on every selected row.
            if (waypoint == null || this.radGridViewWaypoints.SelectedItems.Contains(waypoint))
            {
                return;
            }

            // The selected item, the selected items and the current cell are all set to the
            // clicked row, and that row's first cell gets focus, so keyboard focus and the
            // highlighted row agree before the menu opens.
            this.radGridViewWaypoints.SelectedItem = waypoint;
            this.radGridViewWaypoints.SelectedItems.Clear();
            this.radGridViewWaypoints.SelectedItems.Add(waypoint);
            this.radGridViewWaypoints.CurrentCellInfo = new GridViewCellInfo(waypoint, this.radGridViewWaypoints.Columns[0]);
            (this.radGridViewWaypoints.ItemContainerGenerator.ContainerFromItem(waypoint) as GridViewRow).Cells.First().Focus();
            VoyageService.RaiseWaypointsSelected(new List<Waypoint> {waypoint}, false);
        }

        private void ContextMenuItemClick(object sender, RadRoutedEventArgs e)
        {
            var item = e.OriginalSource as RadMenuItem;
            if (item != null)
            {
                // The menu item's Tag picks the action. 0 republishes the selection, 1 selects all
                // rows, 2 clears the selection, and any other value throws.
                var index = System.Convert.ToInt32(item.Tag);
                switch(index)
                {
                    case 0:
                        var waypointsClicked = this.radGridViewWaypoints.SelectedItems.Cast<Waypoint>().ToList();
                        // The flag is true only when something is selected. With no rows selected,
                        // an empty list is published with false.
                        VoyageService.RaiseWaypointsSelected(waypointsClicked, waypointsClicked.Any());
                        break;
                    case 1:
                        _updateForSelectionChanged = false;
                        this.radGridViewWaypoints.SelectedItems.Clear();
                        // The countdown turns suppression off just before the last row is added.
                        // For 4 rows, itemsLeft runs 4, 3, 2, 1, so only the fourth Add reaches
                        // WaypointsSelectionChanged and publishes the complete selection once.
                        var itemsLeft = this.radGridViewWaypoints.Items.Count;
                        foreach (var waypoint in this.radGridViewWaypoints.Items)
                        {
                            if (itemsLeft == 1) _updateForSelectionChanged = true;
                            --itemsLeft;
                            this.radGridViewWaypoints.SelectedItems.Add(waypoint);
                        }
                        // Restores normal handling even when the grid has no rows and the loop
                        // body never runs.
                        _updateForSelectionChanged = true;
                        break;
                    case 2:
                        this.radGridViewWaypoints.SelectedItems.Clear();
                        this.NotifyFooterRelatedPropertiesChanged();
                        break;
                    default:
                        throw new System.Exception("Clicked context menu item index not handled in switch");

                }
            }

            // Runs even when the click did not come from a RadMenuItem. For action 2 the footer is
            // therefore notified twice.
            this.NotifyFooterRelatedPropertiesChanged();
        }

        private static Waypoint TryGetWaypointFromMouseButtonEvent(MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return null;
            }

            // Walks up the visual tree from the clicked element to its containing grid row. The
            // row's DataContext is the bound Waypoint.
            var gridRow = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<GridViewRow>(element);
            if (gridRow == null)
            {
                return null;
            }

            return gridRow.DataContext as Waypoint;
        }

        #endregion
        #region Properties

        #region "Public accessors"

        /// <summary>
        /// Forwards to the busy indicator control, so it is not a stored value and raises no
        /// PropertyChanged.
        /// </summary>
        public bool IsBusy
        {
            get { return this.wptsBusy.IsBusy; }
            set { this.wptsBusy.IsBusy = value; }
        }

        /// <summary>
        /// This property and the three after it show or hide a grid column looked up by its unique
        /// name, reading the column's current visibility back as the value.
        /// </summary>
        public bool ScanningEca {
            get { return this.radGridViewWaypoints.Columns["WptSeca"].IsVisible; }
            set { this.radGridViewWaypoints.Columns["WptSeca"].IsVisible = value; }
        }

        public bool ScanningLoadlines
        {
            get { return this.radGridViewWaypoints.Columns["WptLoadline"].IsVisible; }
            set { this.radGridViewWaypoints.Columns["WptLoadline"].IsVisible = value; }
        }

        public bool ScanningPiracyZones
        {
            get { return this.radGridViewWaypoints.Columns["WptPiracy"].IsVisible; }
            set { this.radGridViewWaypoints.Columns["WptPiracy"].IsVisible = value; }
        }

        public bool ScanningMarpolZones
        {
            get { return this.radGridViewWaypoints.Columns["WptMarpol"].IsVisible; }
            set { this.radGridViewWaypoints.Columns["WptMarpol"].IsVisible = value; }
        }

        #endregion
        #region "Footer"

        /// <summary>
        /// Returns false while the grid field is still null, so the footer stays collapsed.
        /// </summary>
        private bool MoreThanOneWaypointSelected =>
            this.radGridViewWaypoints != null &&
            this.radGridViewWaypoints.SelectedItems.Count > 1;

        /// <summary>
        /// Checks that the sorted row indexes form one run without gaps. For example, [3, 4, 5] is
        /// contiguous but [3, 5] is not. An empty or single-row selection counts as contiguous.
        /// </summary>
        private bool SelectedWaypointsAreContiguous
        {
            get
            {
                var selectedRowIndexes = SortedSelectedWaypointIndexes;
                for (var i = 1; i < selectedRowIndexes.Count; ++i)
                {
                    if (selectedRowIndexes[i] != selectedRowIndexes[i - 1] + 1) 
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each selected item's position in the grid's Items collection, sorted ascending and
        /// recomputed on every read.
        /// </summary>
        private List<int> SortedSelectedWaypointIndexes =>
            this.radGridViewWaypoints.SelectedItems
                .Select(item => this.radGridViewWaypoints.Items.IndexOf(item))
                .OrderBy(i => i)
                .ToList();

        private string FullDescriptionOfSelectedWaypoints(bool contiguous)
        {
            // For example, "3 of a total 10 waypoints selected (…)", with the bracketed part
            // depending on whether the selection is contiguous.
            return $"{this.radGridViewWaypoints.SelectedItems.Count} of a total {this.radGridViewWaypoints.Items.Count} waypoints selected " +
                   $"({(contiguous ? ParentheticalDescriptionOfContiguousSelectedWaypoints : ParentheticalDescriptionOfNoncontiguousSelectedWaypoints)})";
        }

        /// <summary>
        /// Reads the first and last selected rows by position. If the first row's
        /// WptDistanceTravelled is 120 and the last row's is 450, the distance between them is 330.
        /// Distance remaining is taken from the last row.
        /// </summary>
        private string ParentheticalDescriptionOfContiguousSelectedWaypoints
        {
            get
            {
                var selectedRowIndexes = SortedSelectedWaypointIndexes;
                
                if (!selectedRowIndexes.Any())
                {
                    return "No waypoints selected";
                }

                var firstSelectedWaypoint =
                    (Waypoint) this.radGridViewWaypoints.Items[selectedRowIndexes.First()];
                var lastSelectedWaypoint =
                    (Waypoint) this.radGridViewWaypoints.Items[selectedRowIndexes.Last()];
                var distanceTravelledAtStart = firstSelectedWaypoint.WptDistanceTravelled;
                var distanceRemainingAtEnd = lastSelectedWaypoint.WptDistanceRemaining;
                var distanceBetween = lastSelectedWaypoint.WptDistanceTravelled - firstSelectedWaypoint.WptDistanceTravelled;
                // The #,##0.00 format adds thousands separators and two decimals, so 1234.5
                // becomes "1,234.50".
                return $"distance between first and last selected waypoints: {distanceBetween:#,##0.00} Nm; " +
                       $"distance travelled to reach first selected waypoint: {distanceTravelledAtStart:#,##0.00} Nm; " +
                       $"distance remaining at last selected waypoint: {distanceRemainingAtEnd:#,##0.00} Nm";
            }
        }

        private string ParentheticalDescriptionOfNoncontiguousSelectedWaypoints => "not contiguous";

        #endregion
        #region "Footer Properties"

        public Visibility FooterVisibility =>
            MoreThanOneWaypointSelected
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>
        /// Auto height lets the footer fit its text. Zero height removes the footer row from the
        /// layout.
        /// </summary>
        public GridLength FooterHeight =>
            MoreThanOneWaypointSelected
                ? new GridLength(1, GridUnitType.Auto)
                : new GridLength(0);

        /// <summary>
        /// The contiguity check, and therefore the distance details, is computed only when two or
        /// more rows are selected.
        /// </summary>
        public string FooterText =>
            MoreThanOneWaypointSelected
                ? this.FullDescriptionOfSelectedWaypoints(this.SelectedWaypointsAreContiguous)
                : "";

        #endregion
        #endregion
    }
}
