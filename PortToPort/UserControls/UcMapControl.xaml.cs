using DALRIVIO.Navvie;
using Zalvedor.Core.Draw;
using Zalvedor.Core.Draw.Platform.Wpf;
using Zalvedor.Core.Geo;
using PortToPort.Classes;
using PortToPort.Forms;
using PortToPort.Model;
using PortToPort.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Port = PortToPort.Model.Port;
using RoutingPoint = PortToPort.Model.RoutingPoint;
using Waypoint = PortToPort.Model.Waypoint;


namespace PortToPort.UserControls
{
    public partial class UcMapControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates whether the map view should be zoomed after a new voyage is selected and calculated.
        /// </summary>
        public bool ZoomToRouteWhenVoyageChanges { get; set; } = true;

        private bool _clearMarkersCmiEnabled = true;
        private bool _llzInfoCmiEnabled = false;
        private bool _locationPropsCmiEnabled = true;

        // Zones
        private bool _showLoadlines = false;
        private bool _showSeca = false;
        private bool _showPiracy = false;
        private bool _showJwcPiracy = false;
        private bool _showMarpol = false;
        private bool _showINL = false;
        private bool _showTSS = false;
        private bool _showASL = false;
        private bool _showATBA = false;
        private bool _showPSSA = false;
        private bool _showShipRep = false;

        // Markers
        private readonly BaseLayer _baseLayer;
        private readonly EcaZoneLayer _ecaLayer;
        private readonly OverLandEcaZoneLayer _overlandEcaLayer;
        private readonly VoyageLayer _voyageLayer;
        private readonly MarkerLayer _markerLayer;
        private readonly RoutingPointLayer _routingPointLayer;
        private readonly PortsLayer _portsLayer;

        // Zones
        private readonly LoadlinesZoneLayer _loadlinesLayer;
        private readonly PiracyZoneLayer _piracyLayer;
        private readonly MarpolZoneLayer _marpolLayer;
        private readonly TSSLayer _tssLayer;
        private readonly ArchipelagicLaneLayer _aslLayer;
        private readonly ATBALayer _atbaLayer;
        private readonly PSSAZoneLayer _pssaLayer;
        private readonly ShipReportingAreaLayer _shipRepLayer;


        // Context menu things.
        private List<object> _drawingItemsClicked;
        private System.Windows.Point? _mouseRightClickPos;
        private MapLocationProperties _mapLocationPropertiesDialog;
        private LoadLineInfo _loadlineInfoDialog;


