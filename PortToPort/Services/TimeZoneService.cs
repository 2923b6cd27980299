using System;
using Zalvedor.Core.Geo;

namespace PortToPort.Services
{
	public static class TimeZoneService
	{
		/// <summary>Converts a source datetime to the desired point on Earth (e.g. Souce[PST] to Destination [CST]).
		/// </summary>
		public static DateTime ConvertDatetimeToDatetimeAtPoint(DateTime dt, TimeZoneInfo sourceTz, GeoPoint destinationGPt)
		{
			TimeZoneInfo destinationTz = DALRIVIO.Utilities.TimeZones.TimeZone.GetTimeZoneAtPoint(destinationGPt.LatGeodetic.Degrees, destinationGPt.Lon.Degrees);

			// Check if the DateTime dt is invalid or ambiguous, due to a DST transition or error in datetime.
			dt = AdvanceToNextValidDateTime(dt, sourceTz);

			// Now that we are sure the dt is valid, convert it to the destination tz.
			return TimeZoneInfo.ConvertTime(dt, sourceTz, destinationTz);
		}

		public static DateTime AdvanceToNextValidDateTime(this DateTime dt, TimeZoneInfo tz)
		{
			DateTime returnVal = dt;
			int offset = 0;

			// This steps forward in 5-minute increments from the original time until it falls in
			// neither a skipped gap nor a repeated hour. ConvertTime throws for invalid source
			// times.
			while (tz.IsInvalidTime(returnVal) || tz.IsAmbiguousTime(returnVal))
			{
				offset += 5;
				returnVal = dt.AddMinutes(offset);
			}

			return returnVal;
		}

		public static string DisplayOffset(double offset)
		{
			// Hours and minutes are formatted separately, so 5.5 gives "+05:30" and -3.5 gives
			// "-03:30".
			double offsetHours = Math.Truncate(offset);
			string hoursPart = offsetHours.ToString("+00;-00");
			offsetHours = Math.Abs((offset - offsetHours) * 60);
			string minsPart = offsetHours.ToString("00");
			return hoursPart + ":" + minsPart;
		}
	}

}
