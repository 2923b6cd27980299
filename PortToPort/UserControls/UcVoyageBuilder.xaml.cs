/*
 * Lets the user build a voyage as an ordered list of ports, calculate its distance and copy the
 * route or distance to the clipboard. Commands and event handlers change the shared
 * VoyageService.Voyage, then raise VoyageHasChanged. VoyageService_VoyageHasChanged reacts to that
 * event by rebuilding the port list, by auto-calculating, or by refreshing the displayed distance
 * and command states. Calculation is always queued on the dispatcher and followed by a Calculated
 * event, which comes back into the same handler and refreshes the display. The port list box
 * lbPorts is a snapshot of the voyage's ports, so its selection index is also the key for the
 * selected port and leg.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DALRIVIO.Navvie;
using PortToPort.Classes;
using PortToPort.Forms;
using PortToPort.Model;
using PortToPort.Services;
using Telerik.Windows.Controls;
using Clipboard = System.Windows.Clipboard;
using Port = PortToPort.Model.Port;

namespace PortToPort.UserControls
{
    /// <summary>
    /// Interaction logic for UcVoyageBuilder.xaml
    /// </summary>
    public partial class UcVoyageBuilder : INotifyPropertyChanged
    {
        /// <summary>
        /// Port catalogue used by AddPortToVoyage(string) to look up ports by name, and handed to
        /// the port selector.
        /// </summary>
        private Ports _ports;
        /// <summary>
        /// Exposed as EnterKeyOnEmptyPortNameCalculates; it is stored here but not read anywhere in
        /// this class.
        /// </summary>
        private bool _emptyPortNameCalculates = true;
        /// <summary>
        /// When true, port and routing-point changes trigger a calculation once the voyage has at
        /// least two ports.
        /// </summary>
        private bool _autoCalculate = true;
        /// <summary>
        /// Used only to build DocumentPaneTitle in Bralalor mode.
        /// </summary>
        private int _currentYear;
        private int _maxAllowedRecentMenuPorts = 10;
        /// <summary>
        /// AddPortToVoyage refuses a new port once the voyage already holds this many, so the 21st
        /// port is rejected.
        /// </summary>
        private int _maxAllowedPortsInVoyage = 20;
        /// <summary>
        /// Copied verbatim by CopyRouteToClipboardAction, with an extra warning when it contains
        /// the error marker.
        /// </summary>
        private string _voyageExchangeString = "";
        private bool _canAddPort;
        private List<DistanceRequestRoutingPoint> _requestRoutingPoints;
        private CustomRouteDatabaseRecord[] _directs;

        #region Calc

        /// <summary>
        /// Returns the handle of the window that currently has the clipboard open; used only to
        /// word clipboard error messages.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetOpenClipboardWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowText(int hwnd, StringBuilder text,
            int count);

        #endregion

        /// <summary>
        /// DataContext is set before InitializeComponent so the XAML bindings resolve against this
        /// control. In design mode the commands are not created and stay null. The constructor
        /// subscribes to VoyageService.VoyageHasChanged.
        /// </summary>
        public UcVoyageBuilder()
        {
            DataContext = this;
            if (!UtilsCode.IsInDesignMode)
            {
                ClearVoyageCommand = new RelayCommand(ClearVoyageAction, CanClearVoyage);
                CalculateVoyageCommand = new RelayCommand(CalculateVoyageAction, CanCalculateVoyage);
                CopyRouteToClipboardCommand = new RelayCommand(CopyRouteToClipboardAction, CanCopyRouteToClipboard);
                MovePortUpCommand = new RelayCommand(MovePortUpAction, CanMovePortUp);
                MovePortDownCommand = new RelayCommand(MovePortDownAction, CanMovePortDown);
                DeletePortCommand = new RelayCommand(DeletePortAction, CanDeletePort  );
                CopyDistanceToClipboardCommand = new RelayCommand(CopyDistanceToClipboardAction, CanCopyDistanceToClipboard);
            }
            // BralaLorVisibility raises no change notification. It is therefore copied by hand
            // onto the named elements, which exist only after InitializeComponent.
            BralaLorVisibility = Visibility.Collapsed;
            InitializeComponent();
            tbDistanceExcludesCanals.Visibility = BralaLorVisibility;
            tbDistanceExcludesCanals.ToolTip = "The displayed distance excludes any distance travelled within the Panama and Suez Canals.";
            rbCopyRouteToClipboard.Visibility = BralaLorVisibility;
            rbSeparator1.Visibility = BralaLorVisibility;
            rbSeparator2.Visibility = Visibility.Visible;
            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public RelayCommand ClearVoyageCommand { get; private set; }

        /// <summary>
        /// lbPorts is null until InitializeComponent has run, and the command may be queried before
        /// then, so that case reports false.
        /// </summary>
        public bool CanClearVoyage(object parameter)
        { 
            if (lbPorts == null)
            {
                return false;
            }

            return VoyageService.Voyage.Ports.Count > 0;
        }

        /// <summary>
        /// The finally block refreshes the distance and the clipboard commands, and raises
        /// NewCreated, even if clearing throws. NewCreated is neither PortsChanged nor
        /// RoutingPointsChanged, so the change handler only refreshes the display again.
        /// </summary>
        public void ClearVoyageAction(object parameter)
        {
            try
            {
                ClearVoyage();
            }
            finally
            {
                RefreshVoyageProps();
                NotifyPropertyChanged("Enabled");
                VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.NewCreated));
            }
        }


        public RelayCommand CalculateVoyageCommand { get; private set; }

        public bool CanCalculateVoyage(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The Calculated event is not a recalculation trigger in VoyageService_VoyageHasChanged,
        /// so raising it makes the handler refresh VoyageDistance and the clipboard commands.
        /// </summary>
        public async void CalculateVoyageAction(object parameter)
        {
            // The calculation is queued on the UI thread, so no port edit or selection can change
            // the voyage while it runs. The Calculated event is raised only after it has finished.
            await Dispatcher.InvokeAsync(() => CalculateVoyage());
            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.Calculated));
        }

        public RelayCommand CopyRouteToClipboardCommand { get; private set; }

        public bool CanCopyRouteToClipboard(object parameter)
        {
            return CanCopyVoyageDetailsToClipboard;
        }

        /// <summary>
        /// Copies the stored exchange string as it is. Clipboard failures are reported through
        /// ClipboardAccessError and are not rethrown.
        /// </summary>
        public void CopyRouteToClipboardAction(object parameter)
        {
            try
            {
                Clipboard.SetText(_voyageExchangeString);
                if (_voyageExchangeString.Contains("**ERROR**"))
                {
                    MessageBox.Show(
                        Application.Current.MainWindow,
                        "Unable to calculate voyage exchange string\nPlease report this error by sending an email to support@routing-support.example and pasting the clipboard content on the email message.",
                        "Copy Route To Clipboard",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
            }
            catch (Exception exc)
            {
                ClipboardAccessError(exc);
            }
        }

        public RelayCommand MovePortUpCommand { get; private set; }

        public bool CanMovePortUp(object parameter)
        {
            if (lbPorts == null)
            {
                return false;
            }

            return (lbPorts.SelectedIndex > 0);
        }

        /// <summary>
        /// The selected leg is taken at selection index minus one, the same mapping used by
        /// SelectedLegIndex: leg k ends at port k+1.
        /// </summary>
        public void MovePortUpAction(object parameter)
        {
            var selectedIndex = lbPorts.SelectedIndex;
            VoyageService.Voyage.MovePortUp(selectedIndex);
            // PortsChanged makes the change handler rebuild lbPorts before the next line reads its
            // selection.
            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.PortsChanged));
            VoyageService.SelectedLeg = VoyageService.GetLegAtIndex(lbPorts.SelectedIndex - 1);
        }


        public RelayCommand MovePortDownCommand { get; private set; }

        public bool CanMovePortDown(object parameter)
        {
            if (lbPorts == null)
            {
                return false;
            }

            return ((lbPorts.SelectedIndex >= 0) && (lbPorts.SelectedIndex < lbPorts.Items.Count - 1));
        }

        /// <summary>
        /// Same sequence as MovePortUpAction: move the port, raise PortsChanged so the list is
        /// rebuilt, then pick the leg at selection index minus one.
        /// </summary>
        public void MovePortDownAction(object parameter)
        {
            var selectedIndex = lbPorts.SelectedIndex;
            VoyageService.Voyage.MovePortDown(selectedIndex);
            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.PortsChanged));
            VoyageService.SelectedLeg = VoyageService.GetLegAtIndex(lbPorts.SelectedIndex - 1);
        }

        public RelayCommand DeletePortCommand { get; private set; }

        public bool CanDeletePort(object parameter)
        {
            if (lbPorts == null)
            {
                return false;
            }

            return lbPorts.SelectedIndex != -1;
        }

        /// <summary>
        /// The PortsChanged handler rebuilds lbPorts before its first await, so Items.Count already
        /// reflects the deletion when it is compared below.
        /// </summary>
        public void DeletePortAction(object parameter)
        {
            var selectedIndex = lbPorts.SelectedIndex;
            VoyageService.Voyage.DeletePort(selectedIndex);
            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.PortsChanged));
            // Example: with three ports, deleting index 2 leaves two items, so index 1 is
            // selected; deleting index 0 selects index 0, which is now the port that followed it.
            if (lbPorts.Items.Count == selectedIndex) // if last item, select previous one
            {
                lbPorts.SelectedIndex = selectedIndex - 1;
            }
            else // else select item next to where it was
            {
                lbPorts.SelectedIndex = selectedIndex;
            }
        }

        public RelayCommand CopyDistanceToClipboardCommand { get; private set; }

        public bool CanCopyDistanceToClipboard(object parameter)
        {
            return CanCopyVoyageDetailsToClipboard;
        }

        /// <summary>
        /// Both clipboard commands use this. They are enabled only when the voyage is calculated
        /// and current and its distance is positive, so an uncalculated or zero-length voyage
        /// cannot be copied.
        /// </summary>
        public bool CanCopyVoyageDetailsToClipboard
        {
            get
            {
                return (VoyageService.Voyage.State == Model.Voyage.VoyageState.CalculatedAndCurrent) && (VoyageService.Voyage.Distance > 0);
            }
        }

        /// <summary>
        /// With IncludePortsInClipboardCopy set, the route text names the first and last ports and
        /// lists the via-ports between them; otherwise only the number is copied. Every clipboard
        /// write is guarded, and failures go to ClipboardAccessError.
        /// </summary>
        public void CopyDistanceToClipboardAction(object parameter)
        {
            // Bralalor mode uses the distance excluding canals, matching what VoyageDistance
            // displays.
            var distance = ProjectConfiguration.IsBralalor ? VoyageService.Voyage.DistanceExcludingCanals : VoyageService.Voyage.Distance;
            if (AppDefaultsService.AppDefaults.VoyageBuilderDefaults.CopyToClipboardIncludePorts)
            {
                var numPorts = lbPorts.Items.Count;
                // Example: ports A and B with distance 1234.6 give "A to B = 1,235 Nm". Math.Round
                // defaults to banker's rounding.
                if (numPorts == 2)
                {
                    try
                    {
                        Clipboard.SetText(string.Format("{0} to {1} = {2:#,##0} Nm", ((Port) (lbPorts.Items[0])).Name, ((Port) (lbPorts.Items[1])).Name, Math.Round(distance)));
                    }
                    catch (Exception exc)
                    {
                        ClipboardAccessError(exc);
                    }
                }
                else
                {
                    var sb = new StringBuilder();
                    // The ports between 1 and lastPortIndex-1 are the via-ports.
                    var lastPortIndex = numPorts-1;
                    sb.Append(((Port) (lbPorts.Items[0])).Name + " to " + ((Port) lbPorts.Items[lastPortIndex]).Name + " via ");
                    // Exactly three ports. Example: A, B, C with distance 1234.567 give "A to C
                    // via B = 1234.57 Nm", unrounded to a whole mile.
                    if (lastPortIndex == 2)
                    {
                        sb.Append(string.Format(
                            "{0} = {1:0.00} Nm",
                            ((Port) lbPorts.Items[lastPortIndex - 1]).Name,
                            distance));
                    }
                    else
                    {
                        var joiner = ",";
                        // The loop writes every via-port except the last, which the "and" clause
                        // adds. Five ports A to E give "A to E via B, C and D = …": i=1 appends
                        // "B, " and i=2 appends "C " because the joiner is cleared. Four ports
                        // give "A to D via B and C".
                        for (int i = 1; i < lastPortIndex - 1; i++)
                        {
                            if (i == (lastPortIndex - 2))
                            {
                                joiner = "";
                            }

                            sb.Append(((Port)lbPorts.Items[i]).Name + joiner + " ");
                        }
                        sb.Append(string.Format(
                            "and {0} = {1:0.00} Nm",
                            ((Port)lbPorts.Items[lastPortIndex - 1]).Name,
                            distance));

                    }
                    try
                    {
                        Clipboard.Clear();
                        Clipboard.SetText(sb.ToString());
                    }
                    catch (Exception exc)
                    {
                        ClipboardAccessError(exc);
                    }

                }
            }
            else
            {
                try
                {
                    // Both branches round half to even, so 1234.5 becomes 1234 and 1235.5 becomes
                    // 1236. The formatted branch adds thousands separators and the "Nm" suffix.
                    if (AppDefaultsService.AppDefaults.VoyageBuilderDefaults.CopyToClipboardIsFormatted)
                    {
                        Clipboard.SetText(string.Format("{0:#,##0} Nm",
                        Math.Round(distance, 0, MidpointRounding.ToEven)));
                    }
                    else
                    {
                        Clipboard.SetText(string.Format("{0}", Math.Round(distance, 0, MidpointRounding.ToEven)));
                    }
                }
                catch (Exception exc)
                {
                    ClipboardAccessError(exc);
                }
            }
        }

        /// <summary>
        /// Shows the exception message along with the title of whichever window holds the clipboard
        /// open, to help the user see what is blocking it.
        /// </summary>
        private void ClipboardAccessError(Exception e)
        {
            MessageBox.Show(
                "There was a problem accessing the Windows Clipboard. But you may still be able to use it." +
                Environment.NewLine + "The problem was:" + Environment.NewLine + getOpenClipboardWindowText()+Environment.NewLine +
                "Exception message:"+Environment.NewLine+e.Message,
                "Copy Distance to Clipboard",
                MessageBoxButton.OK);
        }


        /// <summary>
        /// The buffer has one more slot than the count passed to GetWindowText, so a 500-character
        /// title and its terminator fit. If nothing is written to the buffer, the result is an
        /// empty string.
        /// </summary>
        private string getOpenClipboardWindowText()
        {
            var hwnd = GetOpenClipboardWindow(); // returns IntPtr
            var stringBuilder = new StringBuilder(501);
            GetWindowText(hwnd.ToInt32(), stringBuilder, 500); // int
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The setter forwards the same instance to the port selector, so ucPortSelector must
        /// already exist; it does after InitializeComponent.
        /// </summary>
        public Ports Ports
        {
            get => _ports;
            set
            {
                _ports = value;
                ucPortSelector.Ports = _ports;
            }
        }

        public string DocumentPaneTitle
        {
            get
            {
                // Example: in Bralalor mode with CurrentYear 2030 the title reads "2030 Route
                // Builder".
                return ProjectConfiguration.IsBralalor ? string.Format("{0} Route Builder", _currentYear) : "Route Builder";
            }
        }

        public int CurrentYear
        {
            get => _currentYear;
            set
            {
                _currentYear = value;
                // DocumentPaneTitle includes the year in Bralalor mode, so it must be re-read
                // whenever the year changes.
                NotifyPropertyChanged("DocumentPaneTitle");
            }
        }

        public bool AutoCalculate
        {
            get { return _autoCalculate; }
            set { _autoCalculate = value; }
        }

        public bool EnterKeyOnEmptyPortNameCalculates
        {
            get { return _emptyPortNameCalculates; }
            set { _emptyPortNameCalculates = value; }
        }

        public bool ApplyRouteOptionsToAll { get; set; }

        /// <summary>
        /// Returns an empty string while a recalculation is pending, and "No Voyage" when there are
        /// no legs or the distance is under 0.01. Otherwise it returns the rounded distance, using
        /// the canal-excluding figure in Bralalor mode. Example: 1234.5 rounds half to even to
        /// "1,234 Nm".
        /// </summary>
        public string VoyageDistance
        {
            get
            {
                if (VoyageService.Voyage.RecalculationRequired)
                {
                    return "";
                }
                else
                {
                    return (VoyageService.Voyage.Legless || VoyageService.Voyage.Distance < 0.01) ? "No Voyage" : Math.Round((ProjectConfiguration.IsBralalor ? VoyageService.Voyage.DistanceExcludingCanals : VoyageService.Voyage.Distance)).ToString("#,##0 Nm");
                }
            }
        }




        /// <summary>
        /// Null when the first port or no port is selected, since neither position ends a leg.
        /// </summary>
        private VoyageLeg SelectedLeg
        {
            get
            {
                if (SelectedLegIndex < 0)
                {
                    return null;
                }
                return VoyageService.GetLegAtIndex(SelectedLegIndex);
            }
        }

        private int SelectedLegIndex => lbPorts.SelectedIndex - 1;

        /// <summary>
        /// Reads false while AppDefaults is null. The setter stores the value only when defaults
        /// exist, but always raises the change notification.
        /// </summary>
        public bool CopyToClipboardIsFormatted
        {
            get
            {
                return AppDefaultsService.AppDefaults != null && AppDefaultsService.AppDefaults.VoyageBuilderDefaults.CopyToClipboardIsFormatted;
            }
            set
            {
                if (AppDefaultsService.AppDefaults != null)
                {
                    AppDefaultsService.AppDefaults.VoyageBuilderDefaults.CopyToClipboardIsFormatted = value;
                }
                NotifyPropertyChanged("CopyToClipboardIsFormatted");
            }
        }

        /// <summary>
        /// True only when a port other than the first is selected, that is, when the selection ends
        /// a leg.
        /// </summary>
        public bool IsPortSelected { get => lbPorts.SelectedIndex > 0; }

        /// <summary>
        /// Same null handling as CopyToClipboardIsFormatted. CopyDistanceToClipboardAction reads
        /// the underlying default directly.
        /// </summary>
        public bool IncludePortsInClipboardCopy
        {
            get
            {
                return AppDefaultsService.AppDefaults != null && AppDefaultsService.AppDefaults.VoyageBuilderDefaults.CopyToClipboardIncludePorts;
            }
            set
            {
                if (AppDefaultsService.AppDefaults != null)
                {
                    AppDefaultsService.AppDefaults.VoyageBuilderDefaults.CopyToClipboardIncludePorts = value;
                }
                NotifyPropertyChanged("IncludePortsInClipboardCopy");
            }
        }

        public int MaxAllowedRecentMenuPorts
        {
            get => _maxAllowedRecentMenuPorts;
            set => _maxAllowedRecentMenuPorts = value;
        }

        public Visibility BralaLorVisibility { get; set; }


        #region Public Functions

        /// <summary>
        /// Raises no voyage event itself; ClearVoyageAction raises NewCreated after calling this.
        /// Focus goes back to the port selector so the next port can be typed straight away.
        /// </summary>
        public void ClearVoyage()
        {
            VoyageService.Voyage.ClearVoyage();
            RefreshVoyagePortList();
            ucPortSelector.ClearText();
            ucPortSelector.Focus();
        }

        public void ClearSelection()
        {
            lbPorts.SelectedItems.Clear();
        }

        /// <summary>
        /// Re-reads VoyageDistance and re-evaluates both clipboard commands, whose enabled state
        /// depends on the calculation state and distance.
        /// </summary>
        public void RefreshVoyageProps()
        {
            NotifyPropertyChanged("VoyageDistance");
            CopyRouteToClipboardCommand.RaiseCanExecuteChanged();
            CopyDistanceToClipboardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks three things before calling the engine: at least two ports, no adjacent ports
        /// with the same PortId, and every leg computable. Only EngineException is caught and
        /// shown; other exceptions propagate to the caller.
        /// </summary>
        private void CalculateVoyage()
        {
            // Fewer than two ports form no leg, so it returns silently without a message.
            if (VoyageService.Voyage.Ports.Count < 2)
            {
                return;
            }

            // do not calculate unless adjacent Ports are distinct. 
            for (var i = 1; i < VoyageService.Voyage.Ports.Count; i++)
            {
                // Example: ports A, A, B stop at i=1 with a message naming A. Aliases are not
                // resolved here; that check happens when a port is selected.
                if (VoyageService.Voyage.Ports[i - 1].PortId == VoyageService.Voyage.Ports[i].PortId)
                {
                    // Dispatcher.Invoke shows the message box on the UI thread, where
                    // CalculateVoyage is queued.
                    Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, "Unable to calculate voyage\n\nDuplicate Port Name (" + VoyageService.Voyage.Ports[i].Name + ")", "Voyage Builder", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation));
                    return;
                }
            }

            foreach (VoyageLeg voyageLeg in VoyageService.Voyage)
            {
                // NoDirectDistance always returns false, so a leg passes only if the engine can
                // calculate it or it is already calculated.
                if (!(voyageLeg.EngineCanCalculateDistance() || voyageLeg.IsCalculated || NoDirectDistance((LookupVoyageLeg)voyageLeg)))
                {
                    // In Bralalor mode the calculation stops without any message.
                    if (!ProjectConfiguration.IsBralalor)
                    {
                        Dispatcher.Invoke(() => MessageBox.Show("No Direct Distance between " + voyageLeg.FromPort.Name + " and " + voyageLeg.ToPort.Name, "Voyage Builder", MessageBoxButton.OK));
                    }
                    return;
                }
            }

            try
            {
                VoyageService.Voyage.Calculate();
            }
            catch (EngineException e)
            {
                Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, "Unable to calculate voyage\n\n" + e.Message, "Voyage Builder", MessageBoxButton.OK, MessageBoxImage.Exclamation));
            }
        }

        /// <summary>
        /// Process changes to the Voyage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            if (e.Reason == VoyageChangeReason.PortsChanged)
            {
                RefreshVoyagePortList();
            }

            if ((e.Reason == VoyageChangeReason.PortsChanged || e.Reason == VoyageChangeReason.RoutingPointsChanged) && AutoCalculate && lbPorts.Items.Count > 1)
            {
                // The calculation is queued on the UI thread, after the edit that raised this event,
                // so the voyage is not changed while it runs; the Calculated event is raised there.
                await Dispatcher.InvokeAsync(() => CalculateVoyage());
                VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.Calculated));
            }
            else
            {
                RefreshVoyageProps();
            }
        }

        /// <summary>
        /// Each call wraps a fresh copy of the voyage's ports, so the list shows a snapshot. Voyage
        /// edits appear only after this is called again.
        /// </summary>
        public void RefreshVoyagePortList()
        {
            lbPorts.ItemsSource = new ObservableCollection<Port>(VoyageService.Voyage.Ports);
        }

        /// <summary>
        /// Add port with supplied name to the Voyage
        /// </summary>
        /// <param name="aPortName"></param>
        public void AddPortToVoyage(String aPortName)
        {
            // The port is resolved by name through _ports, so the added instance is the
            // catalogue's entry for that name.
            Port port = _ports.GetPortByName(aPortName);
            AddPortToVoyage(port);
        }

        /// <summary>
        /// Add supplied Port to the Voyage
        /// </summary>
        /// <param name="aPort"></param>
        public void AddPortToVoyage(Port aPort)
        {
            // At the limit the selector text is cleared too, so the rejected name does not stay in
            // the input.
            if (VoyageService.Voyage.Ports.Count >= _maxAllowedPortsInVoyage)
            {
                MessageBox.Show(Application.Current.MainWindow, $"Maximum number of voyage ports ({_maxAllowedPortsInVoyage}) reached", "Add Port To Voyage", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ucPortSelector.ClearText();
                return;
            }

            try
            {
                // The flag is set before the add and read after it; if it is false by then, the
                // list is not refreshed or reselected.
                _canAddPort = true;
                var index = lbPorts.SelectedIndex;
                // An index of -1 appends the port. Otherwise the port is inserted just after the
                // selected one: selecting index 1 in a four-port voyage inserts at 2.
                if (index == -1) // if there is no selection, add at end of voyage
                {
                    VoyageService.Voyage.AddPort(aPort);
                }
                else // else add below selection
                {
                    VoyageService.Voyage.AddPort(aPort, (index + 1));
                }
                ucPortSelector.ClearText();

                if (!_canAddPort)
                {
                    return;
                }

                RefreshVoyagePortList();
                // Scrolls to the last item whatever the insertion point, then selects the new
                // port: the end position when appended, or index + 1 when inserted.
                lbPorts.ScrollIntoView(lbPorts.Items[lbPorts.Items.Count - 1]);
                // With no selection the new port is the last one, so that one is selected.
                lbPorts.SelectedIndex = index == -1 ? lbPorts.Items.Count - 1 : (index + 1);
            }
            catch (Exception e)
            {
                // Any exception from adding is shown in a modal ReportError dialog instead of
                // being rethrown.
                ReportError frmException = new ReportError(Application.Current.MainWindow);
                frmException.SetContentFromException(e);
                frmException.ShowDialog();
            }
        }

        public bool NoDirectDistance(LookupVoyageLeg voyageLeg)
        {
            return false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The new port is compared with the port it would sit next to: the selected port, or the
        /// last port when nothing is selected. Both sides are resolved through AliasFor to their
        /// underlying PortId. With an empty list specifiedPortId stays -1, so the port is added
        /// unless its resolved id is also -1.
        /// </summary>
        private async void UcPortSelectorPortSelected(object sender, PortSelectedEventArgs e)
        {
            if (e.Port != null)
            {
                var newPort = e.Port;
                Port selectedPort = null;
                int specifiedPortId = -1;

                if (lbPorts.Items.Count > 0)
                {
                    int selectedIndex = lbPorts.SelectedIndex;
                    if (selectedIndex == -1)
                    {
                        selectedPort = (Port) lbPorts.Items[lbPorts.Items.Count - 1];
                        specifiedPortId = selectedPort.Alias ? selectedPort.AliasFor.PortId : selectedPort.PortId;
                    }
                    else
                    {
                        selectedPort = (Port) lbPorts.Items[selectedIndex];
                        specifiedPortId = selectedPort.Alias ? selectedPort.AliasFor.PortId : selectedPort.PortId;
                    }
                    if (specifiedPortId == (newPort.Alias ? newPort.AliasFor.PortId : newPort.PortId))
                    {
                        // If the ids match because the new port is the very same port, it is
                        // reported as a duplicate. Otherwise the new port is an alias of its
                        // neighbour, and the alias message is shown.
                        MessageBox.Show(specifiedPortId == newPort.PortId
                            ? $"Unable to calculate voyage\n\nDuplicate Port Name ({newPort.Name})"
                            : $"{newPort.Name} is an alternative name for {selectedPort.Name}, so they should not be adjacent in the voyage", "Unable to add port to voyage", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                    }
                }

                if (specifiedPortId != (newPort.Alias ? newPort.AliasFor.PortId : newPort.PortId))
                {
                    var portName = e.Port.Name;
                    AddPortToVoyage(portName);

                    // This path calculates directly and then raises Calculated, which makes the
                    // change handler refresh the displayed distance.
                    if (AutoCalculate && lbPorts.Items.Count > 1)
                    {
                        await Dispatcher.InvokeAsync(() => CalculateVoyage());
                        VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.Calculated));
                    }
                }

                // The selector text is cleared whether the port was added or rejected.
                ucPortSelector.ClearText();
            }
        }


        /// <summary>
        /// Maps the selected port to the leg that ends there (leg index = port index - 1) and
        /// publishes it as VoyageService.SelectedLeg. Selecting the first port, or clearing the
        /// selection, clears any selected leg. Nothing happens when the voyage has no legs.
        /// </summary>
        private void LbPortsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = lbPorts.SelectedIndex;
            if (index == -1 ||
                index == 0) // nothing selected or selected is first port on voyage. SelectedLeg set by clicking
                            // separate Distance Options Leg boundary
            {
                // only if selected leg, deselect it
                if (VoyageService.SelectedLeg != null)
                {
                    VoyageService.SelectedLeg = null;
                }
                return;
            }

            VoyageLeg selectedVoyageLeg = null;
            if (VoyageService.Voyage.Legless)
            {
                return;
            }
            selectedVoyageLeg = VoyageService.Voyage[index - 1];
            // if specified leg selected already, carry on, else update
            // note check needed since can't just check refernce equality, since Voyage legs are regenerated
            var voyageLegHasChanged = false;
            // The legs count as the same when their Count matches and every FullWaypoints name
            // matches in order. Only a real difference replaces SelectedLeg, so listeners are not
            // notified for an identical regenerated leg.
            if (VoyageService.SelectedLeg != null && (VoyageService.SelectedLeg.Count == selectedVoyageLeg.Count))
            {
                for (int i = 0; i < VoyageService.SelectedLeg.FullWaypoints.Count; i++)
                {
                    if (VoyageService.SelectedLeg.FullWaypoints[i].Name != selectedVoyageLeg.FullWaypoints[i].Name)
                    {
                        voyageLegHasChanged = true;
                        break;
                    }
                }
            }
            else
            {
                voyageLegHasChanged = true;
            }

            if (voyageLegHasChanged)
            {
                VoyageService.SelectedLeg = selectedVoyageLeg;
            }
        }


        #endregion

    }
}