        public UcMapControl()
        {
            // Set before InitializeComponent so the context-menu IsEnabled bindings in the XAML
            // resolve against the *CmiEnabled properties of this control.
            DataContext = this;
            this.InitializeComponent();

            // Layers drawn before the WVS layer. The order of the three AddLayer calls below
            // decides what covers what.
            var layersBelowWvs = new LayerGroup();
            
            _ecaLayer = new EcaZoneLayer();
            // Reads the getters, which at this point return the field defaults (all false). The
            // setters cannot be used here because they also write to layers, and some of those
            // layers are not created until later in this constructor.
            _ecaLayer.ShowSeca = this.ShowSeca;
            layersBelowWvs.Add(_ecaLayer);
            
            _loadlinesLayer = new LoadlinesZoneLayer();
            _loadlinesLayer.ShowLayer = this.ShowLoadlines;
            layersBelowWvs.Add(_loadlinesLayer);

            _piracyLayer = new PiracyZoneLayer();
            _piracyLayer.ShowLayer = this.ShowPiracy;
            layersBelowWvs.Add(_piracyLayer);

            _marpolLayer = new MarpolZoneLayer();
            _marpolLayer.ShowMarpol = this.ShowMarpol;
            layersBelowWvs.Add(_marpolLayer);

            _tssLayer = new TSSLayer();
            _tssLayer.ShowTSS = this.ShowTSS;
            layersBelowWvs.Add(_tssLayer);

            _aslLayer = new ArchipelagicLaneLayer();
            _aslLayer.ShowASL = this.ShowASL;
            layersBelowWvs.Add(_aslLayer);

            _atbaLayer = new ATBALayer();
            _atbaLayer.ShowATBA = this.ShowATBA;
            layersBelowWvs.Add(_atbaLayer);

            _pssaLayer = new PSSAZoneLayer();
            _pssaLayer.ShowPSSA = this.ShowPSSA;
            layersBelowWvs.Add(_pssaLayer);

            _shipRepLayer = new ShipReportingAreaLayer();
            _shipRepLayer.ShowShipRep = this.ShowShipRep;
            layersBelowWvs.Add(_shipRepLayer);

            // Stays null in the designer, so both maps then get a null WVS layer.
            CustomWvsLayer wvsSource = null;

            if (!UtilsCode.IsInDesignMode)
                wvsSource = new CustomWvsLayer("wvs_cylindrical.cvcf");

            var layersAboveWvs = new LayerGroup();

            // ShowSeca drives two layers: the ECA zones below the WVS layer and this over-land ECA
            // layer above it. Both must be kept in step.
            _overlandEcaLayer = new OverLandEcaZoneLayer();
            _overlandEcaLayer.ShowSeca = this.ShowSeca;
            layersAboveWvs.Add(_overlandEcaLayer);
            _routingPointLayer = new RoutingPointLayer();
            layersAboveWvs.Add(_routingPointLayer);

            _portsLayer = new PortsLayer();
            layersAboveWvs.Add(_portsLayer);
            _voyageLayer = new VoyageLayer();
            layersAboveWvs.Add(_voyageLayer);
            _markerLayer = new MarkerLayer();
            layersAboveWvs.Add(_markerLayer);

            DrawControl.ConfigureMap(b =>
            {
                b.WithOptions(opt =>
                {
                    opt.BackgroundColor = new Zalvedor.Core.Draw.Color(212, 228, 242);
                });
                
                b.AddLayer(layersBelowWvs);
                b.AddLayer(wvsSource);
                b.AddLayer(layersAboveWvs);
            });

            // The report map gets the same LayerGroup instances as the on-screen map, so
            // visibility flags and layer notifications affect both. It does not get the background
            // colour option.
            DrawControlForReport.ConfigureMap(b =>
            {
                
                b.AddLayer(layersBelowWvs);
                b.AddLayer(wvsSource);
                b.AddLayer(layersAboveWvs);
            });

            // Only the on-screen map publishes its extent. ExtentService.ViewExtent therefore
            // always describes DrawControl, even when zooming the report map.
            DrawControl.Map.Rendered += (sender, e) =>
            {
                ExtentService.RaiseViewExtentHasChanged(e.Data.ViewInfo.Extent);
            };

            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
            VoyageService.WaypointsSelected += VoyageService_WaypointsSelected;
            VoyageService.RoutingPointMarkerAdded += VoyageService_RoutingPointMarkerAdded;
            HighlightedPortsService.HighlightedPortsHaveChanged += HighlightedPortsService_HighlightedPortsHaveChanged;
            HighlightedPortsService.PortAndPositionMarkersHaveChanged += HighlightedPortsService_PortAndPositionMarkersHaveChanged;
        }


        /// <summary>
        /// Triggers the event on the UI side to notify all and signal a certain property changed for any binding listening.
        /// </summary>
        /// <param name="info">the name of the property.</param>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Provides a bitmap image of the chart control.
        /// </summary>
        /// <param name="w">The width of the image</param>
        /// <param name="h">The height of the image</param>
        /// <returns>A bitmap image of the chart control</returns>
        public Bitmap RenderToBitmap(int w, int h)
        {
            DrawControlForReport.Width = w;
            DrawControlForReport.Height = h;
            // Lays the report map out at the new size now, so ActualWidth and ActualHeight below
            // hold it even before a layout pass or while the map is not shown.
            DrawControlForReport.Measure(new System.Windows.Size(w, h));
            DrawControlForReport.Arrange(new Rect(0, 0, w, h));

            var v = VoyageService.Voyage;
            // Route extent covers every leg's waypoints, the first leg's departure port and each
            // leg's arrival port. A voyage with no legs gives no points and leaves the view as it is.
            var points = v.SelectMany(leg => leg.FullWaypoints).Select(wp => wp.Position).Concat(v.Take(1).Select(leg => leg.FromPort.Position)).Concat(v.Select(leg => leg.ToPort.Position));
            ZoomToRoutePoints(DrawControlForReport, points.ToList(), true);

            // Notifies the shared voyage layer so the report map draws the current route.
            _voyageLayer.NotifyLayerChaged();

            // At 96 DPI one device-independent unit maps to one pixel, so the bitmap size equals
            // the control's actual size.
            var rtb = new RenderTargetBitmap((int)DrawControlForReport.ActualWidth, (int)DrawControlForReport.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(DrawControlForReport);

            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(rtb));
            // The stream is left open because a GDI+ Image created by FromStream needs its stream
            // for as long as the image lives.
            MemoryStream memoryStream = new MemoryStream();

            pngImage.Save(memoryStream); //Save method instead of Encode method to save image in a stream
            return (System.Drawing.Bitmap)System.Drawing.Image.FromStream(memoryStream);
        }

