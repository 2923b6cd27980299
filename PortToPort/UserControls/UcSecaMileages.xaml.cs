/*
 * Shows the current voyage's per-zone ECA distances in a WPF control whose bindings point at the
 * control itself. Static VoyageService events call RefreshData, which copies the voyage's
 * SecaDistances into _secaMileages with each zone rounded to two decimals, works out the distance
 * outside the zones, then calls Refresh to raise PropertyChanged for every displayed property. The
 * zone getters read _secaMileages and fall back to 0 before any data arrives, while the route
 * names, total distance and grid visibilities read VoyageService and EngineService afresh on each
 * binding read. The host must assign DockingPane before setting DataRelatesToVoyage, because that
 * setter writes the pane's header and title.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PortToPort.Classes;
using PortToPort.Model;
using PortToPort.Services;
using Grid = System.Windows.Controls.Grid;
using TextBlock = System.Windows.Controls.TextBlock;
using UserControl = System.Windows.Controls.UserControl;

namespace PortToPort.UserControls
{
    public partial class UcSecaMileages : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rounded copy of the voyage's zone distances; it stays null until RefreshData receives
        /// non-null data, and until then every zone getter returns 0.
        /// </summary>
        private SecaDistances _secaMileages;
        private bool _dataRelatesToVoyage;

        public UcSecaMileages()
        {
            InitializeComponent();
            // Makes the XAML bindings resolve against this control's own properties, which is why
            // every property change is announced through NotifyPropertyChanged.
            DataContext = this;

            // Sets the starting state: the WS label is hidden and both non-WS labels are visible.
            // Nothing else in this class changes these labels.
            WsText.Visibility = Visibility.Hidden;
            NonWsText1.Visibility = Visibility.Visible;
            NonWsText2.Visibility = Visibility.Visible;

            // A voyage change and a voyage selection both rebuild the figures from
            // VoyageService.Voyage, so the control always reflects the voyage held by the service
            // rather than the event arguments.
            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
            VoyageService.VoyageSelected += VoyageService_VoyageSelected;
            VoyageService.VoyagePanelLegSelected += VoyageService_VoyagePanelLegSelected;
        }

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            // The null check keeps the call from throwing while no binding has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            RefreshData(VoyageService.Voyage.SecaDistances);
        }

        private void VoyageService_VoyageSelected(object sender)
        {
            RefreshData(VoyageService.Voyage.SecaDistances);
        }

        private void VoyageService_VoyagePanelLegSelected(object sender, VoyageLeg selectedLeg)
        {
        }

        /// <summary>
        /// A null argument returns at once and leaves the previous figures and TotalOutsideSeca
        /// untouched, with no notification raised. Math.Round here uses .NET's default
        /// midpoint-to-even rounding, so 12.3456 shows as 12.35.
        /// </summary>
        private void RefreshData(SecaDistances data)
        {
            if (data == null) return;

            // A new instance is built on each refresh rather than the old one being changed, so no
            // rounded value from an earlier voyage can carry over.
            _secaMileages = new SecaDistances();
            _secaMileages.DistanceToFirstZone = Math.Round(data.DistanceToFirstZone, 2);
            _secaMileages.DistanceInBalticZone = Math.Round(data.DistanceInBalticZone, 2);
            _secaMileages.DistanceInNorthSeaZone = Math.Round(data.DistanceInNorthSeaZone, 2);
            _secaMileages.DistanceInCaliforniaZone = Math.Round(data.DistanceInCaliforniaZone, 2);
            _secaMileages.DistanceInUsEcaEastZone = Math.Round(data.DistanceInUsEcaEastZone, 2);
            _secaMileages.DistanceInUsEcaWestZone = Math.Round(data.DistanceInUsEcaWestZone, 2);
            _secaMileages.DistanceInUsIslandsZone = Math.Round(data.DistanceInUsIslandsZone, 2);
            _secaMileages.DistanceInUsHawaiiIslandsZone = Math.Round(data.DistanceInUsHawaiiIslandsZone, 2);
            _secaMileages.DistanceInChinaZone = Math.Round(data.DistanceInChinaZone, 2);
            _secaMileages.DistanceInKoreaZone = Math.Round(data.DistanceInKoreaZone, 2);

            // Bralalor figures leave canal distance out. This choice must stay the same as in
            // TotalDistance so the Non ECA row relates to the Distance row.
            var voyageDistanceToUse =
                ProjectConfiguration.IsBralalor
                    ? VoyageService.Voyage.DistanceExcludingCanals
                    : VoyageService.Voyage.Distance;

            // The result uses the unrounded data.TotalSecaDistance and rounds only the difference.
            // For example, a distance of 1000 minus an ECA total of 123.456 gives 876.544, which
            // is stored as 876.54.
            TotalOutsideSeca = Math.Round(
                voyageDistanceToUse - data.TotalSecaDistance, 2);

            // Refresh must run after _secaMileages and TotalOutsideSeca are both assigned,
            // otherwise bindings would re-read half-updated values.
            Refresh();
        }

        /// <summary>
        /// Rounds every zone except DistanceToFirstZone into _secaMileages, then pushes any gap
        /// between the rounded total and the sum of rounded zones onto a single zone. That way the
        /// displayed zones add up to the displayed total. It writes into _secaMileages, so that
        /// field must already be non-null.
        /// </summary>
        private void ChangeMaxEcaDistanceToAddUpToTotal(
            SecaDistances secaMileages)
        {
            double secaTrue;
            // Tracks the largest rounding error seen. Math.Max always returns one of its inputs,
            // so this ends up exactly equal to one zone's difference, which lets the equality
            // tests below match.
            double maxSecaDedf = 0;

            var differences = new SecaDistances();

            // The target that the rounded zones must sum to, taken from the argument's own total.
            var secaTotal = Math.Round(secaMileages.TotalSecaDistance, 2);

            secaTrue = Math.Round(secaMileages.DistanceInBalticZone, 2);
            differences.DistanceInBalticZone =
                Math.Abs(secaMileages.DistanceInBalticZone - secaTrue);
            _secaMileages.DistanceInBalticZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInBalticZone);

            secaTrue = Math.Round(secaMileages.DistanceInNorthSeaZone, 2);
            differences.DistanceInNorthSeaZone =
                Math.Abs(secaMileages.DistanceInNorthSeaZone - secaTrue);
            _secaMileages.DistanceInNorthSeaZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInNorthSeaZone);

            secaTrue = Math.Round(secaMileages.DistanceInCaliforniaZone, 2);
            differences.DistanceInCaliforniaZone =
                Math.Abs(secaMileages.DistanceInCaliforniaZone - secaTrue);
            _secaMileages.DistanceInCaliforniaZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInCaliforniaZone);

            secaTrue = Math.Round(secaMileages.DistanceInUsEcaEastZone, 2);
            differences.DistanceInUsEcaEastZone =
                Math.Abs(secaMileages.DistanceInUsEcaEastZone - secaTrue);
            _secaMileages.DistanceInUsEcaEastZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInUsEcaEastZone);

            secaTrue = Math.Round(secaMileages.DistanceInUsEcaWestZone, 2);
            differences.DistanceInUsEcaWestZone =
                Math.Abs(secaMileages.DistanceInUsEcaWestZone - secaTrue);
            _secaMileages.DistanceInUsEcaWestZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInUsEcaWestZone);

            secaTrue = Math.Round(secaMileages.DistanceInUsIslandsZone, 2);
            differences.DistanceInUsIslandsZone =
                Math.Abs(secaMileages.DistanceInUsIslandsZone - secaTrue);
            _secaMileages.DistanceInUsIslandsZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInUsIslandsZone);

            secaTrue = Math.Round(secaMileages.DistanceInUsHawaiiIslandsZone, 2);
            differences.DistanceInUsHawaiiIslandsZone =
                Math.Abs(secaMileages.DistanceInUsHawaiiIslandsZone - secaTrue);
            _secaMileages.DistanceInUsHawaiiIslandsZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInUsHawaiiIslandsZone);

            secaTrue = Math.Round(secaMileages.DistanceInChinaZone, 2);
            differences.DistanceInChinaZone =
                Math.Abs(secaMileages.DistanceInChinaZone - secaTrue);
            _secaMileages.DistanceInChinaZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInChinaZone);

            secaTrue = Math.Round(secaMileages.DistanceInKoreaZone, 2);
            differences.DistanceInKoreaZone =
                Math.Abs(secaMileages.DistanceInKoreaZone - secaTrue);
            _secaMileages.DistanceInKoreaZone = secaTrue;
            maxSecaDedf = Math.Max(maxSecaDedf,
                differences.DistanceInKoreaZone);

            var newTotal = _secaMileages.DistanceInBalticZone +
                           _secaMileages.DistanceInNorthSeaZone +
                           _secaMileages.DistanceInCaliforniaZone +
                           _secaMileages.DistanceInUsEcaEastZone +
                           _secaMileages.DistanceInUsEcaWestZone +
                           _secaMileages.DistanceInUsIslandsZone +
                           _secaMileages.DistanceInUsHawaiiIslandsZone +
                           _secaMileages.DistanceInKoreaZone +
                           _secaMileages.DistanceInChinaZone;

            // Example: three zones of 1.004 each round to 1.00, so the sum is 3.00. A total of
            // 3.012 rounds to 3.01, which leaves a gap of 0.01.
            var toAdd = secaTotal - newTotal;

            // The 0.001 tolerance absorbs floating-point noise from adding the rounded doubles, so
            // tiny residues are not treated as a real gap.
            if (Math.Abs(toAdd) > 0.001)
            {
                // The zones are tested in a fixed order, and the first one whose rounding error
                // equals the maximum takes the whole gap. When errors tie, as in the 1.004
                // example, Baltic becomes 1.01. When every error is 0, Baltic also matches and
                // receives the gap.
                if (differences.DistanceInBalticZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInBalticZone += toAdd;
                }
                else if (differences.DistanceInNorthSeaZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInNorthSeaZone += toAdd;
                }
                else if (differences.DistanceInCaliforniaZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInCaliforniaZone += toAdd;
                }
                else if (differences.DistanceInUsEcaEastZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInUsEcaEastZone += toAdd;
                }
                else if (differences.DistanceInUsEcaWestZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInUsEcaWestZone += toAdd;
                }
                else if (differences.DistanceInUsIslandsZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInUsIslandsZone += toAdd;
                }
                else if (differences.DistanceInUsHawaiiIslandsZone ==
                         maxSecaDedf)
                {
                    _secaMileages.DistanceInUsHawaiiIslandsZone += toAdd;
                }
                else if (differences.DistanceInChinaZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInChinaZone += toAdd;
                }
                else if (differences.DistanceInKoreaZone == maxSecaDedf)
                {
                    _secaMileages.DistanceInKoreaZone += toAdd;
                }
            }
        }

        #region properties

        /// <summary>
        /// Each is null when the voyage has no port set, because of the null-conditional access.
        /// </summary>
        public string FromPort => VoyageService.Voyage.FromPort?.Name;
        public string ToPort => VoyageService.Voyage.ToPort?.Name;

        public string RouteDescription
        {
            get
            {
                // Returns an empty string unless both port names are present, so a half-defined
                // route never shows a dangling dash.
                if (!String.IsNullOrEmpty(FromPort) && !String.IsNullOrEmpty(ToPort))
                {
                    return $"{FromPort} - {ToPort}";
                }
                return "";
            }
        }

        public Visibility GridSecaResultsVisibility
        {
            get
            {
                // Results show only for a voyage that is calculated and current and only when ECA
                // scanning is enabled. Hidden, rather than Collapsed, keeps the grid's layout
                // space reserved.
                if (VoyageService.Voyage.State == Model.Voyage.VoyageState.CalculatedAndCurrent &&
                    EngineService.VoyageOptions.EnableEcaScanning)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public Visibility GridNoSecaResultsVisibility
        {
            get
            {
                // Always the opposite of GridSecaResultsVisibility, so exactly one of the two
                // grids is visible at any time.
                if (GridSecaResultsVisibility == Visibility.Hidden)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public Telerik.Windows.Controls.RadPane DockingPane { get; set; }

        public bool DataRelatesToVoyage
        {
            get { return _dataRelatesToVoyage; }

            set
            {
                _dataRelatesToVoyage = value;
                // When the data relates to the voyage, voyOrLeg is null, and both string.Format
                // and concatenation render null as nothing. For a leg with 1234.6 Nm, the header
                // reads "ECA (Leg) (1,235 Nm)", because the format rounds to whole miles and adds
                // group separators.
                var voyOrLeg = _dataRelatesToVoyage ? null : " (Leg)";

                // DockingPane is dereferenced without a check, so setting this property before
                // DockingPane is assigned throws a NullReferenceException.
                DockingPane.Header = string.Format("ECA{0} ({1:##,##0} Nm)", voyOrLeg, TotalSecaMileage);
                DockingPane.Title = "ECA" + voyOrLeg;
            }
        }

        public double TotalSecaMileage
        {
            get
            {
                // This returns the same value as TotalSecaDistance, including 0 before any data
                // arrives.
                if (_secaMileages == null) return 0;
                return _secaMileages.TotalSecaDistance;
            }
        }

        public double DistanceToFirstZone
        {
            get
            {
                if (_secaMileages == null) return 0;
                return _secaMileages.DistanceToFirstZone;
            }
        }

        public double DistanceInBalticZone
        {
            get
            {
                if (_secaMileages == null) return 0;
                return _secaMileages.DistanceInBalticZone;
            }
        }

        public double DistanceInNorthSeaZone
        {
            get
            {
                if (_secaMileages == null) return 0;
                return _secaMileages.DistanceInNorthSeaZone;
            }
        }

        public double DistanceInCaliforniaZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInCaliforniaZone;
            }
        }

        public double DistanceInUsEcaEastZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInUsEcaEastZone;
            }
        }

        public double DistanceInUsEcaWestZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInUsEcaWestZone;
            }
        }

        public double DistanceInUsIslandsZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInUsIslandsZone;
            }
        }

        public double DistanceInUsHawaiiIslandsZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInUsHawaiiIslandsZone;
            }
        }

        public double DistanceInChinaZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInChinaZone;
            }
        }

        public double DistanceInKoreaZone
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.DistanceInKoreaZone;
            }
        }

        public double TotalSecaDistance
        {
            get
            {
                if (_secaMileages == null)
                    return 0;
                return _secaMileages.TotalSecaDistance;
            }
        }

        /// <summary>
        /// Assigned only in RefreshData; its private setter raises no notification, so the change
        /// reaches the UI through the Refresh call that follows.
        /// </summary>
        public double TotalOutsideSeca { get; private set; }

        //returns WS distance when applicable
        public double TotalDistance
        {
            get
            {
                // This uses the same choice as RefreshData. Because it reads the voyage on every
                // call rather than caching, it can show a newer distance than the one
                // TotalOutsideSeca was computed from.
                return ProjectConfiguration.IsBralalor
                    ? VoyageService.Voyage.DistanceExcludingCanals
                    : VoyageService.Voyage.Distance;
            }
        }

        /// <summary>
        /// Both of these pass straight through, so they change only when their sources do, and
        /// Refresh notifies them alongside those sources.
        /// </summary>
        public double DistanceWs => TotalDistance;
        public double DistanceWsNonEca => TotalOutsideSeca;

        #endregion

        #region Methods

        /// <summary>
        /// This only raises change notifications; _secaMileages and TotalOutsideSeca keep their
        /// values, and the bound properties are re-read from the current state.
        /// </summary>
        public void Clear()
        {
            Refresh();
        }

        /// <summary>
        /// The names are plain strings that must match the property names exactly; renaming a
        /// property without updating its string here leaves that binding stale.
        /// </summary>
        private void Refresh()
        {
            NotifyPropertyChanged("FromPort");
            NotifyPropertyChanged("ToPort");
            NotifyPropertyChanged("RouteDescription");

            NotifyPropertyChanged("DistanceToFirstZone");
            NotifyPropertyChanged("DistanceInBalticZone");
            NotifyPropertyChanged("DistanceInNorthSeaZone");
            NotifyPropertyChanged("DistanceInCaliforniaZone");
            NotifyPropertyChanged("DistanceInUsEcaEastZone");
            NotifyPropertyChanged("DistanceInUsEcaWestZone");
            NotifyPropertyChanged("DistanceInUsIslandsZone");
            NotifyPropertyChanged("DistanceInUsHawaiiIslandsZone");
            NotifyPropertyChanged("DistanceInChinaZone");
            NotifyPropertyChanged("DistanceInKoreaZone");
            NotifyPropertyChanged("TotalSecaDistance");
            NotifyPropertyChanged("TotalOutsideSeca");
            NotifyPropertyChanged("TotalDistance");
            NotifyPropertyChanged("DistanceWs");
            NotifyPropertyChanged("DistanceWsNonEca");

            NotifyPropertyChanged("GridSecaResultsVisibility");
            NotifyPropertyChanged("GridNoSecaResultsVisibility");
        }

        #endregion
    }
}
