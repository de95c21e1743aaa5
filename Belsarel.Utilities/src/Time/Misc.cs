using System;
using System.Collections.Generic;
using System.Linq;
using TX = Belsarel.Utilities;

namespace Belsarel.Utilities.Time
{
	/// <summary>
	///	Collection of miscellaneous time functions
	/// </summary>
	public static class Misc
	{
		/// <summary>
		/// Keyed by DateTime.Month, which is always 1 to 12, so every lookup in getMonthFromDate
		/// finds an entry.
		/// </summary>
		private static Dictionary<int, string> months = new Dictionary<int, string>();
		/// <summary>
		/// Unix epoch with Kind Unspecified; subtraction ignores Kind, so callers must pass UTC
		/// values for the result to match JavaScript's UTC milliseconds.
		/// </summary>
		private static readonly DateTime JavaScriptBaseDate = new DateTime(1970, 1, 1);

		/// <summary>
		/// Filled once by the static constructor; the dictionary is only read afterwards.
		/// </summary>
		static Misc(){
			months.Add(1, "Jan");
			months.Add(2, "Feb");
			months.Add(3, "Mar");
			months.Add(4, "Apr");
			months.Add(5, "May");
			months.Add(6, "Jun");
			months.Add(7, "Jul");
			months.Add(8, "Aug");
			months.Add(9, "Sep");
			months.Add(10, "Oct");
			months.Add(11, "Nov");
			months.Add(12, "Dec");
		}

		/// <summary>
		/// Utility function to easily convert from integers to TimeSpans defined in seconds
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public static TimeSpan seconds(int x){
			// Seconds above 59 roll over into minutes and hours, so seconds(90) is 1 minute 30
			// seconds; negative values give a negative span.
			return new TimeSpan(0, 0, x);
		}

		/// <summary>
		/// Utility function to easily convert from integers to TimeSpans defined in minutes
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public static TimeSpan minutes(int x){
			// Minutes above 59 roll over into hours, so minutes(150) is 2 hours 30 minutes.
			return new TimeSpan(0, x, 0);
		}

		/// <summary>
		/// Utility function to easily determine which month is associated with a DateTime object.
		/// 
		/// This is useful for LAS files that don't provide years, but just months and days.
		/// </summary>
		/// <param name="d">DateTime object to be converted to month abbreviation</param>
		/// <returns>3-char abbreviation of month (e.g. 'Jan', 'Feb', 'Mar', etc. )</returns>
		public static string getMonthFromDate(DateTime d){
			return months[d.Month];
		}

		/// <summary>
		///	Utility function to easily determine the difference between dates in days
		/// </summary>
		/// <param name="from">DateTime object that starts the range.</param>
		/// <param name="to">DateTime object that ends the range.</param>
		/// <returns>Total difference in days reported as a double</returns>
		public static double getElapsedDays(DateTime from, DateTime to){
			// Negative when to is earlier than from; fractional parts are kept, so twelve hours
			// gives 0.5.
			return to.Subtract(from).TotalDays;
		}

		/// <summary>
		///	Utility function to easily determine the difference between dates in hours.
		/// </summary>
		/// <param name="from">DateTime object that starts the range.</param>
		/// <param name="to">DateTime object that ends the range.</param>
		/// <returns>Total difference in hours reported as a double</returns>
		public static double getElapsedHours(DateTime from, DateTime to){
			return to.Subtract(from).TotalHours;
		}

		/// <summary>
		/// Utility function to easily determine the difference between dates in total minutes.
		/// </summary>
		/// <param name="from">DateTime object that starts the range.</param>
		/// <param name="to">DateTime object that ends the range.</param>
		/// <returns>Total difference in minutes reported as a double.</returns>
		public static double getElapsedMinutes(DateTime from, DateTime to){
			return to.Subtract(from).TotalMinutes;
		}

		/// <summary>
		///	Utility function to easily determine if a DateTime object is between a range.
		/// </summary>
		/// <param name="x">DateTime object that is to be checked.</param>
		/// <param name="from">DateTime object that starts the range.</param>
		/// <param name="to">DateTime object that stops the range.</param>
		/// <param name="inclusive">True means that range checked includes the 'from' and 'to' dates.  False means that the dates will not be included.</param>
		/// <returns>True if x is between from and to.</returns>
		public static bool isBetween(DateTime x, DateTime from, DateTime to, bool inclusive){
			// Compared through fractional TotalMinutes, so the result matches comparing the
			// instants directly. If from is later than to, no x can satisfy both tests and the
			// result is false.
			if (inclusive)
				return x.Subtract(from).TotalMinutes >= 0 && x.Subtract(to).TotalMinutes <= 0;
			else
				return x.Subtract(from).TotalMinutes > 0 && x.Subtract(to).TotalMinutes < 0;
		}

		/// <summary>
		/// Utility function to easily determine if a TimeSpan object is between a range.
		/// </summary>
		/// <param name="x">TimeSpan object that is to be checked.</param>
		/// <param name="from">TimeSpan object that starts the range.</param>
		/// <param name="to">TimeSpan object that stops the range.</param>
		/// <param name="inclusive">True means that range checked includes the 'from' and 'to' dates.  False means that the dates will not be included.</param>
		/// <returns>True if x is between from and to.</returns>
		public static bool isBetween(TimeSpan x, TimeSpan from, TimeSpan to, bool inclusive){
			if (inclusive)
				return x.Subtract(from).TotalMinutes >= 0 && x.Subtract(to).TotalMinutes <= 0;
			else
				return x.Subtract(from).TotalMinutes > 0 && x.Subtract(to).TotalMinutes < 0;
		}

