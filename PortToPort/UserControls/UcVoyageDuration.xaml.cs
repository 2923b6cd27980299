using PortToPort.Model;
using System;
using System.Windows.Controls;
using System.Timers;
using PortToPort.Services;
using System.ComponentModel;
using System.Globalization;
using PortToPort.Classes;
using Telerik.Windows.Controls;

namespace PortToPort.UserControls
{
    /// <summary>
    /// UcVoyageDuration.xaml
    /// </summary>
    public partial class UcVoyageDuration : UserControl, INotifyPropertyChanged
    {
        private bool _updateRequired;
        private VoyageDurationItem _voyageDurationItem = new VoyageDurationItem();
        /// <summary>
        /// IsEditable
        /// </summary>
        /// <value>Set to true or false depending on where the UcVoyageDuration control is being used.</value>
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public UcVoyageDuration()
        {
            // The DataContext is set before InitializeComponent, so the XAML bindings resolve
            // against this control's own properties from the first load.
            DataContext = this;
            InitializeComponent();
            if (!UtilsCode.IsInDesignMode)
            {
                var dateTimeFormat = new DateTimeFormatInfo()
                {
                    ShortDatePattern = "dd-MMM-yyyy",
                    ShortTimePattern = "HH:mm"
                };

                // This copies the current culture so that only the date and time patterns change:
                // day, abbreviated month, four-digit year, and 24-hour time.
                var newCulture = new CultureInfo(CultureInfo.CurrentCulture.Name);
                newCulture.DateTimeFormat = dateTimeFormat;

                dpFromPortArrival.Culture = newCulture;
                dpETA.Culture = newCulture;
                dpETD.Culture = newCulture;
            }
            
            // The control stays disabled until VoyageHasChanged reports a voyage with legs and the
            // Calculated reason.
            IsEnabled = false;
            VoyageService.VoyagePanelLegSelected += VoyageService_VoyagePanelLegSelected;
            VoyageService.VoyageSelected += VoyageService_VoyageSelected;
            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;
        }

        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// NotifyPropertyChanged
        /// </summary>
        /// <param name="info">The information for the event.</param>
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The departing port of the legs.
        /// </summary>
        public string FromPort => _voyageDurationItem.FromPortName;

        /// <summary>
        /// The month and year of the departure port.
        /// </summary>
        public DateTime? FromPortArrival
        {
            get => _voyageDurationItem?.FromPortArrival.DateTime;
            set
            {
                if (value.HasValue)
                {
                    // The port's existing time zone is kept, and only the wall-clock time changes.
                    _voyageDurationItem.FromPortArrival = new DateTimeInTimeZone(value.Value, _voyageDurationItem.FromPortArrival.TimeZone);
                }
                else
                {
                    // Clearing the picker does not store null; the arrival resets to the current
                    // local time in the local zone.
                    _voyageDurationItem.FromPortArrival = new DateTimeInTimeZone(DateTime.Now, TimeZoneInfo.Local);
                }

                Refresh();
            }
        }


        /// <summary>
        /// Returns the timezone of the departure port as a string.
        /// </summary>
        public string ArrivalTimeZone => TimeZoneService.DisplayOffset(_voyageDurationItem?.FromPortArrival.TimeZone.GetUtcOffset(_voyageDurationItem.FromPortArrival.DateTime).TotalHours ?? 0);

        /// <summary>
        /// Setting the length of days to be spent in port at the departure port. Leave days alone and set hours to change the overall value. The amount of hours gets added on to the existing amount of days and the reset. The inputted hours is used to calculate the entire delay.
        /// </summary>
        public int DelayDays
        {
            get => _voyageDurationItem.InPortDelay.Days;
            set
            {
                // Hours are kept, and minutes and seconds are dropped. For example, 2d 5h with
                // days set to 3 becomes 3d 5h.
                _voyageDurationItem.InPortDelay = new TimeSpan(value, _voyageDurationItem.InPortDelay.Hours, 0, 0);
                Refresh();
            }
        }

        /// <summary>
        /// Setting the length of hours to be spent in port at the departure port. Leave hours alone and set days to change the overall value. The amount of hours gets added on to the existing amount of days and the reset. The inputted hours is used to calculate the entire delay.
        /// </summary>
        public int DelayHours
        {
            get => _voyageDurationItem.InPortDelay.Hours;
            set
            {
                // Above 23 the value is taken as the whole delay and the old days are discarded,
                // so 30 gives 1d 6h. Otherwise days are kept, so with 2 days, entering 5 gives 2d
                // 5h.
                _voyageDurationItem.InPortDelay = value > 23 ? new TimeSpan(0, value, 0, 0 ) : new TimeSpan(_voyageDurationItem.InPortDelay.Days, value, 0, 0); 
                Refresh();
            }
        }

