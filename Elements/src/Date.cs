/*
 * Recognizes a date written in any of seven text patterns and writes it back out in one of five
 * named layouts. The constructor registers each pattern's regex field and match method through
 * addMatch. It adds each layout's formatter to reps under that layout's name and points all three
 * presets at the year-first layout. A match method stores the Regex result in the inherited match
 * field and hands three capture groups to convertDate. The formatters and getVal then read the
 * inherited year, month and day.
 */
namespace Elements
{
    using System;
    using System.Text.RegularExpressions;

    using Belsarel.IElements;

    public class Date : DateTimeBase
    {
        /// <summary>
        /// The seven pattern fields are static, so every Date instance shares them. Each is passed
        /// by ref to addMatch and must hold a Regex before its match method runs.
        /// </summary>
        private static Regex r1;
        private static Regex r2;
        private static Regex r3;
        private static Regex r4;
        private static Regex r5;
        private static Regex r6;
        private static Regex r7;


        public Date()
        {
            this.addMatch(ref r1, match1, "Date_1");
            this.addMatch(ref r2, match2, "Date_2");
            this.addMatch(ref r3, match3, "Date_3");
            this.addMatch(ref r4, match4, "Date_4");
            this.addMatch(ref r5, match5, "Date_5");
            this.addMatch(ref r6, match6, "Date_6");
            this.addMatch(ref r7, match7, "Date_7");

            // These keys are the names that definePresetRep below refers to, so the strings must
            // be spelled alike.
            reps.Add("MM-DD-YYYY", f1);
            reps.Add("YYYY-MM-DD", f2);
            reps.Add("YYYYMMDD", f3);
            reps.Add("Jan 1, 2000", f4);
            reps.Add("January 1, 2000", f5);

            this.definePresetRep(RepPreset.minimum, "YYYY-MM-DD");
            this.definePresetRep(RepPreset.medium, "YYYY-MM-DD");
            this.definePresetRep(RepPreset.maximum, "YYYY-MM-DD");

        }

        public DateTime getVal()
        {
            // Builds midnight of that day; the DateTime constructor throws
            // ArgumentOutOfRangeException if the month or day is out of range for the year.
            return new DateTime(year, month, day, 0, 0, 0);
        }

        private bool match1(string str)
        {
            match = r1.Match(str);
            // Because of the short-circuit &&, convertDate runs only on a successful match. Groups
            // go in as 2, 1, 3, so this pattern's second capture becomes convertDate's first
            // argument.
            return match.Success && convertDate(grp(2), grp(1), grp(3));
        }
        private bool match2(string str)
        {
            match = r2.Match(str);
            return match.Success && convertDate(grp(2), grp(1), grp(3));
        }
        private bool match3(string str)
        {
            match = r3.Match(str);
            // Here the captures go to convertDate in their own order, 1, 2, 3.
            return match.Success && convertDate(grp(1), grp(2), grp(3));
        }
        private bool match4(string str)
        {
            match = r4.Match(str);
            return match.Success && convertDate(grp(1), grp(2), grp(3));
        }
        private bool match5(string str)
        {
            match = r5.Match(str);
            // This pattern's captures are passed in reverse, 3, 2, 1.
            return match.Success && convertDate(grp(3), grp(2), grp(1));
        }
        private bool match6(string str)
        {
            match = r6.Match(str);
            return match.Success && convertDate(grp(2), grp(1), grp(3));
        }
        private bool match7(string str)
        {
            match = r7.Match(str);
            return match.Success && convertDate(grp(2), grp(1), grp(3));
        }

        private string f1()
        {
            // Month and day are padded to two digits (month 3 prints as "03"); the year is printed
            // with no padding.
            return String.Format("{0:00}-{1:00}-{2}", month, day, year);
        }
        private string f2()
        {
            return String.Format("{0}-{1:00}-{2:00}", year, month, day);
        }
        private string f3()
        {
            // The argument indexes put the year first, so month 3 and day 7 follow it as "0307",
            // with no separators.
            return String.Format("{2}{0:00}{1:00}", month, day, year);
        }
        private string f4()
        {
            // monthAbbreviations and monthNames are indexed by the month number directly, so the
            // arrays must keep something at index 0 or be offset to match.
            return String.Format("{0} {1}, {2}", this.monthAbbreviations[month], this.day, this.year);
        }
        private string f5()
        {
            // The day is not padded in either word form, unlike the numeric layouts.
            return String.Format("{0} {1}, {2}", this.monthNames[month], this.day, this.year);
        }
    }
}
