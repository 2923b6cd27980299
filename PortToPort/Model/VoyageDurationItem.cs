/*
 * Holds the timing of one voyage leg or of a whole voyage, and works out departure, arrival and
 * steaming time from the arrival, port delay, distance, speed and a weather percentage. Items are
 * linked through the shared VoyageService.Voyage. The whole-voyage item's arrival and delay flow
 * to the first leg, and each change to delay, speed or weather re-chains the legs so that each leg
 * starts at the previous leg's arrival. A leg's arrival is computed, while the whole-voyage
 * arrival is stored and is overwritten with the last leg's arrival on each re-chain. Each setter
 * raises change notifications for all the timing properties together.
 */
using DALRIVIO.Utilities.TimeZones;
using Zalvedor.Core.Geo;
using PortToPort.Annotations;
using PortToPort.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PortToPort.Model
{
    public class VoyageDurationItem : INotifyPropertyChanged
    {
        private DateTimeInTimeZone _fromPortArrival;
        private TimeSpan _inPortDelay;
        /// <summary>
        /// Stored arrival, read only by the whole-voyage item; a leg's Eta ignores it and computes
        /// its own.
        /// </summary>
        private DateTimeInTimeZone _eta;

        /// <summary>
        /// Leaves IsWholeVoyage false and Speed zero, so Eta reports DateTime.MaxValue until a
        /// speed above 0.9 is set.
        /// </summary>
        public VoyageDurationItem()
        {
            FromPortArrival = new DateTimeInTimeZone(DateTime.Now, TimeZoneInfo.Local);
        }

        /// <summary>
        /// Port names and positions stay null when the voyage has no from or to port. The Speed and
        /// FromPortArrival setters act on whatever VoyageService.Voyage currently holds, and the
        /// arrival is pushed into that voyage's first leg.
        /// </summary>
        public VoyageDurationItem(Voyage voy)
        {
            IsWholeVoyage = true;
            FromPortName = voy.FromPort?.Name;
            FromPosition = voy.FromPort?.Position;
            ToPortName = voy.ToPort?.Name;
            ToPosition = voy.ToPort?.Position;
            TotalDistance = voy.Distance;
            Speed = VoyageService.DefaultSpeed;
            FromPortArrival = new DateTimeInTimeZone(DateTime.Now, TimeZoneInfo.Local);
        }

        /// <summary>
        /// Unlike the voyage constructor, this reads the leg's ports without null checks.
        /// </summary>
        public VoyageDurationItem(VoyageLeg leg)
        {
            IsWholeVoyage = false;
            VoyageLeg = leg;
            FromPortName = leg.FromPort.Name;
            FromPosition = leg.FromPort.Position;
            ToPortName = leg.ToPort.Name;
            ToPosition = leg.ToPort.Position;
            TotalDistance = leg.Distance;
            Speed = VoyageService.DefaultSpeed;
            FromPortArrival = new DateTimeInTimeZone(DateTime.Now, TimeZoneInfo.Local);
        }

        public bool IsWholeVoyage { get; set; }

        public string RoutingOptions { get; set; }

        public string FromPortName { get; set; }
        public GeoPoint? FromPosition { get; set; }

        public string ToPortName { get; set; }
        public GeoPoint? ToPosition { get; set; }

        public double TotalDistance { get; set; }
        public DateTimeInTimeZone FromPortArrival
        {
            get => _fromPortArrival;
            set
            {
                _fromPortArrival = value;

                // The whole-voyage arrival becomes the first leg's arrival, and the re-chain then
                // moves every later leg.
                if (IsWholeVoyage && VoyageService.Voyage != null)
                {
                    var firstLeg = VoyageService.Voyage.FirstOrDefault();
                    if (firstLeg != null)
                    {
                        firstLeg.VoyageDurationItem.FromPortArrival = _fromPortArrival;
                    }

                    ResetLegsFromPortArrival();
                }

                NotifyPropertiesChanged();
            }
        }

        public TimeSpan InPortDelay
        {
            get => _inPortDelay;
            set
            {
                _inPortDelay = value;

                if (IsWholeVoyage && VoyageService.Voyage != null)
                {
                    var firstLeg = VoyageService.Voyage.FirstOrDefault();
                    if (firstLeg != null)
                    {
                        firstLeg.VoyageDurationItem.InPortDelay = _inPortDelay;
                    }
                }

                // This runs for legs as well, so a changed delay on one leg shifts the departure
                // and arrival of every leg after it.
                ResetLegsFromPortArrival();
                NotifyPropertiesChanged();
            }
        }

        /// <summary>
        /// Shows days and two-digit hours, and drops minutes; for example, 1 day 6 hours shows as
        /// 1.06.
        /// </summary>
        public string DisplayDelay => _inPortDelay.ToString("d\\.hh");

        /// <summary>
        /// Departure keeps the arrival's time zone.
        /// </summary>
        public DateTimeInTimeZone Etd => new DateTimeInTimeZone(FromPortArrival.DateTime + InPortDelay, FromPortArrival.TimeZone);

        public DateTimeInTimeZone Eta
        {
            get
            {
                if (IsWholeVoyage)
                {
                    // must be set manually
                    return _eta;
                }

                // A speed of 0.9 or less in magnitude yields DateTime.MaxValue rather than
                // dividing by a near-zero speed, and so does a start at DateTime.MaxValue, the
                // unknown arrival of an earlier leg.
                if (Math.Abs(Speed) > 0.9 && FromPortArrival.DateTime != DateTime.MaxValue)
                {
                    // Hours are distance over speed, stretched by the weather percentage and then
                    // turned into minutes; for example, 50 nm at 11 knots with 0% weather gives
                    // about 272.73 minutes.
                    var legSteamingMinutes = (TotalDistance / Speed) * (1 + (WeatherFactor / 100)) * 60;
                    // Rounds on the fractional part, half up, so 272.73 becomes 273 and 272.4
                    // becomes 272.
                    var steamingMinutesInt = (int)( (legSteamingMinutes - Math.Truncate(legSteamingMinutes)) >= 0.5 ? Math.Ceiling(legSteamingMinutes) : Math.Floor(legSteamingMinutes));

                    // Both positions must have values, because reading Value on an empty one
                    // throws.
                    var fromTimeZone = DALRIVIO.Utilities.TimeZones.TimeZone.GetTimeZoneAtPoint(FromPosition.Value.LatGeodetic.Degrees, FromPosition.Value.Lon.Degrees);
                    var toTimeZone = DALRIVIO.Utilities.TimeZones.TimeZone.GetTimeZoneAtPoint(ToPosition.Value.LatGeodetic.Degrees, ToPosition.Value.Lon.Degrees);

                    var arrivalDateTime = Etd.DateTime.AddMinutes(steamingMinutesInt).AdvanceToNextValidDateTime(fromTimeZone);

                    // The arrival is converted from the departure's zone into the destination
                    // port's zone, so Eta shows local time at the destination.
                    return new DateTimeInTimeZone(TimeZoneInfo.ConvertTime(arrivalDateTime, Etd.TimeZone, toTimeZone), toTimeZone);
                }
                else
                    return new DateTimeInTimeZone(DateTime.MaxValue, TimeZoneInfo.Local);
            }
            // must be set manually
            set
            {
                _eta = value;
                NotifyPropertiesChanged();
            }
        }

        private double _speed;
        public double Speed
        {
            get => _speed;
            set
            {
                _speed = value;

                ResetLegsFromPortArrival();
                NotifyPropertiesChanged();
            }
        }

        /// <summary>
        /// Average speed is the voyage distance over the hours from the voyage Etd to its Eta; for
        /// example, 240 nm in 20 hours gives 12 knots. If Etd and Eta are equal, the division is by
        /// zero hours.
        /// </summary>
        internal void RecalculateWholeVoyageAverageSpeed()
        {
            var vEta = VoyageService.Voyage.VoyageDurationItem.Eta;
            var vEtd = VoyageService.Voyage.VoyageDurationItem.Etd;
            var ttlDuration = vEta.Subtract(vEtd);
            var ttlSpeed = VoyageService.Voyage.Distance / ttlDuration.TotalHours;

            VoyageService.Voyage.VoyageDurationItem.Speed = ttlSpeed;
        }

        /// <summary>
        /// Acts only on the whole-voyage item. Each leg's Speed setter re-chains all legs, so the
        /// chain is rebuilt once per leg.
        /// </summary>
        internal void SetAllVoyageLegsToVoyageSpeed()
        {
            if (IsWholeVoyage) VoyageService.Voyage.ForEach(leg => leg.VoyageDurationItem.Speed = Speed);
        }

        private double _weatherFactor;
        public double WeatherFactor
        {
            get => _weatherFactor;
            set
            {
                _weatherFactor = value;

                ResetLegsFromPortArrival();
                NotifyPropertiesChanged();
            }
        }

        /// <summary>
        /// Takes a distance-weighted mean of the leg percentages, divided by the whole-voyage
        /// TotalDistance. For example, legs of 100 nm at 10% and 300 nm at 20% in a 400 nm voyage
        /// give 2.5 + 15 = 17.5%.
        /// </summary>
        internal void RecalculateWholeVoyageAverageWeather()
        {
            VoyageService.Voyage.VoyageDurationItem.WeatherFactor =
                VoyageService.Voyage.Sum(x => x.VoyageDurationItem.WeatherFactor * (x.VoyageDurationItem.TotalDistance / VoyageService.Voyage.VoyageDurationItem.TotalDistance));
        }

        internal void SetAllVoyageLegsToVoyageWeather()
        {
            if (IsWholeVoyage) VoyageService.Voyage.ForEach(leg => leg.VoyageDurationItem.WeatherFactor = WeatherFactor);
        }

        /// <summary>
        /// Etd, Eta and SteamingTime have no setters, so they are announced here whenever any input
        /// changes; DisplayDelay and DisplayDistance are not included.
        /// </summary>
        private void NotifyPropertiesChanged()
        {
            OnPropertyChanged(nameof(FromPortArrival));
            OnPropertyChanged(nameof(InPortDelay));
            OnPropertyChanged(nameof(Etd));
            OnPropertyChanged(nameof(WeatherFactor));
            OnPropertyChanged(nameof(Speed));
            OnPropertyChanged(nameof(SteamingTime));
            OnPropertyChanged(nameof(Eta));
        }

        public string DisplayDistance => TotalDistance.ToString("N2");

        /// <summary>
        /// Shows days, hours and minutes; for example, 9 h 10 min shows as 0.09:10.
        /// </summary>
        public string SteamingTime => Eta.Subtract(Etd).ToString("d\\.hh\\:mm");

        public double SeaSpeed { get; set; }

        public VoyageLeg VoyageLeg { get; set; }

        #region Private methods

        /// <summary>
        /// Walks the legs in order and gives each the previous leg's Eta as its arrival, starting
        /// from the whole-voyage arrival. A leg with an unknown (MaxValue) arrival passes MaxValue
        /// on to all later legs. The last leg's Eta becomes the whole-voyage Eta, or the voyage's
        /// own arrival if it has no legs.
        /// </summary>
        private void ResetLegsFromPortArrival()
        {
            if (VoyageService.Voyage == null) return;

            var startTime = VoyageService.Voyage.VoyageDurationItem.FromPortArrival;

            foreach (var leg in VoyageService.Voyage)
            {
                leg.VoyageDurationItem.FromPortArrival = startTime;

                startTime = leg.VoyageDurationItem.Eta;
            }

            VoyageService.Voyage.VoyageDurationItem.Eta = startTime;
        }

        #endregion // Private methods
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // Events
    }
}