        #region Properties

        /// <summary>
        /// The Show* setters only push the flag to their layers. They raise no PropertyChanged,
        /// unlike the *CmiEnabled properties, which the menu binds to.
        /// </summary>
        public Boolean ShowLoadlines
        {
            get => _showLoadlines;
            set
            {
                _showLoadlines = value;
                _loadlinesLayer.ShowLayer = value;
            }
        }

        public Boolean ShowSeca
        {
            get => _showSeca;
            set
            {
                _showSeca = value;
                _ecaLayer.ShowSeca = _showSeca;
                _overlandEcaLayer.ShowSeca = _showSeca;
            }
        }

        public Boolean ShowPiracy
        {
            get => _showPiracy;
            set
            {
                _showPiracy = value;
                _piracyLayer.ShowLayer = _showPiracy;
            }
        }

        public Boolean ShowMarpol
        {
            get => _showMarpol;
            set
            {
                _showMarpol = value;
                _marpolLayer.ShowMarpol = _showMarpol;
            }
        }

        public Boolean ShowTSS
        {
            get => _showTSS;
            set
            {
                _showTSS = value;
                _tssLayer.ShowTSS = _showTSS;
            }

        }

        public Boolean ShowASL
        {
            get => _showASL;
            set
            {
                _showASL = value;
                _aslLayer.ShowASL = _showASL;
            }
        }

        public Boolean ShowATBA
        {
            get => _showATBA;
            set
            {
                _showATBA = value;
                _atbaLayer.ShowATBA = _showATBA;
            }
        }

        public Boolean ShowPSSA
        {
            get => _showPSSA;
            set
            {
                _showPSSA = value;
                _pssaLayer.ShowPSSA = _showPSSA;
            }
        }

        public Boolean ShowShipRep
        {
            get => _showShipRep;
            set
            {
                _showShipRep = value;
                _shipRepLayer.ShowShipRep = _showShipRep;
            }
        }

        /// <summary>
        /// Raises PropertyChanged so the bound context-menu item updates its enabled state.
        /// </summary>
        public Boolean ClearMarkersCmiEnabled
        {
            get => _clearMarkersCmiEnabled;
            set
            {
                _clearMarkersCmiEnabled = value;
                NotifyPropertyChanged("ClearMarkersCmiEnabled");
            }
        }

        public Boolean LlzInfoCmiEnabled
        {
            get => _llzInfoCmiEnabled;
            set
            {
                _llzInfoCmiEnabled = value;
                NotifyPropertyChanged("LlzInfoCmiEnabled");
            }
        }

        public Boolean LocationPropsCmiEnabled
        {
            get => _locationPropsCmiEnabled;
            set
            {
                _locationPropsCmiEnabled = value;
                NotifyPropertyChanged("LocationPropsCmiEnabled");
            }
        }

        #endregion

        #region Primary Event Handlers
        /// <summary>
        /// This is the event handler for the voyage changed event.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">The VoyageChangeArgs</param>
        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            ClearQuickScanWarning();
            // Clear selections
            _voyageLayer.SetSelectedWaypoints(new List<Waypoint>());

            if (ZoomToRouteWhenVoyageChanges)
                ZoomToRoute();

            _voyageLayer.NotifyLayerChaged();

