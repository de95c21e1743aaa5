/*
 * Converts between DayOfWeek values and English day names in both directions, using three lookup
 * tables built once in the static constructor. ToString picks the full-name or abbreviation table
 * by Style, then applies Case. tryParse lowercases its input and looks it up in a table of
 * lowercase full names and short forms. It neither trims nor partly matches its input.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.Utilities.Time
{
    public static class DayOfWeekUtil
    {
        public enum Style
        {
            full,
            abbreviation
        }

        public enum Case
        {
            upper, lower, title
        }

        /// <summary>
        /// Both name tables store title case, which is exactly what ToString returns for
        /// Case.title.
        /// </summary>
        static Dictionary<DayOfWeek, string> dayToAbbreviations;
        static Dictionary<DayOfWeek, string> dayToFullName;
        /// <summary>
        /// Keys are all lowercase and give some days several short forms: Tuesday has three keys,
        /// Thursday four, and every other day two, eighteen in all. Callers must lowercase before
        /// looking up.
        /// </summary>
        static Dictionary<string, DayOfWeek> nameToDayOfWeek;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static DayOfWeekUtil()
        {
            dayToAbbreviations = new Dictionary<DayOfWeek, string>();
            dayToAbbreviations.Add(DayOfWeek.Sunday, "Sun");
            dayToAbbreviations.Add(DayOfWeek.Monday, "Mon");
            dayToAbbreviations.Add(DayOfWeek.Tuesday, "Tue");
            dayToAbbreviations.Add(DayOfWeek.Wednesday, "Wed");
            dayToAbbreviations.Add(DayOfWeek.Thursday, "Thu");
            dayToAbbreviations.Add(DayOfWeek.Friday, "Fri");
            dayToAbbreviations.Add(DayOfWeek.Saturday, "Sat");

            dayToFullName = new Dictionary<DayOfWeek, string>();
            dayToFullName.Add(DayOfWeek.Sunday, "Sunday");
            dayToFullName.Add(DayOfWeek.Monday, "Monday");
            dayToFullName.Add(DayOfWeek.Tuesday, "Tuesday");
            dayToFullName.Add(DayOfWeek.Wednesday, "Wednesday");
            dayToFullName.Add(DayOfWeek.Thursday, "Thursday");
            dayToFullName.Add(DayOfWeek.Friday, "Friday");
            dayToFullName.Add(DayOfWeek.Saturday, "Saturday");

            nameToDayOfWeek = new Dictionary<string, DayOfWeek>();
            nameToDayOfWeek.Add("sunday", DayOfWeek.Sunday);
            nameToDayOfWeek.Add("sun", DayOfWeek.Sunday);
            nameToDayOfWeek.Add("monday", DayOfWeek.Monday);
            nameToDayOfWeek.Add("mon", DayOfWeek.Monday);
            nameToDayOfWeek.Add("tuesday", DayOfWeek.Tuesday);
            nameToDayOfWeek.Add("tues", DayOfWeek.Tuesday);
            nameToDayOfWeek.Add("tue", DayOfWeek.Tuesday);
            nameToDayOfWeek.Add("wednesday", DayOfWeek.Wednesday);
            nameToDayOfWeek.Add("weds", DayOfWeek.Wednesday);
            nameToDayOfWeek.Add("wed", DayOfWeek.Wednesday);
            nameToDayOfWeek.Add("thursday", DayOfWeek.Thursday);
            nameToDayOfWeek.Add("thurs", DayOfWeek.Thursday);
            nameToDayOfWeek.Add("thur", DayOfWeek.Thursday);
            nameToDayOfWeek.Add("thu", DayOfWeek.Thursday);
            nameToDayOfWeek.Add("friday", DayOfWeek.Friday);
            nameToDayOfWeek.Add("fri", DayOfWeek.Friday);
            nameToDayOfWeek.Add("saturday", DayOfWeek.Saturday);
            nameToDayOfWeek.Add("sat", DayOfWeek.Saturday);
        }

        /// <summary>
        /// Lowercases, then looks up, so "THURS" and "Thurs" both give Thursday. "Th" matches no
        /// key and gives false with dayOfWeek set to null. A null str throws NullReferenceException
        /// from ToLower instead of returning false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Boolean tryParse(String str, out DayOfWeek? dayOfWeek)
        {
            DayOfWeek val;
            if(nameToDayOfWeek.TryGetValue(str.ToLower(), out val) == true)
            {
                dayOfWeek = val;
                return(true);
            }

            dayOfWeek = null;
            return(false);
        }
        /// <summary>
        /// ToString(Wednesday, abbreviation, upper) reads "Wed" from the abbreviation table and
        /// returns "WED"; with Case.lower it would return "wed".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String ToString(DayOfWeek dayOfWeek, Style style, Case strCase)
        {
            String str = null;
            Dictionary<DayOfWeek, String> dict = null;

            switch    (style)
            {
                case Style.full:
                    dict = dayToFullName;
                    break;
                case Style.abbreviation:
                    dict = dayToAbbreviations;
                    break;
            }

            str = dict[dayOfWeek];

            switch (strCase)
            {
                case Case.lower:
                    return (str.ToLower());
                case Case.upper:
                    return (str.ToUpper());
                // Title case needs no change, because the tables already store that form.
                case Case.title:
                    break;
            }

            return(str);
        }

    }
}