        /// <summary>
        /// Estimated time of departure.
        /// </summary>
        public DateTime? Etd => _voyageDurationItem?.Etd.DateTime;


        /// <summary>
        /// Return the timezone of the departure port as a string.
        /// </summary>
        /// 
        public string DepatureTimeZone => TimeZoneService.DisplayOffset(_voyageDurationItem?.Etd.TimeZone.GetUtcOffset(_voyageDurationItem.Etd.DateTime).TotalHours ?? 0);

        /// <summary>
        /// LHS speed of the vessel. Will update the other speeds. Has a maximum of 1dp, so will round to nearest if more added.
        /// </summary>
        public double Speed
        {
            get
            {
                //Condition here to set display to up to 2dp
                if (_voyageDurationItem.IsWholeVoyage)
                {
                    // The whole-voyage speed can hold more decimals than a typed leg speed, so it
                    // is shown to 2dp rather than being displayed rounded. This getter changes
                    // udSpeed as a side effect of every binding read.
                    if (NumIsMoreThanCertaindp(_voyageDurationItem.Speed, 1))
                    {
                        udSpeed.NumberDecimalDigits = 2;
                    }
                    else udSpeed.NumberDecimalDigits = 1;
                }
                else udSpeed.NumberDecimalDigits = 1;

                return _voyageDurationItem?.Speed ?? VoyageService.DefaultSpeed;
            }
            set
            {
                if (NumIsMoreThanCertaindp(value, 1))
                {
                    // A typed speed is stored to 1dp, so 12.25 becomes 12.3.
                    value = Math.Round(value, 1, MidpointRounding.AwayFromZero);
                }

                _voyageDurationItem.Speed = value;

                // A whole-voyage speed is pushed to every leg, while a leg speed only updates the
                // voyage's value.
                if (_voyageDurationItem.IsWholeVoyage)
                {
                    _voyageDurationItem.SetAllVoyageLegsToVoyageSpeed();
                }
                else
                {
                    _voyageDurationItem.RecalculateWholeVoyageAverageSpeed();
                }
                Refresh();
            }
        }

        /// <summary>
        /// LHS weather of the vessel. Has a maximum of 0dp, so will round to nearest if more added.
        /// </summary>
        public double Weather
        {
            get
            {
                if (_voyageDurationItem.IsWholeVoyage)
                {
                    if (NumIsMoreThanCertaindp(_voyageDurationItem.WeatherFactor, 0))
                    {
                        udWeather.NumberDecimalDigits = 1;
                    }
                    else udWeather.NumberDecimalDigits = 0;
                }
                else udWeather.NumberDecimalDigits = 0;

                return _voyageDurationItem.WeatherFactor;
            }
            set
            {
                if (NumIsMoreThanCertaindp(value, 0))
                {
                    // Weather is stored as a whole number, so 2.5 becomes 3.
                    value = Math.Round(value, MidpointRounding.AwayFromZero);
                }

                _voyageDurationItem.WeatherFactor = value;

                // A whole-voyage weather value is pushed to every leg, while a leg value only
                // updates the voyage's value.
                if (_voyageDurationItem.IsWholeVoyage)
                {
                    _voyageDurationItem.SetAllVoyageLegsToVoyageWeather();
                }
                else
                {
                    _voyageDurationItem.RecalculateWholeVoyageAverageWeather();
                }
                Refresh();
            }
        }

        /// <summary>
        /// The distance the vessel will travel, formatted for display.
        /// </summary>
        public string Distance => _voyageDurationItem.DisplayDistance;

        /// <summary>
        /// Time taken at sea.
        /// </summary>
        public string SteamingTime => _voyageDurationItem?.SteamingTime;

        /// <summary>
        /// Estimated time of arrival.
        /// </summary>
        public DateTime? Eta => _voyageDurationItem?.Eta.DateTime;

        /// <summary>
        /// Returns the timezone of the arrivel port.
        /// </summary>
        public string EtaTimeZone => TimeZoneService.DisplayOffset(_voyageDurationItem?.Eta.TimeZone.GetUtcOffset(_voyageDurationItem.Eta.DateTime).TotalHours ?? 0);

