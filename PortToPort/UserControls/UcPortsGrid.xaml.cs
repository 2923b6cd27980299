/*
 * Shows a list of ports with three stacked filters: a name text filter, a map-area filter and a
 * distance-table-ports filter. Data flows from AllPorts to PortsAfterFilteringToView (area
 * filter), then to PortsListedInGridView (distance-table flag), then to a fresh
 * ObservableCollection that the grid binds to. The text filter's mode goes to the search box's Tag
 * and to CustomFilterBehavior. The control is its own DataContext, so most public properties are
 * computed bindings that NotifyFilteringRelatedPropertiesChanged refreshes together after any
 * filter change. Selection, double-click and context-menu handlers send chosen ports to
 * HighlightedPortsService or add them to the voyage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalvedor.Core.Geo;
using PortToPort.Classes;
using PortToPort.Model;
using PortToPort.Services;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace PortToPort.UserControls
{
    public partial class UcPortsGrid : INotifyPropertyChanged
    {    
        /// <summary>
        /// The two matching modes of the search box, chosen from check-marked menu items.
        /// </summary>
        private enum FilterBehavior { StartsWith, Contains }
        private FilterBehavior _filterBehavior = FilterBehavior.Contains;
        private bool _distanceTablePortsFilterActive = false;
        /// <summary>
        /// CylRect.Empty means no area filter is applied; any other extent limits the list to ports
        /// inside it.
        /// </summary>
        private CylRect _filterToViewExtent = CylRect.Empty;
        private Ports _allPorts = new Ports();
        /// <summary>
        /// Result of the area and distance-table filters only; the text filter is not applied to
        /// this list.
        /// </summary>
        private Ports PortsListedInGridView { get; set; } = new Ports();
        /// <summary>
        /// Cleared during the select-all loop so that adding items one by one does not call the
        /// highlight service for every item.
        /// </summary>
        private bool _updateForSelectionChanged = true;
        /// <summary>
        /// From this list size on, the select-all menu text warns that the operation may be slow.
        /// </summary>
        private const int _minimumNumberOfPortsInListForSelectAllSlownessWarning = 1000;

        public UcPortsGrid()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties as soon as they are created.
            DataContext = this;
            InitializeComponent();
            // Every keystroke changes the text-filter state, so all derived tooltip, indicator and
            // count properties are raised again.
            textBoxPortSearchString.TextChanged += OnSearchBoxTextChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        private void OnSearchBoxTextChanged(object sender, EventArgs args)
        {
            NotifyFilteringRelatedPropertiesChanged();
        }

        /// <summary>
        /// Raises PropertyChanged for every derived property that depends on any filter. A new
        /// filter-dependent property must be added here, or its binding will not refresh.
        /// </summary>
        private void NotifyFilteringRelatedPropertiesChanged()
        {
            NotifyPropertyChanged(nameof(FilterTextBoxTooltip_ModeDependentText));
            NotifyPropertyChanged(nameof(CheckMark_FilteringUsesContains));
            NotifyPropertyChanged(nameof(CheckMark_FilteringUsesStartsWith));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_TextFilterMessageText));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_TextFilterMessageVisibility));
            NotifyPropertyChanged(nameof(DistanceTablePortsFilterActive));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_DistanceTablePortsFilterMessageVisibility));
            NotifyPropertyChanged(nameof(AreaFilterActive));
            NotifyPropertyChanged(nameof(OnMapButtonText));
            NotifyPropertyChanged(nameof(OnMapButtonTooltip));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_AreaFilterMessageVisibility));
            NotifyPropertyChanged(nameof(AnyFiltersActive));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_Width));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_NoActiveFiltersMessageVisibility));
            NotifyPropertyChanged(nameof(ClearAllFiltersButtonTooltip_FilterExplanationVisibility));
            NotifyPropertyChanged(nameof(PortCountAndFilterIndicatorText));
            NotifyPropertyChanged(nameof(PortCountAndFilterIndicatorVisibility));
            NotifyPropertyChanged(nameof(PortCountAndFilterIndicatorRowHeight));
            NotifyPropertyChanged(nameof(ContextMenuTextForSelectAllPortsInList));
        }

        public bool ShowGroupPanel
        {
            get
            {
                return radGridViewPorts.ShowGroupPanel;
            }
            set
            {
                radGridViewPorts.ShowGroupPanel = value;
            }
        }

        public bool DistanceTablePortsFilterActive
        {
            get
            {
                return _distanceTablePortsFilterActive;
            }
            set
            {
                // Acts only on a real change. It rebuilds the listed ports first so the count and
                // indicator texts raised afterwards see the new list.
                if (_distanceTablePortsFilterActive != value)
                {
                    _distanceTablePortsFilterActive = value;
                    UpdatePortsListedInGridView();
                    NotifyFilteringRelatedPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Only a true value switches the mode, and false is ignored, so the two menu check marks
        /// behave like a radio pair. The Tag is set to the mode name, and TriggerFilterReevaluation
        /// gets false here and true for Contains.
        /// </summary>
        public bool CheckMark_FilteringUsesStartsWith
        {
            get
            {
                return _filterBehavior == FilterBehavior.StartsWith;
            }
            set
            {
                if (value && _filterBehavior != FilterBehavior.StartsWith)
                {
                    _filterBehavior = FilterBehavior.StartsWith;
                    textBoxPortSearchString.Tag = nameof(FilterBehavior.StartsWith);
                    CustomFilterBehavior.TriggerFilterReevaluation(false);
                    NotifyFilteringRelatedPropertiesChanged();
                }
            }
        }

        public bool CheckMark_FilteringUsesContains
        {
            get
            {
                return _filterBehavior == FilterBehavior.Contains;
            }
            set
            {
                if (value && _filterBehavior != FilterBehavior.Contains)
                {
                    _filterBehavior = FilterBehavior.Contains;
                    textBoxPortSearchString.Tag = nameof(FilterBehavior.Contains);
                    CustomFilterBehavior.TriggerFilterReevaluation(true);
                    NotifyFilteringRelatedPropertiesChanged();
                }
            }
        }

        public bool AreaFilterActive
        {
            get
            {
                return !FilterToViewExtent.IsEmpty;
            }
        }

        /// <summary>
        /// The setter rebuilds and notifies on every assignment, even when the same extent is set
        /// again.
        /// </summary>
        public CylRect FilterToViewExtent
        {
            get
            {
                return _filterToViewExtent;
            }
            set
            {
                _filterToViewExtent = value;
                UpdatePortsAfterFilteringToView();
                NotifyFilteringRelatedPropertiesChanged();
            }
        }

        /// <summary>
        /// Setting the ports reapplies the area filter and re-raises the grid collection through
        /// UpdatePortsListedInGridView. The filter-related texts are not re-raised here.
        /// </summary>
        public Ports AllPorts
        {
            get
            {
                return _allPorts;
            }
            set
            {
                _allPorts = value;
                UpdatePortsAfterFilteringToView();
            }
        }

        /// <summary>
        /// Written only by UpdatePortsAfterFilteringToView, so it stays null until AllPorts or
        /// FilterToViewExtent is first assigned.
        /// </summary>
        private Ports PortsAfterFilteringToView { get; set; }
        private void UpdatePortsAfterFilteringToView()
        { 
            // With no area filter this is the same Ports instance as _allPorts. Otherwise it is
            // whatever FilteredTo returns for the extent.
            PortsAfterFilteringToView = _filterToViewExtent.IsEmpty ? _allPorts : _allPorts.FilteredTo(_filterToViewExtent);
            UpdatePortsListedInGridView();
        }

        private void UpdatePortsListedInGridView()
        {
            Ports ports = PortsAfterFilteringToView;
            // Second filter stage. It builds a new Ports so the area-filtered list is left
            // unchanged. For example, 500 ports in the area of which 40 have IsDtPort gives 40
            // listed ports.
            if (DistanceTablePortsFilterActive)
            {
                Ports newPorts = new Ports();
                newPorts.AddRange(ports.Where(port => port.IsDtPort).ToList());
                ports = newPorts;
            }
            PortsListedInGridView = ports;
            // Only the collection property is raised here, which makes the grid re-read it and
            // rebind.
            NotifyPropertyChanged(nameof(PortsListedInGridView_AsObservableCollection));
        }

        public ObservableCollection<Port> PortsListedInGridView_AsObservableCollection
        {
            get
            {
                // Builds a new ObservableCollection on every read, holding the same Port objects.
                // Changes made to it do not reach PortsListedInGridView.
                return new ObservableCollection<Port>(PortsListedInGridView);
            }
        }

        private void PortsSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (_updateForSelectionChanged)
            {
                // Highlights the whole current selection with false as the second argument,
                // whereas a double-click passes true.
                HighlightedPortsService.SetHighlightedPorts(radGridViewPorts.SelectedItems.Cast<Port>().ToList(), false);
            }
        }

        public void PortDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            Port port = TryGetPortFromMouseButtonEvent(e);
            if (port != null)
            {
                // Replaces the selection with only this port. Changing SelectedItems can raise
                // PortsSelectionChanged, so the explicit call below is the last highlight call and
                // the one that carries true.
                radGridViewPorts.SelectedItems.Clear();
                radGridViewPorts.SelectedItems.Add(port);
                HighlightedPortsService.SetHighlightedPorts(new List<Port> { port }, true);
            }
        }

        public void PortPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Port port = TryGetPortFromMouseButtonEvent(e);
            // A right-click on a port that is already selected keeps a multi-selection intact, so
            // the context menu acts on all selected ports.
            if (port != null && !radGridViewPorts.SelectedItems.Contains(port))
            {
                radGridViewPorts.SelectedItem = port;
                radGridViewPorts.SelectedItems.Clear();
                radGridViewPorts.SelectedItems.Add(port);
                // Makes the first column's cell of this row current and focuses it, as the
                // following line's comment notes.
                radGridViewPorts.CurrentCellInfo = new GridViewCellInfo(port, radGridViewPorts.Columns[0]);
                ((GridViewRow)radGridViewPorts.ItemContainerGenerator.ContainerFromItem(port)).Cells.First().Focus(); // For context menu
                HighlightedPortsService.SetHighlightedPorts(new List<Port> { port }, false);
            }
        }

        private void ContextMenuItemClick(object sender, RadRoutedEventArgs e)
        {
            RadContextMenu contextMenu = (RadContextMenu)sender;
            RadMenuItem clickedItem = e.OriginalSource as RadMenuItem;
            // Row under the right-click. Case 4 reads it directly.
            GridViewRow gridViewRow = contextMenu.GetClickedElement<GridViewRow>();
            if (clickedItem != null)
            {
                // Each menu item's Tag picks the action; a value outside 0 to 4 throws.
                int tag = Convert.ToInt32(clickedItem.Tag);
                switch (tag)
                {
                    case 0:
                        List<Port> ports = radGridViewPorts.SelectedItems.Cast<Port>().ToList();
                        // The second argument is true only when at least one port is selected.
                        HighlightedPortsService.SetHighlightedPorts(ports, ports.Any());
                        break;
                    case 1:
                        _updateForSelectionChanged = false;
                        radGridViewPorts.SelectedItems.Clear();
                        int itemCount = radGridViewPorts.Items.Count;
                        foreach (object item in radGridViewPorts.Items)
                        {
                            // Highlighting is re-enabled just before the last item is added, so
                            // only that final add triggers the selection handler, with every item
                            // already selected. With 3 items, itemCount goes 3, 2, 1, and only the
                            // third add highlights.
                            if (itemCount == 1)
                            {
                                _updateForSelectionChanged = true;
                            }
                            itemCount--;
                            radGridViewPorts.SelectedItems.Add(item);
                        }
                        // Also restores the flag when the list is empty and the loop never reaches
                        // itemCount 1.
                        _updateForSelectionChanged = true;
                        break;
                    case 2:
                        radGridViewPorts.SelectedItems.Clear();
                        break;
                    case 3:
                        Port port = TryGetPortFromTelerikEventSender(sender);
                        if (port != null)
                        {
                            // Adds the clicked row's port, then raises the voyage change so
                            // listeners see PortsChanged.
                            VoyageService.Voyage.AddPort(port);
                            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.PortsChanged));
                        }
                        break;
                    case 4:
                        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                        // Adds the clicked row port's NearestDtPort. RadContextMenu_Opened enables
                        // this item only for a non-distance-table port that has a nearest port.
                        mainWindow?.AddPortToVoyageBuilder(((Port)gridViewRow.Item).NearestDtPort);
                        break;
                    default:
                        throw new Exception("Clicked context menu item index not handled in switch");
                }
            }
        }

        private static Port TryGetPortFromMouseButtonEvent(MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its grid row. Returns null when the click was
            // not on a row or when the row's DataContext is not a Port.
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            if (source == null)
            {
                return null;
            }
            GridViewRow gridViewRow = source.ParentOfType<GridViewRow>();
            return gridViewRow?.DataContext as Port;
        }

        private static Port TryGetPortFromTelerikEventSender(object sender)
        {
            FrameworkElement gridViewRow = ((RadContextMenu)sender).GetClickedElement<GridViewRow>();

            return (Port)gridViewRow?.DataContext;
        }

        private void ButtonClicked_PortsOnMap(object sender, RoutedEventArgs e)
        {
            // Toggles the filter. If it is active, it clears it; otherwise it stores the extent
            // that ExtentService.ViewExtent returns at the click, which is not re-read when the
            // map moves.
            FilterToViewExtent = AreaFilterActive ? CylRect.Empty : ExtentService.ViewExtent;
            // Returns focus to the search box after the button click.
            textBoxPortSearchString.Focus();
        }

        public void ButtonClicked_ClearAllFilters(object sender, RoutedEventArgs e)
        {
            // Each of these steps may already raise notifications. The final call makes sure a
            // refresh happens even when no filter was active.
            textBoxPortSearchString.Text = "";
            DistanceTablePortsFilterActive = false;
            FilterToViewExtent = CylRect.Empty;
            NotifyFilteringRelatedPropertiesChanged();
        }

        public string ContextMenuTextForSelectAllPortsInList
        {
            get
            {
                // Uses the list-level count, so 1000 listed ports gets the suffix and 999 does
                // not; select-all adds rows one at a time.
                return "Select all ports in the list" + (PortsListedInGridView.Count >= _minimumNumberOfPortsInListForSelectAllSlownessWarning ? " (may be slow)" : "");
            }
        }

        public string FilterTextBoxTooltip_ModeDependentText
        {
            get
            {
                return _filterBehavior == FilterBehavior.StartsWith ?
                    "The displayed Ports will be filtered to those whose names and/or country names start with the text entered here." :
                    "The displayed Ports will be filtered to those whose names and/or country names contain the text entered here.";
            }
        }

        public string OnMapButtonText
        {
            get
            {
                return AreaFilterActive ? "Clear area filter" : "Filter to ports \"On Map\"";
            }
        }

        public string OnMapButtonTooltip
        {
            get
            {
                return AreaFilterActive ?
                    "The list is currently filtered to ports in a particular area (which may not be the area currently visible " + 
                        "on the map). Click the button to clear this filter." :
                    "Click the button to filter the list to ports currently visible on the map.";
            }
        }

        public string ClearAllFiltersButtonTooltip_TextFilterMessageText
        {
            get
            {
                // Quotes the current search text in the wording of the active mode.
                return "• The list is currently filtered to ports whose names and/or country names " +
                    (_filterBehavior == FilterBehavior.StartsWith ? "start with" : "contain") + " \"" + textBoxPortSearchString.Text + "\".";
            }
        }

        public string PortCountAndFilterIndicatorText
        {
            get
            {
                // The listed count comes from the grid's Items, not from PortsListedInGridView,
                // and the total comes from AllPorts.
                return string.Format("Currently listing {0} out of {1} ports. Click \"Clear all active filters\" to include all ports in the list.", radGridViewPorts.Items.Count, AllPorts.Count);
            }
        }

        public bool TextFilterActive
        {
            get
            {
                // The null check covers reads made before InitializeComponent has created the text
                // box.
                return !string.IsNullOrEmpty(textBoxPortSearchString?.Text);
            }
        }

        public bool AnyFiltersActive
        {
            get
            {
                return TextFilterActive || DistanceTablePortsFilterActive || AreaFilterActive;
            }
        }

        public double ClearAllFiltersButtonTooltip_Width
        {
            get
            {
                // A fixed 310 width when filter explanations are shown. NaN lets WPF size the
                // tooltip to its content.
                return AnyFiltersActive ? 310 : double.NaN;
            }
        }

        public Visibility ClearAllFiltersButtonTooltip_NoActiveFiltersMessageVisibility
        {
            get
            {
                return AnyFiltersActive ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility ClearAllFiltersButtonTooltip_FilterExplanationVisibility
        {
            get
            {
                return AnyFiltersActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ClearAllFiltersButtonTooltip_TextFilterMessageVisibility
        {
            get
            {
                return TextFilterActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ClearAllFiltersButtonTooltip_DistanceTablePortsFilterMessageVisibility
        {
            get
            {
                return DistanceTablePortsFilterActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ClearAllFiltersButtonTooltip_AreaFilterMessageVisibility
        {
            get
            {
                return AreaFilterActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility PortCountAndFilterIndicatorVisibility
        {
            get
            {
                return AnyFiltersActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public GridLength PortCountAndFilterIndicatorRowHeight
        {
            get
            {
                // A 20-pixel indicator row while any filter is active; a height of 0 hides the
                // row.
                return new GridLength(AnyFiltersActive ? 20 : 0);
            }
        }

        private void RadContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            RadContextMenu contextMenu = (RadContextMenu)sender;
            GridViewRow gridViewRow = contextMenu.GetClickedElement<GridViewRow>();

            // The menu was opened away from a row, such as the header or empty space, so it closes
            // at once.
            if (gridViewRow == null)
            {
                contextMenu.IsOpen = false;
                return;
            }
            Port port = (Port)gridViewRow.Item;
            // For a non-distance-table port with a nearest port, this gives "Add nearest port
            // [name] to voyage". Otherwise the bracketed part is left out and the item is disabled
            // on the next line.
            cmiPortsGridAddNearestToVoyage.Header = "Add nearest port " + (port.IsDtPort || port.NearestDtPort == null ? string.Empty : "[" + port.NearestDtPort.Name + "] ") + "to voyage";
            cmiPortsGridAddNearestToVoyage.IsEnabled = !port.IsDtPort && port.NearestDtPort != null;
            // In Bralalor mode the nearest-port item is hidden, and any port can be added
            // directly.
            if (ProjectConfiguration.IsBralalor)
            {
                cmiPortsGridAddNearestToVoyage.Visibility = Visibility.Collapsed;
            }
            cmiPortsGridAddToVoyage.IsEnabled = port.IsDtPort || ProjectConfiguration.IsBralalor;
        }
    }
}
