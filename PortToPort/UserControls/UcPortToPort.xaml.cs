/*
 * Code-behind for a WPF user control that serves as its own binding source. It sets DataContext to
 * itself and raises INotifyPropertyChanged by hand. It exposes relay commands for map zoom, the
 * About and Options dialogs, the PDF report and route export. Boolean properties pass through to
 * the map control's layer flags, the engine's voyage scanning options and the docking panes'
 * hidden state. The scan toggles write the engine option, update the waypoints grid, then
 * recalculate the voyage and announce the change. ProjectConfiguration.IsBralalor switches several
 * visibility properties, whether panes can be closed, and whether the Voyage Duration pane is
 * saved with the layout. EngineOpen loads the port lists, and the docking layout can be saved as
 * XML and loaded back from a stream.
 */
using Zalvedor.Core.Geo;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DALRIVIO.Navvie;
using Telerik.Windows.Controls.Docking;
using System.IO;
using Telerik.Windows.Controls;
using PortToPort.Classes;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using PortToPort.Services;
using PortToPort.Forms;
using PortToPort.Model;

namespace PortToPort.UserControls
{
    public partial class UcPortToPort : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Port list fetched in EngineOpen and handed to the voyage builder.
        /// </summary>
        Ports _ports;
        /// <summary>
        /// Backing field for UpdateMessage, whose setter raises the change notification.
        /// </summary>
        private string _updateMessage;

        public UcPortToPort()
        {
            // Bindings in the XAML resolve against this control's own properties. Because this is
            // set before InitializeComponent, bindings created there see this control straight
            // away.
            DataContext = this;

            // Commands and the theme are only set up outside the designer. In design mode the
            // command properties stay null, so bound buttons get no command there.
            if (!UtilsCode.IsInDesignMode)
            {
                ZoomMapInCommand = new RelayCommand(ZoomMapInAction, CanZoomMapIn);
                ZoomMapOutCommand = new RelayCommand(ZoomMapOutAction, CanZoomMapOut);
                ZoomMapToWorldCommand = new RelayCommand(ZoomMapToWorldAction, CanZoomMapToWorld);
                ZoomMapToRouteCommand = new RelayCommand(ZoomMapToRouteAction, CanZoomMapToRoute);
                AboutButtonClickedCommand = new RelayCommand(AboutButtonClickedAction, CanClickAboutButton);
                ReportButtonClickedCommand = new RelayCommand(ReportButtonClickedAction, CanClickReportButton);
                OptionsButtonClickedCommand = new RelayCommand(OptionsButtonClickedAction, CanClickOptionsButton);
                ExportRouteButtonClickedCommand = new RelayCommand(ExportRouteButtonClickedAction, CanClickExportRouteButton);
                // The application theme is set before InitializeComponent, so the Telerik controls
                // created from the XAML are built under it.
                Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.Windows7Theme();
            }

            // This creates the named elements (ucMapControl, the DocPane panes, VoyageBuilder).
            // Every statement below that touches them must come after it.
            InitializeComponent();

            if (ProjectConfiguration.IsBralalor)
            {
                StopVoyageDurationPaneFromBeingSavedToDefaultLayout();
            }

            // Enter, move and leave all call SetMousePosition, so the position readout is
            // refreshed on each of these events.
            ucMapControl.DrawControl.MouseMove += ChartControl_MouseMove;
            ucMapControl.DrawControl.MouseLeave += ChartControl_MouseLeave;
            ucMapControl.DrawControl.MouseEnter += ChartControl_MouseEnter;
        }
        /// <summary>
        /// Plain auto-property. Its change notification is raised by SetMousePosition, not by the
        /// setter.
        /// </summary>
        public string MousePosition { get; set; } = "";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private void StopVoyageDurationPaneFromBeingSavedToDefaultLayout()
        {
            // Only reached when IsBralalor is true, so this always excludes the pane. The saved
            // layout then never contains the Voyage Duration pane.
            Telerik.Windows.Controls.RadDocking.SetExcludedFromLayoutSave(DocPaneVoyageDuration, ProjectConfiguration.IsBralalor);
        }
        private void ChartControl_MouseEnter(object sender, MouseEventArgs e)
        {
            SetMousePosition(e);
        }

        private void ChartControl_MouseLeave(object sender, MouseEventArgs e)
        {
            SetMousePosition(e);
        }

