/*
 * Shows a load line zone's name and description and works out which season type (tropical, summer
 * or winter) applies on the date chosen in the date picker. Setting LoadlineZone, picking a date
 * or changing the ship-length choice all lead to SetLoadlineZoneType. That method has
 * GetSeasonIntervalsForShipLength parse the zone description into LlzTypeByDateRange entries, then
 * takes the first entry whose day-and-month span holds the date. The result sets the height of a
 * fill graphic and a label. The zone is kept in _llZone between calls, and nothing changes on
 * screen until both a zone and a date are present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using DALRIVIO.Navvie;
using PortToPort.Classes;

namespace PortToPort.UserControls
{
    public partial class UcLoadlineZone : UserControl
    {
        #region private classes

        /// <summary>
        /// One season type with its span, held as month and day only; the year of the stored dates
        /// plays no part in any check.
        /// </summary>
        private class LlzTypeByDateRange
        {
            public LlzTypeByDateRange(DateTime startDate, DateTime endDate, string typeName)
            {
                StartDate = startDate;
                EndDate = endDate;
                TypeName = typeName;
            }

            public DateTime StartDate { get; private set; }
            public DateTime EndDate { get; private set; }
            public string TypeName { get; private set; }

            /// <summary>
            /// Compares month and day only. A span whose start month is earlier goes straight to
            /// the helper. A span whose start month is later wraps past year end and is split in
            /// two: 16 October to 15 April becomes 16 Oct–31 Dec and 1 Jan–15 Apr. For 3 February
            /// the first part fails, since month 2 is neither 10, strictly between 10 and 12, nor
            /// 12. The second passes, since 2 lies strictly between 1 and 4.
            /// </summary>
            public bool IsDateInRange(DateTime date)
            {
                if (StartDate.Month == EndDate.Month)
                {
                    if (StartDate.Day == EndDate.Day)
                    {
                        return true;
                    }

                    if (date.Month == StartDate.Month)
                    {
                        if (date.Day >= StartDate.Day && date.Day <= EndDate.Day)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                if (StartDate.Month < EndDate.Month)
                {
                    return IsDateInRangeWhereStartDateAndEndDateAreInSameYear(date, StartDate, EndDate);
                }

                var startDate1 = StartDate;
                var endDate1 = new DateTime(StartDate.Year, 12, 31);
                
                var startDate2 = new DateTime(EndDate.Year, 1, 1);
                var endDate2 = EndDate;

                var dateRange1Bool = IsDateInRangeWhereStartDateAndEndDateAreInSameYear(date, startDate1, endDate1);
                var dateRange2Bool = IsDateInRangeWhereStartDateAndEndDateAreInSameYear(date, startDate2, endDate2);
                return dateRange1Bool || dateRange2Bool;
            }

            /// <summary>
            /// A date matches when it is in the start month on or after the start day, in a month
            /// strictly between the two, or in the end month on or before the end day; the caller
            /// supplies a start month before the end month.
            /// </summary>
            private bool IsDateInRangeWhereStartDateAndEndDateAreInSameYear(DateTime date, DateTime startDate, DateTime enddate)
            {
                if (date.Month == startDate.Month && date.Day >= startDate.Day)
                {
                    return true;
                }

                if (date.Month > startDate.Month && date.Month < enddate.Month)
                {
                    return true;
                }

                if (date.Month == enddate.Month && date.Day <= enddate.Day)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region fields

        private Zone _llZone;

        #endregion

        #region constructor

        public UcLoadlineZone()
        {
            // A culture built by name is writable, unlike the shared current culture, so its date
            // format can be replaced below.
            var dateCulture = new CultureInfo(CultureInfo.CurrentCulture.Name);

            InitializeComponent();

            if (!UtilsCode.IsInDesignMode)
            {
                // A new DateTimeFormatInfo is culture-independent, so the month abbreviations the
                // picker shows come from the invariant culture.
                var customDateTimeFormatInfo = new DateTimeFormatInfo
                {
                    ShortDatePattern = "dd-MMM-yyyy", 
                    ShortTimePattern = "HH:mm"
                };

                dateCulture.DateTimeFormat = customDateTimeFormatInfo;

                dpDate.Culture = dateCulture;
            }

            // Every date change re-evaluates the zone type; the handler itself returns early in
            // design mode.
            dpDate.SelectionChanged += DpDateSelectionChanged;
        }

        #endregion

        public string AsciiPosition
        {
            get => tbLLPosition.Text;
            set => tbLLPosition.Text = value;
        }

        public DateTime SelectedDate
        {
            // SelectedDate on the picker is nullable, so this throws InvalidOperationException
            // when no date is selected.
            get => dpDate.SelectedDate.Value;
            set => dpDate.SelectedDate = value;
        }

        /// <summary>
        /// Assigning a zone shows its name and description and recomputes the type at once; a null
        /// value fails on value.Name.
        /// </summary>
        public Zone LoadlineZone
        {
            get => _llZone;
            set
            {
                _llZone = value;
                tbLLGovZone.Text = string.Format("{0}\r\n\r\n{1}", value.Name, value.Description);
    
                SetLoadlineZoneType();
            }
        }

        private void SetLoadlineZoneType()
        {
            // With no date selected, or no zone yet, the earlier result stays on screen.
            if (!dpDate.SelectedDate.HasValue || _llZone == null)
            {
                return;
            }

            // Index 0 of the length combo box selects the over-100 m intervals; the description is
            // parsed again on every call.
            var dateRangesToUse = GetSeasonIntervalsForShipLength(_llZone.Description, cbLength.SelectedIndex == 0);

            string zoneType = null;
            
            // The first matching span wins, so overlapping spans resolve in the order the
            // description lists them.
            foreach (var dateRange in dateRangesToUse)
            {
                if (dateRange.IsDateInRange(dpDate.SelectedDate.Value))
                {
                    // Trimmed because the type name keeps the spaces left over from the comma
                    // split.
                    zoneType = dateRange.TypeName.Trim();
                    break;
                }
            }

            // Matching is exact and case-sensitive. Any other name, or no span holding the date,
            // falls to the default case, which collapses the fill to zero height and clears the
            // label. Width stays 191 throughout; only the height varies, tallest for tropical and
            // lowest for winter.
            switch (zoneType)
            {
                case "TROPICAL":
                    LLGraphicFill.Height = 78;
                    LLGraphicFill.Width = 191;
                    tbLLActiveZone.Text = "Tropical";
                    break;

                case "SUMMER":
                    LLGraphicFill.Height = 55;
                    LLGraphicFill.Width = 191;
                    tbLLActiveZone.Text = "Summer";
                    break;

                case "WINTER":
                    LLGraphicFill.Height = 33;
                    LLGraphicFill.Width = 191;
                    tbLLActiveZone.Text = "Winter";
                    break;

                default:
                    LLGraphicFill.Height = 0;
                    LLGraphicFill.Width = 191;
                    tbLLActiveZone.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Expects comma-separated entries of the form TYPE: d Month to d Month, with several spans
        /// joined by " and ", e.g. SUMMER: 16 April to 15 October, WINTER: 16 October to 15 April.
        /// A description starting with ( holds per-length variants separated by ; and each prefixed
        /// (&gt;100m) or (&lt;=100m).
        /// </summary>
        private List<LlzTypeByDateRange> GetSeasonIntervalsForShipLength(string zoneDescription, bool longerThan100m)
        {
            string zoneDescriptionToUse = null;

            if (zoneDescription.StartsWith("("))
            {
                var zoneDescriptions = zoneDescription.Split(';').ToList();
                zoneDescriptions.ForEach(x => x.Trim());

                foreach(var zoneDescriptionForShipLength in zoneDescriptions)
                {
                    var trimmedZoneDescription = zoneDescriptionForShipLength.Trim();

                    // Only the first variant whose prefix fits the length is used, and only the
                    // text after its first ) is kept.
                    if ((longerThan100m && trimmedZoneDescription.StartsWith("(>100m)")) ||
                        (!longerThan100m && trimmedZoneDescription.StartsWith("(<=100m)")))
                    {
                        // Strip off the first part
                        zoneDescriptionToUse = trimmedZoneDescription.Split(')')[1].Trim();
                        break;
                    }
                }
            }
            else
            {
                zoneDescriptionToUse = zoneDescription;
            }

            var seasonThings = zoneDescriptionToUse.Split(',').ToList();
            seasonThings.ForEach(x => x.Trim());

            var llzTypeByDateRanges = new List<LlzTypeByDateRange>();
            
            foreach (var seasonThing in seasonThings)
            {
                var zoneAndDateRangeInfo = seasonThing.Split(':').ToList();
                zoneAndDateRangeInfo.ForEach(x => x.Trim());
                var llzTypeName = zoneAndDateRangeInfo[0];

                var dateRanges = zoneAndDateRangeInfo[1].Split(new[] { " and " }, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (var dateRange in dateRanges)
                {
                    var startAndEndDateInfo = dateRange.Split(new[] { " to " }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    var startDateInfo = startAndEndDateInfo[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var endDateInfo = startAndEndDateInfo[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Full English month names are parsed, so April gives 4; in each token pair
                    // the day comes first and the month second.
                    var startDateMonth = DateTime.ParseExact(startDateInfo[1], "MMMM", CultureInfo.CreateSpecificCulture("en-GB")).Month;
                    var endDateMonth = DateTime.ParseExact(endDateInfo[1], "MMMM", CultureInfo.CreateSpecificCulture("en-GB")).Month;

                    // A day written with a slash, such as 28/29, is replaced by 29 through the out
                    // argument, which writes straight into the array element.
                    if (startDateInfo[0].Contains("/"))
                    {
                        HandleAnyLeapDays(out startDateInfo[0]);
                    }

                    if (endDateInfo[0].Contains("/"))
                    {
                        HandleAnyLeapDays(out endDateInfo[0]);
                    }

                    // Year 2000 is a leap year, so 29 February builds a valid date; the year is
                    // otherwise ignored in matching.
                    var startDate = new DateTime(2000, startDateMonth, int.Parse(startDateInfo[0]));
                    var endDate = new DateTime(2000, endDateMonth, int.Parse(endDateInfo[0]));

                    llzTypeByDateRanges.Add(new LlzTypeByDateRange(startDate, endDate, llzTypeName));
                }
            }

            return llzTypeByDateRanges;
        }

        private void HandleAnyLeapDays(out string leapDay)
        {
            // Treat a day given as "a/b" as the leap day
            leapDay = "29";
        }

        private void DpDateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UtilsCode.IsInDesignMode)
            {
                // Happens only at design time
                return;
            }

            SetLoadlineZoneType();
        }

        private void CbLengthSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Recomputes with the new length choice once a zone has been assigned.
            if (LoadlineZone != null)
            {
                SetLoadlineZoneType();
            }
        }
    }
}