        /// <summary>
        /// The destination port of the LHS leg.
        /// </summary>
        public string ToPort => _voyageDurationItem.ToPortName;

        //-------------
        // Other properties.
        //-------------

        /// <summary>
        /// Readonly if it isn't the whole voyage. The UI is telling us that only the departing port has an editable Arrival date, all the rest are taken by the previous leg.
        /// </summary>
        public bool IsFromPortArrivalReadOnly => !_voyageDurationItem.IsWholeVoyage;

        /// <summary>
        /// When the VoyagePanelLegSelected event is raised, the duration item of the selected leg is shown.
        /// </summary>
        private void VoyageService_VoyagePanelLegSelected(object sender, VoyageLeg selectedLeg)
        {
            // The leg's own item is shown, so edits through the setters write straight into that
            // leg's object.
            _voyageDurationItem = selectedLeg.VoyageDurationItem;
            Refresh();
        }

        /// <summary>
        /// When VoyageSelected event is raised, the duration item of the whole voyage is shown.
        /// </summary>
        private void VoyageService_VoyageSelected(object sender)
        {
            _voyageDurationItem = VoyageService.Voyage.VoyageDurationItem;
            Refresh();
        }

        /// <summary>
        /// Uses the e arugment within VoyageHasChanged. 
        /// </summary>
        /// <param name="e">
        /// If the voyage has no legs the control is disabled.
        /// If Calculated, the control is enabled and shows the duration item of the whole voyage.
        /// </param>
        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            // Legless is checked first. With legs, any reason other than Calculated leaves the
            // shown item and the enabled state as they were.
            if (VoyageService.Voyage.Legless)
            {
                IsEnabled = false;
            }
            else if (e.Reason == VoyageChangeReason.Calculated)
            {
                IsEnabled = true;

                // After a calculation the whole voyage is shown again, whichever leg was selected
                // before.
                _voyageDurationItem = VoyageService.Voyage.VoyageDurationItem;
                Refresh();
            }
        }

        /// <summary>
        /// Lets the user know when settings have changed but not recalculated.
        /// </summary>
        public bool UpdateRequired
        {
            get => _updateRequired;
            set
            {
                _updateRequired = value;

                // The values are dimmed to a quarter opacity, with the recalculation text shown on
                // top until this is cleared.
                if (_updateRequired)
                {
                    tbRecalc.Visibility = System.Windows.Visibility.Visible;
                    gridDuration.Opacity = 0.25;
                }
                else
                {
                    tbRecalc.Visibility = System.Windows.Visibility.Collapsed;
                    gridDuration.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Checks if there is a number more than the amount of deciaml places stipulated within the number.
        /// </summary>
        /// <param name="num">Number.</param>
        /// <param name="numOfDp">The amount of decmail places to be checked for.</param>
        /// <returns>True if more dp, false if not.</returns>
        private bool NumIsMoreThanCertaindp(double num, int numOfDp)
        {
            //convert to decimal
            decimal value = (decimal)num;
            //power the number
            decimal step = (decimal)Math.Pow(10, -numOfDp);

            // return the remainder if remainder is unwanted than true

            return value % step > 0;
        }

        /// <summary>
        /// Notifies the bindings of all displayed values.
        /// </summary>
        private void Refresh()
        {
            // In design mode no notifications are raised.
            if (!UtilsCode.IsInDesignMode)
            {
                // Every property is raised, so any single edit also refreshes the derived ETD, ETA
                // and steaming time.
                NotifyPropertyChanged(nameof(FromPort));
                NotifyPropertyChanged(nameof(FromPortArrival));
                NotifyPropertyChanged(nameof(ArrivalTimeZone));
                NotifyPropertyChanged(nameof(DelayDays));
                NotifyPropertyChanged(nameof(DelayHours));
                NotifyPropertyChanged(nameof(Etd));
                NotifyPropertyChanged(nameof(DepatureTimeZone));
                // Raising Speed and Weather re-runs their getters, which also resets the decimal
                // digits shown.
                NotifyPropertyChanged(nameof(Speed));
                NotifyPropertyChanged(nameof(Weather));
                NotifyPropertyChanged(nameof(Distance));
                NotifyPropertyChanged(nameof(SteamingTime));
                NotifyPropertyChanged(nameof(Eta));
                NotifyPropertyChanged(nameof(EtaTimeZone));
                NotifyPropertyChanged(nameof(ToPort));
                NotifyPropertyChanged(nameof(IsFromPortArrivalReadOnly));
            }
        }
    }
}
