namespace Elements
{
    using System;

    /// <summary>
    /// Base of the date and time elements: the parts of the last value accepted.
    /// </summary>
    public abstract class DateTimeBase : CDE
    {
        protected int year = 1;
        protected int month = 1;
        protected int day = 1;
        protected int hour;
        protected int minute;
        protected int second;

        // Indexed by the month number, so index 0 is unused.
        protected readonly string[] monthNames = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        protected readonly string[] monthAbbreviations = { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        public override bool IsDateTime { get { return true; } }

        internal override DateTime dateTimeValue { get { return new DateTime(year, month, day, hour, minute, second); } }

        /// <summary>
        /// Takes day, month (a number, or an English name or abbreviation in any case) and year;
        /// false when they make no real date.
        /// </summary>
        protected bool convertDate(string d, string m, string y)
        {
            int dd, mm, yy;
            if (!int.TryParse(m, out mm))
            {
                mm = Array.FindIndex(monthNames, x => x.Length > 0 && string.Equals(x, m, StringComparison.OrdinalIgnoreCase));
                if (mm < 0) mm = Array.FindIndex(monthAbbreviations, x => x.Length > 0 && string.Equals(x, m, StringComparison.OrdinalIgnoreCase));
            }
            if (!int.TryParse(d, out dd) || !int.TryParse(y, out yy) || mm < 1 || mm > 12 || yy < 1 || yy > 9999
                || dd < 1 || dd > DateTime.DaysInMonth(yy, mm))
            {
                return false;
            }
            day = dd;
            month = mm;
            year = yy;
            return true;
        }

        /// <summary>
        /// Takes hour, minute, optional second and optional AM/PM marker ("" for a 24-hour time);
        /// false when they make no real time.
        /// </summary>
        protected bool convertTime(string h, string m, string s, string ampm)
        {
            int hh = int.Parse(h), mm = int.Parse(m), ss = s.Length == 0 ? 0 : int.Parse(s);
            if (ampm.Length > 0)
            {
                if (hh < 1 || hh > 12) return false;
                hh = hh % 12 + (char.ToUpperInvariant(ampm[0]) == 'P' ? 12 : 0);
            }
            if (hh > 23 || mm > 59 || ss > 59)
            {
                return false;
            }
            hour = hh;
            minute = mm;
            second = ss;
            return true;
        }
    }
}