        private void ChartControl_MouseMove(object sender, MouseEventArgs e)
        {
            SetMousePosition(e);
        }
        private void SetMousePosition(MouseEventArgs e)
        {

            SPoint mousePos;

            // The pointer position, taken relative to DrawControl, is converted to a geographic
            // point. When the conversion fails, the readout becomes "Off Map" instead of
            // coordinates.
            if (ucMapControl.DrawControl.TryGetGeographicPoint(e.GetPosition(ucMapControl.DrawControl).X, e.GetPosition(ucMapControl.DrawControl).Y, out mousePos))
            {
                MousePosition = AsciiPositionService.GetLatAndLonAsciiText(mousePos.GeodeticLatDegs, mousePos.LonDegs);
            }
            else
            {
                MousePosition = "Off Map";
            }

            // Raised in both branches, so the bound text updates whether or not the point lay on
            // the chart.
            NotifyPropertyChanged("MousePosition");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!UtilsCode.IsInDesignMode)
            {
                // Gives the voyage builder's port list the same application theme, once the
                // control has loaded and outside the designer.
                Telerik.Windows.Controls.StyleManager.SetTheme(VoyageBuilder.lbPorts, Telerik.Windows.Controls.StyleManager.ApplicationTheme);
            }
        }

        /// <summary>
        /// Runs a nested dispatcher loop until pending work queued above Background priority has
        /// been processed. The queued ExitFrame stops the loop.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, below input and render work, so those
            // queued items run before the frame is told to stop.
            DispatcherOperation exitOp = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            // Blocks here, pumping messages, until the frame's Continue becomes false.
            Dispatcher.PushFrame(frame);
            if (exitOp.Status != DispatcherOperationStatus.Completed)
            {
                // If the queued exit did not run, it is aborted so it cannot fire later against a
                // frame that has already ended.
                exitOp.Abort();
            }
        }
        /// <summary>
        /// Ends the nested loop pushed by DoEvents by clearing Continue on the frame passed as
        /// state.
        /// </summary>
        private static object ExitFrame(object state)
        {
            (state as DispatcherFrame).Continue = false;
            return null;
        }

        /// <summary>
        /// One static delegate instance is reused by every DoEvents call.
        /// </summary>
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        #region Bralalor visibility
        /// <summary>
        /// At runtime this is Visible only when IsBralalor is true. In the designer it is always
        /// Visible so the element can be laid out.
        /// </summary>
        public Visibility BralalorVisibility
        {
            get
            {
                if (!UtilsCode.IsInDesignMode)
                {
                    if (!ProjectConfiguration.IsBralalor)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion
        #region Desktop visibility
        /// <summary>
        /// The runtime inverse of BralalorVisibility: Visible only when IsBralalor is false. It is
        /// also Visible in the designer.
        /// </summary>
        public Visibility DesktopVisibility
        {
            get
            {
                if (!UtilsCode.IsInDesignMode)
                {
                    if (!ProjectConfiguration.IsBralalor)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion
        #region IsBralalor
        /// <summary>
        /// Read-only pass-through to the configuration flag. No PropertyChanged is raised for it.
        /// </summary>
        public bool IsBralalor
        {
            get
            {
                return ProjectConfiguration.IsBralalor;
            }
        }
        #endregion
        #region CanUserCloseUiPane
        /// <summary>
        /// Bound to CanUserClose on every pane, so Bralalor users cannot close any panel.
        /// </summary>
        public bool CanUserCloseUiPane
        {
            get
            {
                // True when IsBralalor is false, false when it is true.
                if (!ProjectConfiguration.IsBralalor)
                {
                    return true; // Can Do Everything
                }
                return false;
            }
        }
        #endregion
        #region OptionsVisibility
        /// <summary>
        /// Collapsed when IsBralalor is true. Unlike the two visibility properties above, there is
        /// no design-mode case here, so the designer follows the configuration too.
        /// </summary>
        public Visibility OptionsVisibility
        {
            get
            {
                if(ProjectConfiguration.IsBralalor)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        #endregion


        #region  ZoomMapToWorld
        public RelayCommand ZoomMapToWorldCommand { get; private set; }
        /// <summary>
        /// Always enabled; ZoomMapToWorldAction zooms the map out to the whole world.
        /// </summary>
        public bool CanZoomMapToWorld(object parameter)
        {
            return true;
        }

        public void ZoomMapToWorldAction(object parameter)
        {
            ucMapControl.ZoomWorld();
        }
        #endregion
        #region ZoomMapIn
        public RelayCommand ZoomMapInCommand { get; private set; }
        /// <summary>
        /// Always enabled; ZoomMapInAction zooms the map in one step.
        /// </summary>
        public bool CanZoomMapIn(object parameter)
        {
            return true;
        }

        public void ZoomMapInAction(object parameter)
        {
            ucMapControl.ZoomIn();
        }
        #endregion
        #region ZoomMapOut
        public RelayCommand ZoomMapOutCommand { get; private set; }
        /// <summary>
        /// Always enabled; ZoomMapOutAction zooms the map out one step.
        /// </summary>
        public bool CanZoomMapOut(object parameter)
        {
            return true;
        }

        public void ZoomMapOutAction(object parameter)
        {
            ucMapControl.ZoomOut();
        }
        #endregion
        #region ZoomMapToRoute
        public RelayCommand ZoomMapToRouteCommand { get; private set; }
        public bool CanZoomMapToRoute(object parameter)
        {
            // Enabled only for a voyage that needs no recalculation and has a positive distance. A
            // voyage with distance 0 leaves the command disabled. VoyageService.Voyage is read
            // with no null check.
            return !VoyageService.Voyage.RecalculationRequired && VoyageService.Voyage.Distance > 0;

        }

        public void ZoomMapToRouteAction(object parameter)
        {
            ucMapControl.ZoomToRoute();
        }
        #endregion
        #region DockSite
        /// <summary>
        /// Each Docked property is the inverse of its pane's IsHidden. Setting it shows or hides
        /// the pane and raises its own name. When the user closes a pane, DockSite_Close raises the
        /// same names again.
        /// </summary>
        public bool RoutingPointsDocked
        {
            get { return !DocPaneRouting.IsHidden; }
            set
            {
                DocPaneRouting.IsHidden = (!value);
                NotifyPropertyChanged("RoutingPointsDocked");
            }
        }
        public bool PortsDocked
        {
            get { return !DocPanePorts.IsHidden; }
            set
            {
                DocPanePorts.IsHidden = (!value);
                NotifyPropertyChanged("PortsDocked");
            }
        }
        public bool VoyageDocked
        {
            get { return !DocPaneVoyage.IsHidden; }
            set
            {
                DocPaneVoyage.IsHidden = (!value);
                NotifyPropertyChanged("VoyageDocked");
            }
        }
        public bool SecaDocked
        {
            get { return !DocPaneSECAMileages.IsHidden; }
            set
            {
                DocPaneSECAMileages.IsHidden = (!value);
                NotifyPropertyChanged("SecaDocked");
            }
        }
        public bool DurationDocked
        {
            get { return !DocPaneVoyageDuration.IsHidden; }
            set
            {
                DocPaneVoyageDuration.IsHidden = (!value);
                NotifyPropertyChanged("DurationDocked");
            }
        }
        public bool WaypointsDocked
        {
            get { return !DocPaneWaypoints.IsHidden; }
            set
            {
                DocPaneWaypoints.IsHidden = (!value);
                NotifyPropertyChanged("WaypointsDocked");
            }
        }
        /// <summary>
        /// This setter raises no notification, and DockSite_Close has no case for this pane.
        /// </summary>
        public bool VoyageBuilderDocked
        {
            get { return !DocPaneRouteBuilder.IsHidden; }
            set { DocPaneRouteBuilder.IsHidden = (!value); }
        }
        public bool TextRouteDocked
        {
            // DocPaneTextRoute is null-checked. With no such pane, the getter returns false and
            // the setter does nothing, not even the notification.
            get { return DocPaneTextRoute != null && !DocPaneTextRoute.IsHidden; }
            set
            {
                if (DocPaneTextRoute != null)
                {
                    DocPaneTextRoute.IsHidden = (!value);
                    NotifyPropertyChanged("TextRouteDocked");
                }
            }
        }
        #endregion
        #region ZoomToRoute
        /// <summary>
        /// Stores the auto-zoom flag on the map control. Turning it on also zooms to the current
        /// route at once, if CanZoomMapToRoute allows, instead of waiting for the next voyage
        /// change. Turning it off leaves the view as it is.
        /// </summary>
        public bool ZoomToRoute
        {
            get { return ucMapControl.ZoomToRouteWhenVoyageChanges; }
            set
            {
                ucMapControl.ZoomToRouteWhenVoyageChanges = value;
                if (value)
                {
                    if(CanZoomMapToRoute(null))
                    {
                        ZoomMapToRouteAction(null);
                    }
                }
                NotifyPropertyChanged("ZoomToRoute");

            }
        }
        #endregion
        #region AboutButtonClicked
        public RelayCommand AboutButtonClickedCommand { get; private set; }
        public bool CanClickAboutButton(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Shows the About window modally. It is owned by the window that holds this control,
        /// centred on it, and uses the main window's icon.
        /// </summary>
        public void AboutButtonClickedAction(object parameter)
        {
            var w = new AboutPortToPort
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Icon = System.Windows.Application.Current.MainWindow.Icon
            };
            w.ShowDialog();
        }
        #endregion
        #region ShowLoadlines
        /// <summary>
        /// ShowLoadlines and the Show properties below that read ucMapControl only pass the flag
        /// through to the map control and raise their own name.
        /// </summary>
        public bool ShowLoadlines
        {
            get
            {
                return ucMapControl.ShowLoadlines;
            }
            set
            {
                ucMapControl.ShowLoadlines = value;
                NotifyPropertyChanged("ShowLoadlines");
            }
        }
        #endregion
        #region ShowSeca
        public bool ShowSeca
        {
            get
            {
                return ucMapControl.ShowSeca;
            }
            set
            {
                ucMapControl.ShowSeca = value;
                NotifyPropertyChanged("ShowSeca");
            }
        }
        #endregion
        #region ShowPiracy
        public bool ShowPiracy
        {
            get { return ucMapControl.ShowPiracy; }
            set
            {
                ucMapControl.ShowPiracy = value;
                NotifyPropertyChanged("ShowPiracy");
            }
        }
        #endregion
        #region ShowMarpol
        public bool ShowMarpol
        {
            get
            {
                return ucMapControl.ShowMarpol;
            }
            set
            {
                ucMapControl.ShowMarpol = value;
                NotifyPropertyChanged("ShowMarpol");
            }
        }
        #endregion
        #region ShowTss
        public bool ShowTss
        {
            get
            {
                return ucMapControl.ShowTSS;
            }
            set
            {
                ucMapControl.ShowTSS = value;
                NotifyPropertyChanged("ShowTss");
            }
        }
        #endregion
        #region ShowAsl

        public bool ShowAsl
        {
            get { return ucMapControl.ShowASL; }
            set
            {
                ucMapControl.ShowASL = value;
                NotifyPropertyChanged("ShowAsl");
            }
        }
        #endregion
        #region ShowFairways
        /// <summary>
        /// Plain auto-property. In this control it is only stored and raises no notification;
        /// ShowDangerToNav below works the same way.
        /// </summary>
        public bool ShowFairways { get; set; }
        #endregion
        #region ShowDangerToNav
        public bool ShowDangerToNav { get; set; }
        #endregion
        #region ScanEca
        /// <summary>
        /// The engine option is written first, so the recalculation in UpdateVoyageScan uses the
        /// new setting. The waypoints grid is told the new value, and the notification is raised
        /// last. The other scan toggles follow the same order.
        /// </summary>
        public bool ScanEca
        {
            get { return EngineService.VoyageOptions.EnableEcaScanning; }
            set
            {
                EngineService.VoyageOptions.EnableEcaScanning = value;
                ucLegWaypointsGrid.ScanningEca = value;
                UpdateVoyageScan();
                NotifyPropertyChanged("ScanEca");
            }
        }
        #endregion
        #region ScanLoadlines
        public bool ScanLoadlines
        {
            get { return EngineService.VoyageOptions.EnableLoadLineZoneScanning; }
            set
            {
                EngineService.VoyageOptions.EnableLoadLineZoneScanning = value;
                ucLegWaypointsGrid.ScanningLoadlines = value;
                UpdateVoyageScan();
                NotifyPropertyChanged("ScanLoadlines");
            }
        }
        #endregion
        #region ScanPiracy
        public bool ScanPiracy
        {
            get { return EngineService.VoyageOptions.EnableAntipiracyScanning; }
            set
            {
                EngineService.VoyageOptions.EnableAntipiracyScanning = value;
                ucLegWaypointsGrid.ScanningPiracyZones = value;
                UpdateVoyageScan();
                NotifyPropertyChanged("ScanPiracy");
            }
        }
        #endregion
        #region ScanMarpol
        public bool ScanMarpol
        {
            get
            {
                return EngineService.VoyageOptions.EnableMarpolScanning;
            }
            set
            {
                EngineService.VoyageOptions.EnableMarpolScanning = value;
                ucLegWaypointsGrid.ScanningMarpolZones = value;
                UpdateVoyageScan();
                NotifyPropertyChanged("ScanMarpol");
            }
        }
        #endregion
        #region ScanShipReportingAreas
        /// <summary>
        /// Unlike the other scan toggles, this one does not update a flag on the waypoints grid.
        /// </summary>
        public bool ScanShipReportingAreas
        {
            get
            {
                return EngineService.VoyageOptions.EnableShipReportingAreaScanning;
            }
            set
            {
                EngineService.VoyageOptions.EnableShipReportingAreaScanning = value;
                UpdateVoyageScan();
                NotifyPropertyChanged("ScanShipReportingAreas");
            }
        }
        #endregion
        /// <summary>
        /// Recalculates only when a voyage exists and the voyage builder holds more than one port.
        /// With Ports null, the ?. comparison is false, so nothing runs. With one port nothing
        /// runs; with two or more the voyage is recalculated and listeners get a Calculated change
        /// notice.
        /// </summary>
        private void UpdateVoyageScan()
        {
            if (VoyageService.Voyage != null)
            {
                if (VoyageBuilder.Ports?.Count > 1)
                {
                    VoyageService.Voyage.Calculate();
                    VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.Calculated));
                }
            }
        }
        #region ShowDevelopmentAreas
        /// <summary>
        /// Plain auto-property, only stored here and raising no notification; ShowRestrictedAreas
        /// below works the same way.
        /// </summary>
        public bool ShowDevelopmentAreas { get; set; }
        #endregion
        #region ShowRestrictedAreas
        public bool ShowRestrictedAreas { get; set; }
        #endregion
        #region ShowAtba
        public bool ShowAtba
        {
            get
            {
                return ucMapControl.ShowATBA;
            }
            set
            {
                ucMapControl.ShowATBA = value;
                NotifyPropertyChanged("ShowAtba");
            }
        }

        #endregion
        #region ShowPssa
        public bool ShowPssa
        {
            get { return ucMapControl.ShowPSSA; }
            set
            {
                ucMapControl.ShowPSSA = value;
                NotifyPropertyChanged("ShowPssa");
            }
        }
        #endregion
        #region ShowRecommendedRoutes
        /// <summary>
        /// Plain auto-property, only stored here and raising no notification.
        /// </summary>
        public bool ShowRecommendedRoutes { get; set; }

        #endregion
        #region ShowShipRep
        public bool ShowShipRep
        {
            get
            {
                return ucMapControl.ShowShipRep;
            }
            set
            {
                ucMapControl.ShowShipRep = value;
                NotifyPropertyChanged("ShowShipRep");
            }
        }

        #endregion
        #region ReportButtonClicked
        public RelayCommand ReportButtonClickedCommand { get; private set; }
        public bool CanClickReportButton(object parameter)
        {
            // A report needs at least two ports in the voyage. With 0 or 1 port the button is
            // disabled.
            return VoyageService.Voyage.Ports.Count >= 2;
        }

        public void ReportButtonClickedAction(object parameter)
        {
            // The report is generated from the map control passed in.
            PdfReportService.GenerateVoyageReport(ucMapControl);
        }
        #endregion
        #region ExportRouteButtonClicked
        public RelayCommand ExportRouteButtonClickedCommand { get; private set; }
        public bool CanClickExportRouteButton(object parameter)
        {
            // Same rule as the report: fewer than two voyage ports disables export.
            return VoyageService.Voyage.Ports.Count >= 2;
        }

        public void ExportRouteButtonClickedAction(object parameter)
        {
            RouteExportService.ExportRoute();
        }
        #endregion
        #region OptionsButtonClicked
        public RelayCommand OptionsButtonClickedCommand { get; private set; }
        public bool CanClickOptionsButton(object parameter)
        {
            return true;
        }

        public void OptionsButtonClickedAction(object parameter)
        {
            // Shows the options window modally, with the same owner, centring and icon as the
            // About window.
            var w = new ApplicationOptions
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Icon = System.Windows.Application.Current.MainWindow.Icon
            };
            w.ShowDialog();
        }
        #endregion
        /// <summary>
        /// Loads two separate port lists, one for the voyage builder and one for the ports panel,
        /// under a wait cursor.
        /// </summary>
        public void EngineOpen()
        {

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                _ports = PortsService.GetPortsForVoyageBuilder();
                VoyageBuilder.Ports = _ports;
                
                ucPortsGrid.AllPorts = PortsService.GetPortsForPortsPanel();
            }
            finally
            {
                // The finally block restores the normal cursor even when loading a port list
                // throws.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Closing panes changes IsHidden without going through the Docked setters. Each closed
        /// pane's Tag (0 to 6) picks the property to re-raise so bound check boxes follow. Panes
        /// with a null Tag, or a number outside 0 to 6, are skipped. A Tag that Convert.ToInt32
        /// cannot parse throws.
        /// </summary>
        private void DockSite_Close(object sender, StateChangeEventArgs e)
        {
            foreach (RadPane pane in e.Panes)
            {
                if (pane.Tag != null)
                {
                    switch (Convert.ToInt32(pane.Tag))
                    {
                        case 0:
                            NotifyPropertyChanged("RoutingPointsDocked");
                            break;
                        case 1:
                            NotifyPropertyChanged("PortsDocked");
                            break;
                        case 2:
                            NotifyPropertyChanged("VoyageDocked");
                            break;
                        case 3:
                            NotifyPropertyChanged("SecaDocked");
                            break;
                        case 4:
                            NotifyPropertyChanged("DurationDocked");
                            break;
                        case 5:
                            NotifyPropertyChanged("WaypointsDocked");
                            break;
                        case 6:
                            NotifyPropertyChanged("TextRouteDocked");
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the docking layout as text. The memory stream is rewound after SaveLayout,
        /// because writing leaves its position at the end and reading from there would return an
        /// empty string.
        /// </summary>
        public string SaveLayoutToXml()
        {
            MemoryStream stream = new MemoryStream();

            DockSite.SaveLayout(stream);

            stream.Position = 0;

            return new StreamReader(stream).ReadToEnd();
        }
        /// <summary>
        /// Rewinds before loading, so the stream must be seekable. A stream that was just written
        /// can be passed without resetting it first.
        /// </summary>
        public void LoadLayout(Stream stream)
        {
            stream.Position = 0;
            DockSite.LoadLayout(stream);
        }

        /// <summary>
        /// Re-raises the seven Docked names handled by DockSite_Close, for pane changes made
        /// outside the setters, such as by LoadLayout. VoyageBuilderDocked is not included.
        /// </summary>
        public void UpdateRibbonDockablePanelsCheckBoxState()
        {
            NotifyPropertyChanged("RoutingPointsDocked");
            NotifyPropertyChanged("PortsDocked");
            NotifyPropertyChanged("VoyageDocked");
            NotifyPropertyChanged("SecaDocked");
            NotifyPropertyChanged("DurationDocked");
            NotifyPropertyChanged("WaypointsDocked");
            NotifyPropertyChanged("TextRouteDocked");
        }
        private void DockSite_ActivePaneChanged(object sender, ActivePangeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Status text for bindings; each set raises UpdateMessage.
        /// </summary>
        public string UpdateMessage
        {
            get { return _updateMessage; }
            set
            {
                _updateMessage = value;
                NotifyPropertyChanged("UpdateMessage");
            }
        }

        /// <summary>
        /// The getter returns the tooltip's content only when the tooltip is a ToolTip holding a
        /// string, otherwise null. A null or empty value hides the status icon but leaves the old
        /// tooltip in place, so the getter still returns the previous text.
        /// </summary>
        public string UpdateMessageTooltip
        {
            get
            {
                return (imgUpdStatus.ToolTip as ToolTip)?.Content as string;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    imgUpdStatus.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The icon image is loaded only when the icon goes from Collapsed to visible.
                    // Later non-empty values replace only the tooltip.
                    if (imgUpdStatus.Visibility == Visibility.Collapsed)
                    {
                        imgUpdStatus.Source = new BitmapImage(new Uri(@"pack://application:,,,/PortToPort;Component/Resources/Images/16/Arrow-History.png"));
                        imgUpdStatus.Visibility = Visibility.Visible;
                    }

                    imgUpdStatus.ToolTip = new ToolTip()
                    {
                        Content = value
                    };
                }

                NotifyPropertyChanged("UpdateMessageTooltip");
            }
        }
    }
}
