using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PortToPort.Classes;
using PortToPort.Model;
using PortToPort.Services;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using CheckBox = System.Windows.Controls.CheckBox;

namespace PortToPort.UserControls
{
    /// <summary>
    /// Routing control class
    /// </summary>
    public partial class UcRoutingPoints : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// -1 means no marker is tracked. RouteOptionsChanged re-sends a marker only when a point's
        /// Id equals this value.
        /// </summary>
        public int DisplayedRpMarkerId { get; private set; } = -1;

        #region Constructors

        /// <summary>
        ///
        /// </summary>
        public UcRoutingPoints()
        {
            // The DataContext is set before InitializeComponent so that XAML bindings resolve
            // against this control from the start.
            this.DataContext = this;
            InitializeComponent();

            // In Bralalor the anti-piracy and environmental rows are hidden by giving them zero
            // height.
            if (ProjectConfiguration.IsBralalor)
            {
              this.UseAntiPiracyGridRow.Height = new GridLength(0);
                this.UseEnvNavRegGridRow.Height = new GridLength(0);
            }

            // In the designer _favRoutingPoints stays null. FavouritesVisible allows for that, but
            // most other members dereference it.
            if (!UtilsCode.IsInDesignMode)
            {
                _favRoutingPoints = new ObservableCollection<RoutingPoint>();
                radGvFavRouting.ItemsSource = _favRoutingPoints;
            }

            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
            VoyageService.SelectedLegHasChanged += VoyageService_SelectedLegHasChanged;

            // The panel stays disabled until a calculated voyage arrives through VoyageHasChanged.
            Enabled = false;
            ResetButton.IsEnabled = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Notify when property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Shows the favourites list only if there are favourites.
        /// </summary>
        /// <value>The favourites visible.</value>
        public Visibility FavouritesVisible
        {
            get
            {
                if (_favRoutingPoints == null || _favRoutingPoints.Count == 0)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the bralalor visibility, which is always visible.
        /// </summary>
        /// <value>The bralalor visibility.</value>
        public Visibility BralalorVisibility
        {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// Gets or sets the favourite routing point codes.
        /// </summary>
        /// <value>A list of routingpoint names that have been favourited
        /// </value>
        public List<string> FavouriteRoutingPointCodes
        {
            get
            {
                // Duplicates are skipped by Id text, so favourites with Ids 7, 7 and 12 give ["7",
                // "12"].
                List<string> nameList = new List<string>(_favRoutingPoints.Count);

                if (_favRoutingPoints.Count == 0)
                    return nameList;

                foreach (RoutingPoint rp in _favRoutingPoints)
                {
                    // Make sure that two favourites are not added with the same name.
                    if (!nameList.Contains(rp.Id.ToString()))
                        nameList.Add(rp.Id.ToString());
                }

                return nameList;
            }
            set
            {

                // Only points from the engine defaults are added, in the engine's order rather
                // than in the order of value. A point already flagged IsFavourite is skipped,
                // which also keeps an Id from entering twice. A null value throws at Contains.
                // UpdateFavourites later swaps these for the matching RouteOptions instances.
                _favRoutingPoints.Clear();
                foreach (RoutingPoint sysRp in EngineService.GetDefaultRoutingPoints().Routing)
                {
                    string id = sysRp.Id.ToString();
                    if (value.Contains(id) && !sysRp.IsFavourite)
                    {
                        sysRp.IsFavourite = true;
                        _favRoutingPoints.Add(sysRp);
                    }
                }
                NotifyPropertyChanged("FavouritesVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enabled].
        /// </summary>
        /// <value><c>true</c> if [enabled]; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get { return RoutingControlsEnabled; }
            set
            {
                // Both names are raised because Enabled reads RoutingControlsEnabled.
                RoutingControlsEnabled = value;
                radGvRouting.IsEnabled = RoutingControlsEnabled;
                radGvFavRouting.IsEnabled = RoutingControlsEnabled;
                NotifyPropertyChanged("Enabled");
                NotifyPropertyChanged("RoutingControlsEnabled");
            }
        }

        private string _selectedRpName;

        /// <summary>
        /// Gets or sets the routing-point's name which is selected in the routing options list.
        /// </summary>
        /// <value>The name of the selected rp.</value>
        public string SelectedRpName
        {
            get { return _selectedRpName; }
            set
            {
                if (_selectedRpName != value)
                {
                    _selectedRpName = value;
                    NotifyPropertyChanged("SelectedRpName");
                }
            }
        }

        private string _selectedRpHint;

        /// <summary>
        /// Gets or sets the routing-point's hint which is selected in the routing options list.
        /// </summary>
        /// <value>The name of the selected rp.</value>
        public string SelectedRpHint
        {
            get
            {
                // A hint of exactly six characters starting with "RP" or "CP" is shown as empty.
                // For example, "RP1234" shows nothing, while "RP12345" is shown.
                if (_selectedRpHint == null || ((_selectedRpHint.Length == 6 && (_selectedRpHint.StartsWith("RP") || _selectedRpHint.StartsWith("CP")))))
                    return string.Empty;
                return _selectedRpHint;
            }
            set
            {
                if (_selectedRpHint != value)
                {
                    _selectedRpHint = value;
                    NotifyPropertyChanged("SelectedRpHint");
                }
            }
        }

     private string _selectedRoutingOptions;

        /// <summary>
        /// Gets or sets the currently selecetd rp in the control.
        /// </summary>
        /// <value>The selected rp.</value>
        public string SelectedRoutingOptions
        {
            get { return _selectedRoutingOptions; }
            set
            {
                if (_selectedRoutingOptions != value)
                {
                    _selectedRoutingOptions = value;
                }
            }
        }

        /// <summary>
        /// Gets the route options displayed in the ucroutingpoints user control.
        /// </summary>
        /// <value>The route options.</value>
        public RoutingPoints RouteOptions { get; private set; }

        /// <summary>
        ///Gets a value indicating whether [routing controls enabled].
        /// </summary>
        /// <value><c>true</c> if [routing controls enabled]; otherwise, <c>false</c>.</value>
        public bool RoutingControlsEnabled { get; private set; }

        /// <summary>
        /// Names of the whole voyage and its legs shown in the leg selection.
        /// </summary>
        public ObservableCollection<string> LegNames { get; set; } = new ObservableCollection<string>();

        private string _currentLegDescription;

        public string CurrentLegDescription
        {
            get { return _currentLegDescription; }
            set { _currentLegDescription = value; this.NotifyPropertyChanged("CurrentLegDescription"); }
        }

        private int _selectedLegIndex;
        public int SelectedLegIndex
        {
            get { return _selectedLegIndex; }
            // Index 0 is the whole voyage and leg i is at i + 1.
            set { if (_selectedLegIndex != value) { _selectedLegIndex = value; this.NotifyPropertyChanged("SelectedLegIndex"); } }
        }
        #endregion

        // Fields...
        bool _isExpanded;
        VoyageLeg _selectedLeg;

        ObservableCollection<RoutingPoint> _favRoutingPoints;

        #region Default Routing Points Loading

        public enum DefaultRoutingPointsType
        {
            UserDefault,
            SystemDefault
        }


        /// <summary>
        /// Resets the routing points to default.
        /// </summary>
        /// <param name="defaultType">Type of the default.</param>
        public void ResetRoutingPointsToDefault( DefaultRoutingPointsType defaultType)
        {
           RoutingPoints gridRoutingPoints = new RoutingPoints();

            // In Bralalor defaultType is ignored and the rule flags are left as they are.
            if(ProjectConfiguration.IsBralalor)
            {
                // Get the <defaults> set from the calculation engine.
                gridRoutingPoints = EngineService.GetDefaultRoutingPoints().Copy();
            }
            else
             
            {
                switch (defaultType)
                {
                    case DefaultRoutingPointsType.UserDefault:
                        {
                            // If a <DefaultRoutingPoints> has previously been saved then this is used
                            // otherwise retrieve the <defaults> from the engine.				
                            gridRoutingPoints = AppDefaultsService.AppDefaults.RoutingPointDefaults.GetNonBralalorDefaultRouteOptions().Copy();
                            VoyageService.Voyage.UseAntipiracyRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy;
                            VoyageService.Voyage.UseEnvNavRefRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg;
                            NotifyPropertyChanged("IsDefaultAntipiracy");
                            NotifyPropertyChanged("IsDefaultEnvNavReg");
                        }
                        break;
                   
                    case DefaultRoutingPointsType.SystemDefault:
                        {
                            // Get the <defaults> set from the calculation engine.
                            gridRoutingPoints = EngineService.GetDefaultRoutingPoints().Copy();
                            VoyageService.Voyage.UseAntipiracyRouting = true;
                            VoyageService.Voyage.UseEnvNavRefRouting = true;
                            NotifyPropertyChanged("IsDefaultAntipiracy");
                            NotifyPropertyChanged("IsDefaultEnvNavReg");
                        }
                        break;
                }
            }

            RouteOptions = gridRoutingPoints;

            // Get the non favourite defaults and decorate them with the favourite flag.
            RouteOptions.ForEach(rp => rp.IsFavourite = VoyageService.Voyage.RoutingPoints.First(x => x.Id == rp.Id).IsFavourite);

            // The voyage and each engine leg get their own Copy(), so later leg edits do not land
            // in RouteOptions or in each other.
            VoyageService.Voyage.RoutingPoints = RouteOptions.Copy();

            // Set all legs to use voyage default routing points.
            foreach (var leg in VoyageService.Voyage)
            {
                if (leg is EngineVoyageLeg engineVoyageLeg)
                {
                    // Clearing the flag makes the leg follow voyage-level edits again and lets
                    // PerformUIUpdates re-enable the whole-voyage grid.
                    engineVoyageLeg.RoutingPointsModified = false;
                    engineVoyageLeg.RoutingPoints = RouteOptions.Copy();
                }
            }

            // This is set regardless of the voyage state; callers may disable the panel again
            // afterwards.
            Enabled = true;

            // Update the favourites displayed in the UI.
            UpdateFavourites();

            // The voyage is only invalidated and recalculation requested when it was calculated
            // and current.
            RefreshVoyage();
        }

        /// <summary>
        /// Sets the initial routing options to default.
        /// </summary>
        internal void SetInitialRoutingOptionsToDefault()
        {
            // Unlike ResetRoutingPointsToDefault, this keeps no favourite flags and does not
            // refresh the voyage. The rule flags come from the user defaults even in Bralalor.
            if (ProjectConfiguration.IsBralalor)
            {
                // Get the <defaults> set from the calculation engine.
                RouteOptions = EngineService.GetDefaultRoutingPoints().Copy();
            }
            else
            {
                RouteOptions = AppDefaultsService.AppDefaults.RoutingPointDefaults.GetNonBralalorDefaultRouteOptions().Copy();
            }

            VoyageService.Voyage.RoutingPoints = RouteOptions.Copy();

            // Set all legs to use voyage default routing points.
            foreach (var leg in VoyageService.Voyage)
            {
                if (leg is EngineVoyageLeg engineVoyageLeg)
                {
                    engineVoyageLeg.RoutingPointsModified = false;
                    engineVoyageLeg.RoutingPoints = RouteOptions.Copy();
                }
            }
            VoyageService.Voyage.UseAntipiracyRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy;
            VoyageService.Voyage.UseEnvNavRefRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg;

            BindControls();
        }
        #endregion

        #region Supporting Methods

        /// <summary>
        /// Binds the controls.
        /// </summary>
        private void BindControls()
        {
            if (RouteOptions != null)
            {
                radGvRouting.ItemsSource = RouteOptions.Routing;
            }

            // Setting IsChecked in code does not raise Click, so no recalculation starts here. The
            // notifications let the bold-if-not-default font update.
            AntipiracyCheckBox.IsChecked = VoyageService.Voyage.UseAntipiracyRouting;
            EnvNavRegCheckBox.IsChecked = VoyageService.Voyage.UseEnvNavRefRouting;
            NotifyPropertyChanged("IsDefaultAntipiracy");
            NotifyPropertyChanged("IsDefaultEnvNavReg");
        }

        #endregion

        #region To/From list controls

        /// <summary>
        /// Handles the Click event of the btnCategorized control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void BtnCategorizedClick(object sender, RoutedEventArgs e)
        {
            btnAlphabetical.IsChecked = false;
            if (radGvRouting.GroupDescriptors.Count > 0)
                radGvRouting.GroupDescriptors.Clear();
            // GroupType is added before GeoCat, so GeoCat groups nest inside GroupType groups. The
            // groups start collapsed, which matches _isExpanded.
            var descriptorgroupType = new GroupDescriptor { Member = "GroupType", SortDirection = System.ComponentModel.ListSortDirection.Ascending };
            radGvRouting.GroupDescriptors.Add(descriptorgroupType);

            var descriptorgeoCat = new GroupDescriptor { Member = "GeoCat", SortDirection = System.ComponentModel.ListSortDirection.Ascending };
            radGvRouting.GroupDescriptors.Add(descriptorgeoCat);
            radGvRouting.CollapseAllGroups();
            _isExpanded = false;

        }

        /// <summary>
        /// Handles the Click event of the btnAlphabetical control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void BtnAlphabeticalClick(object sender, RoutedEventArgs e)
        {
            btnCategorized.IsChecked = false;

            if (radGvRouting.GroupDescriptors.Count > 0)
                radGvRouting.GroupDescriptors.Clear();
            // Unchecking Alphabetical leaves the grid neither grouped nor sorted. IsChecked.Value
            // throws if the button is ever indeterminate.
            radGvRouting.SortDescriptors.Clear();

            if (btnAlphabetical.IsChecked.Value)
            {
                var descriptorCategoryFilter = new SortDescriptor { Member = "FilterName", SortDirection = System.ComponentModel.ListSortDirection.Ascending };

                radGvRouting.SortDescriptors.Add(descriptorCategoryFilter);
            }


        }


        private void ColumnVisible(object sender, RoutedEventArgs e)
        {
            // Tags 0 to 2 pick a column and any other tag does nothing. Convert.ToInt32 turns a
            // null Tag into 0.
            int tag = Convert.ToInt32(((RadMenuItem)sender).Tag);
            switch (tag)
            {
                case 0:
                    {
                        radGvRouting.Columns["FilterOnCategory"].IsVisible = true;
                        break;
                    }
                case 1:
                    {
                        radGvRouting.Columns["FilterOnGroupType"].IsVisible = true;
                        break;
                    }
                case 2:
                    {
                        radGvRouting.Columns["FilterOnDisplayCategory"].IsVisible = true;
                        break;
                    }

            }
        }

        /// <summary>
        /// Hides the filter column given by the menu item's tag.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void ColumnHidden(object sender, RoutedEventArgs e)
        {
            int tag = Convert.ToInt32(((RadMenuItem)sender).Tag);
            switch (tag)
            {
                case 0:
                    {
                        radGvRouting.Columns["FilterOnCategory"].IsVisible = false;
                        break;
                    }
                case 1:
                    {
                        radGvRouting.Columns["FilterOnGroupType"].IsVisible = false;
                        break;
                    }
                case 2:
                    {
                        radGvRouting.Columns["FilterOnDisplayCategory"].IsVisible = false;
                        break;
                    }

            }
        }
        #endregion

        private bool IsFavourite(RoutingPoint rp)
        {
            // An unknown point counts as a favourite, so the menu then offers Remove rather than
            // Add.
            if (RouteOptions == null)
                return true;

            RoutingPoint forThisValue = RouteOptions.FirstOrDefault(x => x.Id == rp.Id);

            if (forThisValue == null) return true;

            return forThisValue.IsFavourite;
        }

        /// <summary>
        /// Handles the Opened event of the routing grids' context menu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void RadContextMenuOpened(object sender, RoutedEventArgs e)
        {
            cmiAddtoFavourites.IsEnabled = false;
            cmiRemovefromFavourites.IsEnabled = false;

            // This is null when the click was not on a row, so the map-marker items are hidden.
            GridViewRow contextItem = ((RadContextMenu)sender).GetClickedElement<GridViewRow>();

            if (contextItem == null)
            {
                cmiExSep2.Visibility = Visibility.Collapsed;
                cmiShowMapMarker.Visibility = Visibility.Collapsed;
                cmiClearMapMarker.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The row's own flag or the RouteOptions entry with the same Id marks a favourite;
                // the row and that entry may be different instances.
                bool isFavourite = ((RoutingPoint)contextItem.Item).IsFavourite || IsFavourite((RoutingPoint)contextItem.Item);
                cmiAddtoFavourites.IsEnabled = !isFavourite;
                cmiRemovefromFavourites.IsEnabled = isFavourite;

                // Rows whose GroupType is "Control" get no map-marker items; a null GroupType
                // throws at Trim.
                if (((RoutingPoint)contextItem.Item).GroupType.Trim() != "Control")
                {
                    cmiExSep2.Visibility = Visibility.Visible;
                    cmiShowMapMarker.Visibility = Visibility.Visible;
                    cmiClearMapMarker.Visibility = Visibility.Visible;
                }
                else
                {
                    cmiExSep2.Visibility = Visibility.Collapsed;
                    cmiShowMapMarker.Visibility = Visibility.Collapsed;
                    cmiClearMapMarker.Visibility = Visibility.Collapsed;
                }
            }

            // Expand and collapse only apply to the categorized grouping.
            if (btnCategorized.IsChecked.Value)
            {
                cmiExSep1.Visibility = Visibility.Visible;
                cmiExpandAll.Visibility = Visibility.Visible;
                cmiCollapseAll.Visibility = Visibility.Visible;
            }
            else
            {
                cmiExSep1.Visibility = Visibility.Collapsed;
                cmiExpandAll.Visibility = Visibility.Collapsed;
                cmiCollapseAll.Visibility = Visibility.Collapsed;
            }

            cmiExpandAll.IsEnabled = !_isExpanded;
            cmiCollapseAll.IsEnabled = _isExpanded;
        }

        /// <summary>
        /// Items the click on context menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void RadContextMenuItemClick(object sender, RadRoutedEventArgs e)
        {
            RadContextMenu contextMenu = (RadContextMenu)sender;
            RadMenuItem menuItem = e.OriginalSource as RadMenuItem;
            GridViewRow contextItem = contextMenu.GetClickedElement<GridViewRow>();
            RoutingPoint rp = null;

            if (contextItem != null)
            {
                rp = ((RoutingPoint)contextItem.Item);
            }

            if (menuItem != null)
            {
                // Tags 0 and 1 are favourites, 10 to 12 are defaults, 21 and 22 are grouping, and
                // 31 and 32 are map markers; other tags are ignored.
                var index = Convert.ToInt32(menuItem.Tag);

                switch (index)
                {
                    case 0:
                        //Add to favourite list
                        if (rp == null)
                            return;

                        // If the right-clicked row is part of the selection, every selected row that is
                        // not yet a favourite is added; otherwise only the clicked row is added.
                        if (radGvRouting.SelectedItems.Count == 0)
                        {
                            rp.IsFavourite = true;
                            _favRoutingPoints.Add(rp);
                        }
                        else
                        {
                            bool included = radGvRouting.SelectedItems.Any(t => (RoutingPoint)t == rp);

                            if (included)
                            {
                                foreach (RoutingPoint r in radGvRouting.SelectedItems)
                                {
                                    if (_favRoutingPoints.Any(x => x.Id == r.Id))
                                        continue;

                                    r.IsFavourite = true;
                                    _favRoutingPoints.Add(r);
                                }
                            }
                            else
                            {
                                rp.IsFavourite = true;
                                _favRoutingPoints.Add(rp);
                            }
                        }

                        NotifyPropertyChanged("FavouritesVisible");
                        break;
                    case 1:
                        //Remove from favourite list
                        if (rp == null)
                            return;

                        if (radGvFavRouting.SelectedItems.Count == 0)
                        {
                            rp.IsFavourite = false;
                            _favRoutingPoints.Remove(rp);
                            NotifyPropertyChanged("FavouritesVisible");
                            return;
                        }

                        bool inSelection = radGvFavRouting.SelectedItems.Any(t => (RoutingPoint)t == rp);

                        if (inSelection)
                        {
                            // The selection is copied first because removing items from the
                            // favourites source can change radGvFavRouting.SelectedItems during
                            // the loop.
                            ObservableCollection<RoutingPoint> pointsToRemove = new ObservableCollection<RoutingPoint>();

                            foreach (RoutingPoint r in radGvFavRouting.SelectedItems)
                            {
                                pointsToRemove.Add(r);
                            }

                            foreach (RoutingPoint r in pointsToRemove)
                            {
                                r.IsFavourite = false;
                                _favRoutingPoints.Remove(r);
                            }
                        }
                        else
                        {
                            rp.IsFavourite = false;
                            _favRoutingPoints.Remove(rp);
                        }

                        NotifyPropertyChanged("FavouritesVisible");
                        break;

                    case 10:
                        //Save leg defaults
                        if (LegNamesComboBox.SelectedIndex == 0)
                        {
                            AppDefaultsService.AppDefaults.RoutingPointDefaults
                                .SetNonBralalorDefaultRouteOptions(VoyageService.Voyage.RoutingPoints.Copy());
                            AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy = VoyageService.Voyage.UseAntipiracyRouting;
                            AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg = VoyageService.Voyage.UseEnvNavRefRouting;
                        }
                        else
                        {
                            if (VoyageService.GetLegAtIndex(LegNamesComboBox.SelectedIndex - 1) is EngineVoyageLeg leg)
                            {
                                AppDefaultsService.AppDefaults.RoutingPointDefaults.SetNonBralalorDefaultRouteOptions(leg.RoutingPoints.Copy());
                                AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy = VoyageService.Voyage.UseAntipiracyRouting;
                                AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg = VoyageService.Voyage.UseEnvNavRefRouting;
                            }
                        }

                        ResetRoutingPointsToDefault(DefaultRoutingPointsType.UserDefault);
                        radGvRouting.ItemsSource = RouteOptions.Routing;
                        // Reset does not set the rule flags in Bralalor, so they are set here
                        // from the saved defaults as well.
                        VoyageService.Voyage.UseAntipiracyRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy;
                        VoyageService.Voyage.UseEnvNavRefRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg;
                        NotifyPropertyChanged("IsDefaultAntipiracy");
                        NotifyPropertyChanged("IsDefaultEnvNavReg");
                        break;

                    case 11:
                        //Reset to last user defaults
                        if (DialogResultsInYes(DefaultRoutingPointsType.UserDefault))
                        {
                            ResetRoutingPointsToDefault(DefaultRoutingPointsType.UserDefault);
                            radGvRouting.ItemsSource = RouteOptions.Routing;
                            VoyageService.Voyage.UseAntipiracyRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy;
                            VoyageService.Voyage.UseEnvNavRefRouting = AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg;
                            // Reset does not call BindControls, so the checkboxes are synced here.
                            AntipiracyCheckBox.IsChecked = VoyageService.Voyage.UseAntipiracyRouting;
                            EnvNavRegCheckBox.IsChecked = VoyageService.Voyage.UseEnvNavRefRouting;
                            NotifyPropertyChanged("IsDefaultAntipiracy");
                            NotifyPropertyChanged("IsDefaultEnvNavReg");
                            RefreshVoyage();
                        }
                        break;

                    case 12:
                        //Reset to system defaults
                        if (DialogResultsInYes(DefaultRoutingPointsType.SystemDefault))
                        {
                            ResetRoutingPointsToDefault(DefaultRoutingPointsType.SystemDefault);
                            radGvRouting.ItemsSource = RouteOptions.Routing;
                            // System defaults always switch both rules on.
                            VoyageService.Voyage.UseAntipiracyRouting = true;
                            VoyageService.Voyage.UseEnvNavRefRouting = true;
                            AntipiracyCheckBox.IsChecked = VoyageService.Voyage.UseAntipiracyRouting;
                            EnvNavRegCheckBox.IsChecked = VoyageService.Voyage.UseEnvNavRefRouting;
                            NotifyPropertyChanged("IsDefaultAntipiracy");
                            NotifyPropertyChanged("IsDefaultEnvNavReg");
                            RefreshVoyage();
                        }
                        break;


                    case 21: //Expand all
                        radGvRouting.ExpandAllGroups();
                        _isExpanded = true;
                        break;

                    case 22: //Collapse all
                        radGvRouting.CollapseAllGroups();
                        _isExpanded = false;
                        break;

                    case 31: //Add map marker
                        ShowRpMarkerOnMap(rp);
                        break;

                    case 32: //Clear map marker(s)
                        ClearRpMarkersOnMap();
                        break;
                }
            }
        }

        /// <summary>
        /// Maintain states of routing point markers on the map after a routing point value change
        /// </summary>
        /// <param name="gridRoutingPoint"></param>
        public void RouteOptionsChanged(RoutingPoint gridRoutingPoint)
        {
            // Only the point whose Id matches DisplayedRpMarkerId is re-sent to the map.
            if (gridRoutingPoint.Id == this.DisplayedRpMarkerId)
            {
                this.ShowRpMarkerOnMap(gridRoutingPoint);
            }
        }

        #region Routing Point Marker Control

        /// <summary>
        /// Markers build up until ClearRpMarkersOnMap; Contains decides whether a point is already
        /// listed.
        /// </summary>
        private List<RoutingPoint> _routingPointMarkers = new RoutingPoints();

        public void ShowRpMarkerOnMap(RoutingPoint routingPoint)
        {
            if (!this._routingPointMarkers.Contains(routingPoint))
            {
                this._routingPointMarkers.Add(routingPoint);
            }

            // The event is raised even when the point was already listed, and it always carries the
            // whole marker list.
            VoyageService.RaiseRoutingPointMarkerAdded(this._routingPointMarkers, routingPoint);
        }

        public void ClearRpMarkersOnMap()
        {
            this._routingPointMarkers.Clear();
            // An empty list with a null point tells listeners that all markers are gone.
            VoyageService.RaiseRoutingPointMarkerAdded(this._routingPointMarkers, null);
        }
        #endregion

        /// <summary>
        /// updates status bars to reflect selection
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void RadGvRoutingSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // update control's collection of selected ports and last port clicked
            if (radGvRouting.SelectedItems.Count > 0)
            {
                // The first selected item drives the status. Both grids write the same properties,
                // so the grid changed last wins.
                SelectedRpName = ((RoutingPoint)radGvRouting.SelectedItems[0]).Name;
                SelectedRpHint = ((RoutingPoint)radGvRouting.SelectedItems[0]).Hint;

            }
            else
            {
                SelectedRpName = String.Empty;
                SelectedRpHint = String.Empty;
            }
        }

        private void RadGvFavRoutingSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // update control's collection of selected ports and last port clicked
            if (radGvFavRouting.SelectedItems.Count > 0)
            {
                SelectedRpName = ((RoutingPoint)radGvFavRouting.SelectedItems[0]).Name;
                SelectedRpHint = ((RoutingPoint)radGvFavRouting.SelectedItems[0]).Hint;
            }
            else
            {
                SelectedRpName = String.Empty;
                SelectedRpHint = String.Empty;
            }
        }

        #region Routing Selection Events and Supporting Methods

        /// <summary>
        /// Exactly one of the two branches runs when a leg or the whole voyage is selected, and
        /// neither runs at index -1 with several legs. A one-leg voyage is handled as the whole
        /// voyage even when its leg is picked. e.Source must be a CheckBox whose DataContext is a
        /// RoutingPoint, or the cast throws.
        /// </summary>
        private void CopyVoyageRoutingPointsToLegs(RoutedEventArgs e)
        {
            //If a single leg within the voyage has been selected in combobox
            if (LegNamesComboBox.SelectedIndex >= 1 && VoyageService.Voyage.Count != 1 )
            {
                //Find changed routing point
                var modifiedRoutingPoint = (RoutingPoint)((CheckBox)e.Source).DataContext;
                if (modifiedRoutingPoint == null)
                    return;

                //Find routingpoints for selected leg.
                if (_selectedLeg is EngineVoyageLeg engineVoyageLeg)
                {
                    // The leg is flagged even when its set lacks the point. From then on
                    // voyage-level edits skip it and the whole-voyage grid stays disabled until a
                    // reset clears the flag.
                    engineVoyageLeg.RoutingPointsModified = true;
                    RoutingPoint legRoutingPoint = engineVoyageLeg.RoutingPoints.FirstOrDefault(x => x.Id == modifiedRoutingPoint.Id);
                    if (legRoutingPoint != null)
                    {
                        legRoutingPoint.Open = modifiedRoutingPoint.Open;
                    }
                }
            }

            //If voyage (rather than leg) has been modified and the voyage contains multiple legs then copy/sync  routing points across to all legs.
            if (LegNamesComboBox.SelectedIndex == 0 || VoyageService.Voyage.Count == 1 )
            {
                var modifiedRoutingPoint = (RoutingPoint)((CheckBox)e.Source).DataContext;
                if (modifiedRoutingPoint == null)
                    return;

                foreach (var leg in VoyageService.Voyage)
                {
                    if (leg is EngineVoyageLeg engineVoyageLeg)
                    {
                        // Legs with their own settings keep them. Voyage.RoutingPoints is rebuilt
                        // only from a leg whose set holds the point. With several legs this branch
                        // only runs while no engine leg is modified, since PerformUIUpdates
                        // disables the whole-voyage grid otherwise.
                        if (engineVoyageLeg.RoutingPointsModified == false)
                        {
                            RoutingPoint legRoutingPoint = engineVoyageLeg.RoutingPoints.FirstOrDefault(x => x.Id == modifiedRoutingPoint.Id);

                            if (legRoutingPoint != null)
                            {
                                legRoutingPoint.Open = modifiedRoutingPoint.Open;
                                VoyageService.Voyage.RoutingPoints = engineVoyageLeg.RoutingPoints.Copy();
                            }
                        }
                    }
                }
            }
            RefreshVoyage();
        }

        /// <summary>
        /// Checks whether the leg's routing points are open or closed the same way as the voyage's.
        /// </summary>

        private static bool LegHasSameRoutingPointValuesAsVoyage(EngineVoyageLeg selectedEngineLeg)
        {
            RoutingPoints voyageRouteOptions = VoyageService.Voyage.RoutingPoints;
            foreach (var rp in selectedEngineLeg.RoutingPoints)
            {
                var voyagesRp = voyageRouteOptions.FirstOrDefault(x => x.Id == rp.Id);
                if (voyagesRp != null && voyagesRp.Open != rp.Open)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Listen Voyage Changed Events
        /// </summary>
        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            switch (e.Reason)
            {
                // Voyage is filled from archive or is recalculated
                case VoyageChangeReason.VoyageContentChanged:
                case VoyageChangeReason.WeatherChanged:

                    // Only a calculated and current voyage enables the panel; WeatherChanged takes
                    // the same path as content changes.
                    if (VoyageService.Voyage.State != Voyage.VoyageState.CalculatedAndCurrent)
                    {
                        //Nothing to select after invalid state
                        LegNames.Clear();
                        Enabled = false;
                        ResetButton.IsEnabled = false;
                        return;
                    }

                    Enabled = true;
                    ResetButton.IsEnabled = true;

                    RebuildLegNames();

                    break;

                case VoyageChangeReason.NewCreated:
                    // The reset sets Enabled to true, so the disable below must come after it. In
                    // Bralalor the reset uses the engine defaults whatever type is passed.
                    ResetRoutingPointsToDefault(ProjectConfiguration.IsBralalor ? DefaultRoutingPointsType.SystemDefault : DefaultRoutingPointsType.UserDefault );

                    LegNames.Clear();  //Nothing to select after invalid state
                    Enabled = false;
                    ResetButton.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// After the change of routing options, refresh the calculation result.
        /// </summary>
        private void RefreshVoyage()
        {
            // The UI updates run even when nothing is recalculated.
            PerformUIUpdates();
            if (VoyageService.Voyage.State == Voyage.VoyageState.CalculatedAndCurrent)
            {
                VoyageService.Voyage.Invalidate();
                VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.RoutingPointsChanged));
            }
        }

        /// <summary>
        /// Listen selected leg changed
        /// </summary>

        private void VoyageService_SelectedLegHasChanged(object sender)
        {
            // The combo index is the service's leg index plus one, because entry 0 is the whole
            // voyage; for example, service leg 2 is combo entry 3.
            if (SelectedLegIndex != VoyageService.SelectedLegIndex+ 1)
            {
                SelectedLegIndex = VoyageService.SelectedLegIndex + 1;
                PerformUIUpdates();
                BindControls();
            }
        }

        /// <summary>
        /// Rebuilds the leg names.
        /// </summary>
        private void RebuildLegNames()
        {
            //Keep old selection
            var oldIndex = SelectedLegIndex;

            //Prevent selecton events
            LegNamesComboBox.SelectionChanged -= LegNamesComboBox_SelectionChanged;

            // Update leg names combobox.
            LegNames.Clear();
            LegNames.Add("Apply to whole voyage");
            foreach (VoyageLeg leg in VoyageService.Voyage)
            {
                // Set the text that will be displayed in the combo and make it the selected item.
                string legDisplayName = leg.FromPort.Name + " - " + leg.ToPort.Name;
                if (leg is LookupVoyageLeg)
                {
                    legDisplayName = "[Requested Leg] " + legDisplayName;
                }
                LegNames.Add(legDisplayName);
            }

            //Reset selection
            if (SelectedLegIndex != oldIndex)
            {
                SelectedLegIndex = oldIndex;
            }
           
            //Reactivate selection events
            LegNamesComboBox.SelectionChanged += LegNamesComboBox_SelectionChanged;
        }

        /// <summary>
        /// Synchronizes the leg-level route settings with the rest of the control
        /// </summary>
        private void LegNamesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 or 0 means the whole voyage. The UI is only rebuilt when a leg was
            // selected, and SelectedLeg is cleared last.
            if (LegNamesComboBox.SelectedIndex == -1 || LegNamesComboBox.SelectedIndex == 0)
            {
                if (VoyageService.SelectedLeg != null)
                {
                    PerformUIUpdates();
                    BindControls();
                    VoyageService.SelectedLeg = null;
                }
                return;
            }

            var selectedLeg = VoyageService.GetLegAtIndex(LegNamesComboBox.SelectedIndex - 1);
            bool somethingChanged = false;
            //Check session mediated selection events
            if (VoyageService.SelectedLeg != null && VoyageService.SelectedLeg.Count == selectedLeg.Count)
            {
                for (int i = 0; i < VoyageService.SelectedLeg.FullWaypoints.Count; i++)
                {
                    if (VoyageService.SelectedLeg.FullWaypoints[i].Name != selectedLeg.FullWaypoints[i].Name)
                    {
                        somethingChanged = true;
                        break;
                    }
                }
            }
            else
            {
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                PerformUIUpdates();
                BindControls();
                VoyageService.SelectedLeg = VoyageService.GetLegAtIndex(LegNamesComboBox.SelectedIndex -1 );
            }
        }

        private bool AllLegsAreLookupLegs()
        {
            // An empty voyage also returns true.
            return VoyageService.Voyage.All(leg => leg is LookupVoyageLeg);
        }

        /// <summary>
        /// Performs UI element updates after the leg selection change.
        /// </summary>
        private void PerformUIUpdates()
        {
            // The message is hidden first and shown again only when the whole-voyage grid is
            // locked by modified legs.
            tbRoutingPointsDisabledMessage.Visibility = Visibility.Collapsed;
            ResetButton.IsEnabled = true;

            switch (LegNamesComboBox.SelectedIndex)
            {
                case -1:
                    return;
                case 0:
                    _selectedLeg = null;
                    RouteOptions = VoyageService.Voyage.RoutingPoints;
                    if (AllLegsAreLookupLegs())
                    {
                        Enabled = false;
                        ResetButton.IsEnabled = false;
                    }
                    else
                    {
                        bool anyLegIsEngineVoyageLegWithRoutingPointsModified = false;

                        if (VoyageService.Voyage.ToArray().Length > 1)
                        {
                            foreach (var leg in VoyageService.Voyage)
                            {
                                if (leg is EngineVoyageLeg engineVoyageLeg && engineVoyageLeg.RoutingPointsModified)
                                {
                                    anyLegIsEngineVoyageLegWithRoutingPointsModified = true;
                                    break;
                                }
                            }
                        }
                        // The whole-voyage grid is locked once any engine leg has its own
                        // settings, because voyage-level edits would no longer reach that leg. A
                        // one-leg voyage is never locked here.
                        Enabled = !anyLegIsEngineVoyageLegWithRoutingPointsModified;
                    }

                    UpdateFavourites();
                    if (!Enabled && AllLegsAreLookupLegs() == false)
                    {
                        tbRoutingPointsDisabledMessage.Visibility = Visibility.Visible;
                    }
                    break;
                default:
                    _selectedLeg = VoyageService.GetLegAtIndex(LegNamesComboBox.SelectedIndex - 1);
                    var engineVoyageLegSelected = _selectedLeg as EngineVoyageLeg;
                    if (engineVoyageLegSelected == null)
                    {
                        // Lookup legs cannot be edited, but reset stays available unless every leg
                        // is a lookup leg.
                        Enabled = false;
                        ResetButton.IsEnabled = !AllLegsAreLookupLegs();
                    }
                    else
                    {
                        // This is the leg's own set, not a copy, so grid edits write straight into
                        // the leg.
                        RouteOptions = engineVoyageLegSelected.RoutingPoints;
                        Enabled = true;
                    }

                    UpdateFavourites();
                    break;
            }
        }

        #endregion

        #region general supporting functions

        /// <summary>
        /// Replaces the favourites by the matching routing points of the current route options
        /// and flags those as favourites.
        /// </summary>
        private void UpdateFavourites()
        {
            if (RouteOptions == null)
                return;

            // Each favourite is replaced by the RouteOptions instance with the same Id, so both
            // grids hold one object and an Open toggle shows in both. Favourites with no match
            // keep their old instance. Assigning by index keeps Count unchanged, so the loop
            // bounds stay valid.
            for (int i = 0; i < _favRoutingPoints.Count; i++)
            {
                RoutingPoint routingPoint = RouteOptions.FirstOrDefault(x => x.Id == _favRoutingPoints[i].Id);

                if (routingPoint != null)
                {
                    _favRoutingPoints[i] = routingPoint;
                    routingPoint.IsFavourite = true;
                }
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // In Bralalor, ResetRoutingPointsToDefault uses the engine defaults even though
            // UserDefault is passed here.
            if (DialogResultsInYes(DefaultRoutingPointsType.UserDefault))
            {
                HandleResetButtonClick();
            }
        }

        private bool DialogResultsInYes(DefaultRoutingPointsType defaultType )
        {
            string messageString;
            switch (defaultType)
            {
                case DefaultRoutingPointsType.UserDefault:
                    messageString = "Reset routing points to user defaults for all legs?";
                    break;
                case DefaultRoutingPointsType.SystemDefault:
                    messageString = "Reset routing points to system defaults for all legs?";
                    break;
                default:
                    messageString = "Reset routing points to default for all legs?";
                    break;
            }

            // Yes is the default button; only Yes returns true.
            return MessageBox.Show(messageString, "Reset routing points", MessageBoxButton.YesNo,
                                         MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        private void HandleResetButtonClick()
        {
            // The whole voyage is selected before the reset, so the PerformUIUpdates calls inside
            // it take the whole-voyage path. That path sees the cleared RoutingPointsModified
            // flags and re-enables the grid.
            LegNamesComboBox.SelectedIndex = 0;
            ResetRoutingPointsToDefault( DefaultRoutingPointsType.UserDefault);
            BindControls();
        }
        #endregion

        /// <summary>
        /// Copies the changed routing point to the legs and updates the matching favourite.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The legs are updated before the other grid is synced.
            CopyVoyageRoutingPointsToLegs(e);

            // _favRoutingPoints is only null in design mode.
            if (_favRoutingPoints != null)
            {
                UpdateFavouriteRoutingPointAndNormalRoutingPointUiStatesToMatch(e, RoutingPointStateChangeType.NonFavourite);
            }
        }

        /// <summary>
        /// This is same as CheckBox_Click except the Data to update comes from a particular
        /// cell in the FavList object instead of the radGvRouting object which is controlled 
        /// by the checkbox mentioned above
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBoxFav_Click(object sender, RoutedEventArgs e)
        {

            CopyVoyageRoutingPointsToLegs(e);
            UpdateFavouriteRoutingPointAndNormalRoutingPointUiStatesToMatch(e, RoutingPointStateChangeType.Favourite);
        }

        private enum RoutingPointStateChangeType
        {
            Favourite,
            NonFavourite
        }

        /// <summary>
        /// A change in the favourites grid is copied to the main grid, and a change in the main
        /// grid is copied to the favourites. The main grid's ItemsSource must be an
        /// IEnumerable&lt;RoutingPoint&gt;.
        /// </summary>
        private void UpdateFavouriteRoutingPointAndNormalRoutingPointUiStatesToMatch(RoutedEventArgs e, RoutingPointStateChangeType changeType)
        {
            //Find changed routing point
            var modifiedRoutingPoint = (RoutingPoint)((CheckBox)e.Source).DataContext;
            if (modifiedRoutingPoint == null)
                return;

            //Upddate other gridview state
            RoutingPoint otherStateFavouritePoint =
                changeType == RoutingPointStateChangeType.Favourite ?
                (radGvRouting.ItemsSource as IEnumerable<RoutingPoint>).FirstOrDefault(x => x.Id == modifiedRoutingPoint.Id) :
                _favRoutingPoints.FirstOrDefault(rp => rp.Id == modifiedRoutingPoint.Id);

            if (otherStateFavouritePoint != null)
            {
                otherStateFavouritePoint.Open = modifiedRoutingPoint.Open;
            }
        }

        /// <summary>
        /// Handles the Click event of the AntipiracyCheckBox and EnvNavRegCheckBox control.
        /// sets a property in voyage to ensure those variables to get carried over to calculation engine
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void AntipiracyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state counts as off.
            VoyageService.Voyage.UseAntipiracyRouting = AntipiracyCheckBox.IsChecked.HasValue && AntipiracyCheckBox.IsChecked.Value == true;
            RefreshVoyage();
            NotifyPropertyChanged("IsDefaultAntipiracy");
            NotifyPropertyChanged("IsDefaultEnvNavReg");
        }

        private void EnvNavRegCheckBox_Click(object sender, RoutedEventArgs e)
        {
            VoyageService.Voyage.UseEnvNavRefRouting = EnvNavRegCheckBox.IsChecked.HasValue && EnvNavRegCheckBox.IsChecked.Value == true;
            RefreshVoyage();
            NotifyPropertyChanged("IsDefaultAntipiracy");
            NotifyPropertyChanged("IsDefaultEnvNavReg");
        }

        /// <summary>
        /// Gets the antipiracy font weight: bold when it differs from the default.
        /// </summary>
        /// <value>The antipiracy font weight.</value>
	    public FontWeight IsDefaultAntipiracy
	    {
	        get
	        {
                // && binds tighter than ?:, so a value equal to the default gives Normal and
                // anything else gives Bold. A null IsChecked also gives Bold. With a default of
                // true and an unchecked box the result is Bold.
                return AntipiracyCheckBox.IsChecked.HasValue && AntipiracyCheckBox.IsChecked.Value == AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultAntipiracy ? 
                        FontWeights.Normal : FontWeights.Bold;
	        }
	    }

        public FontWeight IsDefaultEnvNavReg
        {
            get
            {
                return EnvNavRegCheckBox.IsChecked.HasValue && EnvNavRegCheckBox.IsChecked.Value == AppDefaultsService.AppDefaults.RoutingPointDefaults.DefaultEnvNavReg ? 
                        FontWeights.Normal : FontWeights.Bold;
            }
        }
    }
}