            // A null SecaDistances makes the comparison in QuickScanRoute false, so no warning
            // appears.
            if (e.Reason == VoyageChangeReason.Calculated)
                QuickScanRoute();
        }

        /// <summary>
        /// Highlights the selected waypoints and centers on them if requested.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">The args with the waypoints.</param>
        private void VoyageService_WaypointsSelected(object sender, WaypointsSelectedArgs args)
        {
            // The centring path returns before NotifyLayerChaged. Only the non-centring path
            // notifies the layer here.
            _voyageLayer.SetSelectedWaypoints(args.SelectedWaypoints.ToList());

            if (args.CenterChart)
            {
                CenterOnPointCollection(args.SelectedWaypoints.Select(wp => wp.Position).ToList());
                return;
            }

            _voyageLayer.NotifyLayerChaged();
        }
        
        /// <summary>
        /// This is the event handler for the routing point markers.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="routingPointMarkers">The list of markers.</param>
        /// <param name="selectedRoutingPoint">Which one to center on</param>
        private void VoyageService_RoutingPointMarkerAdded(object sender, List<RoutingPoint> routingPointMarkers, RoutingPoint selectedRoutingPoint)
        {
            if (selectedRoutingPoint != null)
                DrawControl.Map.CentreOn(new SPoint(selectedRoutingPoint.Position));

            _routingPointLayer.SetRoutingPointMarkers(routingPointMarkers);
        }

        /// <summary>
        /// Coordinates the actions of drawing ports and position markers and centering if desired.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">Invocation arguments that tells what to do.</param>
        private void HighlightedPortsService_HighlightedPortsHaveChanged(object sender, HighlightedPortsChangedEventArgs args)
        {
            if (args.CenterChart)
            {                
                CenterOnPointCollection(args.HighlightedPorts.Select(port => port.Position).ToList()); 
            }
            _portsLayer.NotifyLayerChaged();
        }

        /// <summary>
        /// Coordinates the action of adding or clearing port and position markers.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">Invocation arguments that tells what to do.</param>
        private void HighlightedPortsService_PortAndPositionMarkersHaveChanged(object sender, PortAndPositionMarkersChangedEventArgs args)
        {
            // Any reason other than Add or Clear is ignored. For Clear, args.Markers is not read.
            switch (args.Reason)
            {
                case PortAndPositionMarkersChangedEventArgs.MarkerChangeReason.Add:
                    _markerLayer.AddPortAndOrPositionMarkers(args.Markers);
                    break;
                case PortAndPositionMarkersChangedEventArgs.MarkerChangeReason.Clear:
                    _markerLayer.ClearPortAndOrPositionMarkers();
                    break;
            }
        }

        /// <summary>
        /// Check the voyage for warnings and show a quick message with the information.
        /// </summary>
        private void QuickScanRoute()
        {
            // This method only ever shows the panel. Hiding it is left to ClearQuickScanWarning.
            if (VoyageService.Voyage.SecaDistances?.TotalSecaDistance > 0)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("Route crosses ");
                sb.Append("an ECA");
                tbZoneWarning.Text = sb.ToString();

                routeInfoPanel.Visibility = Visibility.Visible;   
            }
         }

        /// <summary>
        /// Clears the info panel from display.
        /// </summary>
        private void ClearQuickScanWarning()
        {
            tbZoneWarning.Text = string.Empty;
            routeInfoPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the logic regarding which method of centering to use and what content to send to the methods.
        /// </summary>
        /// <param name="points">A list of geo points.</param>
        private void CenterOnPointCollection(IReadOnlyList<GeoPoint> points)
        {
            if (points.Count == 1)
            {
                DrawControl.Map.CentreOn(new SPoint(points.First()));
            }
            else if (points.Any())
            {
                var rect = points.Aggregate(CylRect.Empty, 
                                                            (cr, p) => cr.Union(new SPoint(p)));

                // Check if new rect will be from 2/3 to 1/3 magnitude away, in which case zoom.
                if (ShouldZoom(rect, ExtentService.ViewExtent))
                {
                    DrawControl.Map.Zoom(PadAndEnsureMinimumSize(rect));
                }
                else
                {
                    DrawControl.Map.CentreOn(new SPoint(rect.Centre.GeodeticLatDegs, rect.Centre.LonDegs));
                }
            }
        }

        /// <summary>
        /// Zooms when either axis of the new rectangle is above 66% or below 33% of the current
        /// view's span in that axis. Otherwise the view is only re-centred. Example: a 60° tall
        /// view and a route 30° tall gives 0.5, so if longitude also falls between the limits the
        /// map just re-centres. A route 10° tall gives about 0.17, so the map zooms.
        /// </summary>
        private static bool ShouldZoom(CylRect prospective, CylRect current)
        {
            var percentLat = prospective.GeodeticLatRange.Degrees / current.GeodeticLatRange.Degrees;
            var percentLon = prospective.LonRange.Degrees / current.LonRange.Degrees;

            return percentLat > 0.66 || percentLon > 0.66 || percentLat < 0.33 || percentLon < 0.33;
        }

        /// <summary>
        /// Pads a rectangle 5% in latitude and 10% in longitude and ensures a minimum size.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>The padded and size checked rectangle.</returns>
        private static CylRect PadAndEnsureMinimumSize(CylRect rect)
        {
            // Add some padding
            rect = new CylRect(rect.Centre.GeodeticLatDegs + (1.05 * rect.GeodeticLatRange.Degrees) / 2.0,
                                                         rect.Centre.GeodeticLatDegs - (1.05 * rect.GeodeticLatRange.Degrees) / 2.0,
                                                         rect.Centre.LonDegs + (1.10 * rect.LonRange.Degrees) / 2.0,
                                                         rect.Centre.LonDegs - (1.10 * rect.LonRange.Degrees) / 2.0);

            // Check if too small zoom
            if (rect.GeodeticLatRange.Degrees < 2)
                rect = new CylRect(rect.Centre.GeodeticLatDegs + 1.0, rect.Centre.GeodeticLatDegs - 1.0, rect.EastDegrees, rect.WestDegrees);

            // Spans under 3° of longitude become exactly 3° about the centre, so a single point
            // always ends up in a 2° by 3° box.
            if (rect.LonRange.Degrees < 3)
                rect = new CylRect(rect.NorthGeodeticDegrees, rect.SouthGeodeticDegrees, rect.Centre.LonDegs + 1.50, rect.Centre.LonDegs - 1.50);

            return rect;
        }
        #endregion


        #region Public map interaction methods

        /// <summary>
        /// Zooms into the whole route.
        /// </summary>
        public void ZoomToRoute()
        {
            var v = VoyageService.Voyage;

            // Guards the v[0] access below. A voyage with no legs leaves the view unchanged.
            if (v.Legless)
                return;

            var points = v.SelectMany(leg => leg.FullWaypoints).Select(wp => wp.Position).Concat(new[] { v[0].FromPort.Position }).Concat(v.Select(leg => leg.ToPort.Position));
            ZoomToRoutePoints(DrawControl, points.ToList());
        }

        /// <summary>
        /// Zooms the map chart in by a factor of 2.
        /// </summary>
        public void ZoomIn()
        {
            DrawControl.Map.Zoom(2.0);
        }

        /// <summary>
        /// Zooms the map chart out by a factor of 2.
        /// </summary>
        public void ZoomOut()
        {
            DrawControl.Map.Zoom(0.5);
        }

        /// <summary>
        /// Zooms to a standard sized rectangle 
        /// </summary>
        public void ZoomWorld()
        {            
            // Fixed world view from 78°N to 57°S across the full 360° of longitude.
            DrawControl.Map.Zoom(new CylRect(78.0, -57.0, 180.0, -180.0));
        }
        #endregion

        
        /// <summary>
        /// Zooms into geographic points.
        /// </summary>
        /// <param name="chartControl">The UI control that has a map object.</param>
        /// <param name="points">The points to zoom to.</param>
        /// <param name="alwaysZoom">True for a map other than the on-screen one, whose extent ExtentService does not hold.</param>
        public static void ZoomToRoutePoints(MapControl chartControl, List<GeoPoint> points, bool alwaysZoom = false)
        {
            if (points != null && points.Any())
            {
                var rect = points.Aggregate(CylRect.Empty, 
                                                            (cr, pos) => cr.Union(new SPoint(pos)));

                // Check if new rect will be from 2/3 to 1/3 magnitude away, in which case zoom.
                if (alwaysZoom || ShouldZoom(rect, ExtentService.ViewExtent))
                {
                    chartControl.Map.Zoom(PadAndEnsureMinimumSize(rect));
                }
                else
                {
                    chartControl.Map.CentreOn(new SPoint(rect.Centre.GeodeticLatDegs, rect.Centre.LonDegs));
                }
            }
        }


        #region Right-click context menu logic

        // Register the mouse right button action
        private void DrawControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Stored for use by the menu handlers, which all convert it back to a geographic
            // point. A menu opened without a right-button release finds it null.
            _mouseRightClickPos = e.GetPosition(DrawControl);
        }

        /// <summary>
        /// Opening of the context menu means the user is showing intention to interact on the map in some way.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">ContextMenuEventArgs</param>
        private void mapContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (HighlightedPortsService.HighlightedPorts.Count > 0
                || _markerLayer.PortsAndPositionMarkers.Count > 0)
            {
                ClearMarkersCmiEnabled = true;
            }
            else
            {
                ClearMarkersCmiEnabled = false;
            }

            // The list is rebuilt on every opening. It lives until the menu closes, or until the
            // last dialog that uses it closes.
            _drawingItemsClicked = new List<object>();

            // Check for clicks on visible Navvie zones. A menu opened from the keyboard has no
            // click position, and a click beyond a pole no geographic point, so nothing is hit.
            var mp = _mouseRightClickPos.HasValue ? DrawControl.GetGeographicPoint(_mouseRightClickPos.Value.X, _mouseRightClickPos.Value.Y) : null;

            var navvieShapes = mp.HasValue ? HitTestService.FindAnyNavvieShapesContiningPoint(mp.Value) : new List<Zone>();
            var otherShapes = mp.HasValue ? HitTestService.FindAnyNonNavvieShapesContiningPoint(mp.Value) : new List<ZonePortToPort>();

            // Shapes hit by the click count only if their layer is visible now. Zone types outside
            // the ones handled in IsShapeVisibleRightNow never count.
            foreach (var shape in navvieShapes)
            {
                if (IsShapeVisibleRightNow(shape))
                    _drawingItemsClicked.Add(shape);
            }

            foreach (var shape in otherShapes)
            {
                if (IsShapeVisibleRightNow(shape))
                    _drawingItemsClicked.Add(shape);
            }

            // Now that we have a list of clicked objects, need to set menu item visibility for the loadline zone info item.
            if (_drawingItemsClicked == null || _drawingItemsClicked.Count == 0 || !ShowLoadlines)
            {
                // The loadline item needs both the loadline layer shown and a loadline zone under
                // the click.
                LlzInfoCmiEnabled = false;
            }
            else if (!_drawingItemsClicked.Exists(di => di is Zone && (di as Zone).ZoneType == ZoneType.Loadline))
            {
                LlzInfoCmiEnabled = false;
            }
            else
            {
                LlzInfoCmiEnabled = true;
            }

            // Always enabled. An empty hit list is reported by CmiLocationProps itself with a
            // message.
            LocationPropsCmiEnabled = true;
        }

        /// <summary>
        /// Based on the zone type, determines if shown based on the state of the interface to show or not.
        /// </summary>
        /// <param name="s">The zone to check.</param>
        /// <returns>True if shown.</returns>
        private bool IsShapeVisibleRightNow(Zone s)
        {
            switch (s.ZoneType)
            {
                case ZoneType.Seca:
                    return ShowSeca;
                case ZoneType.Loadline:
                    return ShowLoadlines;
                case ZoneType.Marpol:
                    return ShowMarpol;
                case ZoneType.Piracy:
                    return ShowPiracy;
                // Only Seca, Loadline, Marpol and Piracy zones can count as visible.
                default:
                    return false;

            }
        }

        /// <summary>
        /// Based on the zone type, determines if shown based on the state of the interface to show or not.
        /// </summary>
        /// <param name="s">The zone to check.</param>
        /// <returns>True if shown.</returns>
        private bool IsShapeVisibleRightNow (ZonePortToPort s)
        {
            switch (s.ZoneType)
            {
                case ZonePortToPortType.ArchipelagicSeaLane:
                    return ShowASL;
                case ZonePortToPortType.AreasToBeAvoided:
                    return ShowATBA;
                case ZonePortToPortType.ParticularlySensitiveSeaAreas:
                    return ShowPSSA;
                case ZonePortToPortType.TrafficSeparation:
                    return ShowTSS;
                case ZonePortToPortType.ShipReportingArea:
                    return ShowShipRep;
                // Only sea lanes, areas to be avoided, sensitive sea areas, traffic separation
                // schemes and ship reporting areas can count as visible.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Opens a dialog to get a position or a port from the user.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void CmiGoToPosition_Click(object sender, RoutedEventArgs e)
        {
            SPoint clickPosition = new SPoint();
            // Without a stored click position the dialog starts at the current map centre.
            if (_mouseRightClickPos.HasValue)
            {
                DrawControl.TryGetGeographicPoint(_mouseRightClickPos.Value.X, _mouseRightClickPos.Value.Y, out clickPosition);
            }

            var goToDialog = new GoToPosition
            {
                Position = _mouseRightClickPos.HasValue ? clickPosition.ToGeoPoint() : DrawControl.Map.Centre.ToGeoPoint(),
                PortInfo = PortsService.GetPortsForPortsPanel(),
                Owner = Window.GetWindow(DrawControl),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // ShowDialog blocks, so the result is handled directly afterwards rather than through
            // a Closed event.
            goToDialog.ShowDialog();
            GoToPositionClosed(goToDialog, new EventArgs());
        }

        /// <summary>
        /// Clears the map of all ports and position markers.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void CmiClearPortsAndMarkers_Click(object sender, RoutedEventArgs e)
        {
            HighlightedPortsService.SetHighlightedPorts(new List<Port>(), false);
            // The marker list is empty because the Clear reason does not read it.
            HighlightedPortsService.ChangePortAndPositionMarkers(new List<object>(), PortAndPositionMarkersChangedEventArgs.MarkerChangeReason.Clear);
        }

        /// <summary>
        /// Handles the return value of the GoToPosition form.
        /// </summary>
        /// <param name="sender">The form.</param>
        /// <param name="e">The event args.</param>
        private void GoToPositionClosed(object sender, EventArgs e)
        {
            var gtp = sender as GoToPosition;
            // Only an accepted dialog (DialogResult true) moves the map or adds a marker.
            if (gtp.DialogResult.HasValue && gtp.DialogResult.Value)
            {
                if (gtp.ShowPositionOnMap)
                {
                    // A selected port takes priority over the typed position, both for the marker
                    // and for the zoom target.
                    object o = gtp.SelectedPort == null ? gtp.Position : gtp.SelectedPort as object;
                    HighlightedPortsService.ChangePortAndPositionMarkers(new List<object>() { o }, PortAndPositionMarkersChangedEventArgs.MarkerChangeReason.Add);
                }

                // Zoom in on the position
                GeoPoint p = gtp.SelectedPort == null ? gtp.Position : gtp.SelectedPort.Position;
                // Zooms to a 500 nautical-mile CylRect built around the chosen point, whatever the
                // current view.
                DrawControl.Map.Zoom(new CylRect(new SPoint(p), new Distance(500, Distance.Units.Nm)));                
            }
        }

        /// <summary>
        /// Displays the loadline info. Always assumes the dialog doesn't exist.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void CmiLlzInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowLlzInfo();
        }

        // Split off into a method since there are two places we need to do this type of thing.
        private void ShowLlzInfo()
        {
            // We have to assume the corresponding layer is showing to pop this up obviously.
            if (!ShowLoadlines) return;

            Zone z;
            if (_drawingItemsClicked.Exists(di => di is Zone && (di as Zone).ZoneType == ZoneType.Loadline))
            {
                // When several loadline zones are hit, only the first one in hit order is shown.
                z = _drawingItemsClicked.First(di => di is Zone && (di as Zone).ZoneType == ZoneType.Loadline) as Zone;
            }
            else
                return;

            _loadlineInfoDialog = new LoadLineInfo(z);

            // Initialize some things in the dialog.
            var clickPosition = DrawControl.GetGeographicPoint(_mouseRightClickPos.Value.X, _mouseRightClickPos.Value.Y);
            _loadlineInfoDialog.ucLoadlineZone.tbLLPosition.Text = AsciiPositionService.GetLatAndLonAsciiText(clickPosition.Value.GeodeticLatDegs, clickPosition.Value.LonDegs);
            // Defaults the date to today's local date.
            _loadlineInfoDialog.ucLoadlineZone.dpDate.SelectedDate = DateTime.Now.Date;
            _loadlineInfoDialog.Owner = Window.GetWindow(DrawControl);
            _loadlineInfoDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Wired before ShowDialog, which blocks until the dialog closes.
            _loadlineInfoDialog.Closed += this.CloseLoadLineInfo;
            _loadlineInfoDialog.ShowDialog();
        }

        /// <summary>
        /// Event handler for the closed event of the dialog.
        /// </summary>
        /// <param name="sender">The dialog</param>
        /// <param name="e">The event args.</param>
        private void CloseLoadLineInfo(object sender, EventArgs e)
        {
            _loadlineInfoDialog.Closed -= this.CloseLoadLineInfo;
            // The hit list is kept while the properties dialog is still open, because that dialog
            // can ask for loadline info again.
            if (_mapLocationPropertiesDialog == null)
                _drawingItemsClicked = null;
            _loadlineInfoDialog = null;
        }

        /// <summary>
        /// Handles the action of stuff still being around because a child dialog is open.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void mapContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Clear the drawing items list IF no dialogs are open. This indicates just closing the context menu w/o selecting anything.
            // If we know a dialog is active the list will be null'd at that dialog's closed event.
            if(_mapLocationPropertiesDialog == null && _loadlineInfoDialog == null)
            {
                _drawingItemsClicked = null;
                _mouseRightClickPos = null;
            }
        }

        /// <summary>
        /// Shows the form with the drawing items and info.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void CmiLocationProps_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens if the click position was already cleared.
            if (_mouseRightClickPos == null) return;

            if (_drawingItemsClicked == null || _drawingItemsClicked.Count == 0)
            {
                MessageBox.Show("No features are displayed at this location.\n\nFeatures are only listed from those map and information overlays that are visible.",
                                "Map Location Properties",
                                MessageBoxButton.OK);
                return;
            }

            // Field set before ShowDialog so the menu-closed and loadline-closed handlers can see
            // a properties dialog is open and keep the hit list.
            _mapLocationPropertiesDialog = new MapLocationProperties();
            _mapLocationPropertiesDialog.RequestLlInfo += this.MlpRequestLlInfo;
            var ll = DrawControl.GetGeographicPoint(_mouseRightClickPos.Value.X, _mouseRightClickPos.Value.Y);
            _mapLocationPropertiesDialog.SelectedLocation = GeoPoint.FromGeodetic(ll.Value.GeodeticLatDegs, ll.Value.LonDegs);

            // Load the items.
            _mapLocationPropertiesDialog.Closed += this.CloseLocationProps;
            // Only Zone and ZonePortToPort items add rows. Zone types not listed in the switches
            // add nothing.
            foreach (var di in _drawingItemsClicked)
            {
                if (di is Zone)
                {
                    var z = di as Zone;
                    switch (z.ZoneType)
                    {
                        case ZoneType.Loadline:
                            _mapLocationPropertiesDialog.AddLocationItem(0, z.Name, "Loadline Zone", z.Description);
                            break;
                        case ZoneType.Seca:
                            _mapLocationPropertiesDialog.AddLocationItem(1, "ECA Zone", z.Name, z.Description);
                            break;
                        case ZoneType.Piracy:
                            _mapLocationPropertiesDialog.AddLocationItem(2, "Piracy Zone", "", z.Description);
                            break;
                        case ZoneType.Marpol:
                            _mapLocationPropertiesDialog.AddLocationItem(3, "Marpol Zone", z.Name, z.Description);
                            break;
                    }
                }

                if (di is ZonePortToPort)
                {
                    var portToPortZone = di as ZonePortToPort;
                    switch (portToPortZone.ZoneType)
                    {
                        case ZonePortToPortType.JwcPiracy:
                            _mapLocationPropertiesDialog.AddLocationItem(4, "JWC Piracy Zone", "JWC Piracy", portToPortZone.Name);
                            break;
                        case ZonePortToPortType.TrafficSeparation:
                            _mapLocationPropertiesDialog.AddLocationItem(6, "Traffic Scheme Area", "Marine Info Area", portToPortZone.Name);
                            break;
                        case ZonePortToPortType.ArchipelagicSeaLane:
                            _mapLocationPropertiesDialog.AddLocationItem(7, "Archipelagic Sea Lane", "Marine Info Line", portToPortZone.Name);
                            break;
                        case ZonePortToPortType.AreasToBeAvoided:
                            _mapLocationPropertiesDialog.AddLocationItem(8, "Area to be Avoided", "Marine Info Area", portToPortZone.Name);
                            break;
                        case ZonePortToPortType.ParticularlySensitiveSeaAreas:
                            _mapLocationPropertiesDialog.AddLocationItem(9, "Particularly Sensitive Sea Area", "Marine Info Area", portToPortZone.Name);
                            break;
                        case ZonePortToPortType.ShipReportingArea:
                            _mapLocationPropertiesDialog.AddLocationItem(11, "Ship Reporting Area", "Marine Info Line", portToPortZone.Name);
                            break;
                        case ZonePortToPortType.INL:
                            _mapLocationPropertiesDialog.AddLocationItem(12, "INL Area", portToPortZone.Name, "");
                            break;
                    }
                }
            }

            // Called before ShowDialog, which blocks until the dialog closes.
            _mapLocationPropertiesDialog.SelectFirstItem();
          
            _mapLocationPropertiesDialog.Owner = Window.GetWindow(DrawControl);
            _mapLocationPropertiesDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _mapLocationPropertiesDialog.ShowDialog();
        }

        /// <summary>
        /// Handles the LL info request when the user has highlighted a LLZ and has this dialog invoked as well.
        /// </summary>
        /// <param name="sender"></param>
        private void MlpRequestLlInfo(object sender)
        {
            // Reuses the hit list and click position captured when the menu opened.
            ShowLlzInfo(); 
        }

        /// <summary>
        /// Handles the return value of the MapLocationProperties form returning.
        /// </summary>
        /// <param name="sender">The form.</param>
        /// <param name="e">The event args.</param>
        private void CloseLocationProps(object sender, EventArgs e)
        {
            // Unwire
            _mapLocationPropertiesDialog.RequestLlInfo -= this.MlpRequestLlInfo;
            _mapLocationPropertiesDialog.Closed -= this.CloseLocationProps;
            // The click position and hit list are kept while the loadline dialog is still open,
            // because it was opened from this dialog and may still need them.
            if (_loadlineInfoDialog == null)
            {
                _drawingItemsClicked = null;
                _mouseRightClickPos = null;
            }
            _mapLocationPropertiesDialog = null;
        }
        #endregion
    }
}