		/// <summary>
		///	Helper function to determine if the DateTime object is within plus/minus a range defined by a TimeSpan.
		/// </summary>
		/// <param name="x">DateTime object that is to be tested.</param>
		/// <param name="target">DateTime object that is the center of the range to check.</param>
		/// <param name="delta">TimeSpan object that defines the offset from the range.</param>
		/// <param name="inclusive">True means that the end points of the range are inclusive.  False means that the range is exclusive.</param>
		/// <returns></returns>
		public static bool isWithin(DateTime x, DateTime target, TimeSpan delta, bool inclusive){
			// A negative delta swaps the ends, making the range empty so the result is false.
			// target plus or minus delta throws when it leaves the DateTime range.
			return isBetween(x, target - delta, target + delta, inclusive);
		}

		/// <summary>
		/// Helper function to determine if the TimeSpand object is within plus/minus a range defined by another TimeSpan.
		/// </summary>
		/// <param name="x">TimeSpan object that is to be tested.</param>
		/// <param name="target">TimeSpan object that is the center of the range to check.</param>
		/// <param name="delta">TimeSpan object that defines the offset from the range.</param>
		/// <param name="inclusive">True means that the end points of the range are inclusive.  False means that the range is exclusive.</param>
		/// <returns></returns>
		public static bool isWithin(TimeSpan x, TimeSpan target, TimeSpan delta, bool inclusive){
			return isBetween(x, target - delta, target + delta, inclusive);
		}

		/// <summary>
		/// Helper function to determine if the DateTime object is after a specified date.
		/// </summary>
		/// <param name="x">DateTime object to be tested.</param>
		/// <param name="target">DateTime object that starts the range.</param>
		/// <param name="inclusive">True means that the end point of the range is inclusive.  False means that the range is exclusive.</param>
		/// <returns></returns>
		public static bool isAfter(DateTime x, DateTime target, bool inclusive){
			if (inclusive)
				return x.Subtract(target).TotalMinutes >= 0;
			else
				return x.Subtract(target).TotalMinutes > 0;
		}

		/// <summary>
		/// Helper function to determine if the TimeSpan object is after a specified date.
		/// </summary>
		/// <param name="x">TimeSpan object to be tested.</param>
		/// <param name="target">TimeSpan object that starts the range.</param>
		/// <param name="inclusive">True means that the end point of the range is inclusive.  False means that the range is exclusive.</param>
		/// <returns></returns>
		public static bool isAfter(TimeSpan x, TimeSpan target, bool inclusive){
			if (inclusive)
				return x.Subtract(target).TotalMinutes >= 0;
			else
				return x.Subtract(target).TotalMinutes > 0;
		}

		/// <summary>
		/// Helper function to determine if the DateTime object is before a specified date.
		/// </summary>
		/// <param name="x">DateTime object that is to be tested.</param>
		/// <param name="target">DateTime object that defines the terminating range.</param>
		/// <param name="inclusive">True means that the end point of the range is inclusive.  False means that the range is exclusive.</param>
		/// <returns></returns>
		public static bool isBefore(DateTime x, DateTime target, bool inclusive){
			if (inclusive)
				return x.Subtract(target).TotalMinutes <= 0;
			else
				return x.Subtract(target).TotalMinutes < 0;
		}

		/// <summary>
		/// Helper function to determine if the TimeSpan object is before a specified time.
		/// </summary>
		/// <param name="x">TimeSpan object that is to be tested.</param>
		/// <param name="target">TimeSpan object that defines the terminating range.</param>
		/// <param name="inclusive">True means that the end point of the range is inclusive.  False means that the range is exclusive.</param>
		/// <returns></returns>
		public static bool isBefore(TimeSpan x, TimeSpan target, bool inclusive){
			if (inclusive)
				return x.Subtract(target).TotalMinutes <= 0;
			else
				return x.Subtract(target).TotalMinutes < 0;
		}

		/// <summary>
		/// Utility function that permits easy calculation of offsets from a DateTime object by a fractional number of days.
		/// </summary>
		/// <param name="from">DateTime object that is used as a base to perform calculation on.</param>
		/// <param name="duration">Fractional number of days to add to the given DateTime object.  If you wish to subtract number
		/// of days, simply use a negative number to denote the direction for calculation.</param>
		/// <returns>DateTime adjusted by the fractional number of days.</returns>
		public static DateTime addDays(DateTime from, double duration){
			// The duration is converted to whole minutes and truncated toward zero, so anything
			// under a minute is dropped: 0.0005 days (43.2 seconds) adds nothing, and 1.5 days
			// adds 2160 minutes. The int cast limits duration to about plus or minus 1.49 million
			// days.
			TimeSpan t = new TimeSpan(0, 0, (int)(duration * 24 * 60), 0);
			return from.Add(t);
		}

        /// <summary>
        /// Utility function that returns a timestamp that javascript will properly interpret
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static long ToJavascriptUTC(DateTime x)
        {
            // Whole milliseconds since the epoch, truncated toward zero; dates before 1970 give
            // negative values.
            return (long)(x - JavaScriptBaseDate).TotalMilliseconds;
        }

		/// <summary>
		/// Inverse of ToJavascriptUTC. The result has Kind Unspecified, and values outside the
		/// DateTime range throw.
		/// </summary>
		public static DateTime fromJavascriptUTC(long ms){
			long ticks = ms * TimeSpan.TicksPerMillisecond;
			return new DateTime(ticks + JavaScriptBaseDate.Ticks);
		}

	}
}
