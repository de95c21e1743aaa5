/*
 * Reads a time with two match methods and writes hour, minute and second, which are inherited from
 * DateTimeBase, in three layouts. Only the second match method passes a fourth group to
 * convertTime.
 */
namespace Elements
{
    using System;
    using System.Text.RegularExpressions;

    using Belsarel.IElements;

    /// <summary>
    /// A time of day, 24-hour or with AM/PM, with or without seconds.
    /// </summary>
    public class Time : DateTimeBase
    {
        private static Regex r1;
        private static Regex r2;

        public Time()
        {
            this.addMatch(ref r1, match1, "Time_1");
            this.addMatch(ref r2, match2, "Time_2");

            reps.Add("HH:MM:SS", f1);
            reps.Add("HH:MM", f2);
            reps.Add("H:MM AM", f3);

            this.definePresetRep(RepPreset.minimum, "HH:MM");
            this.definePresetRep(RepPreset.medium, "HH:MM:SS");
            this.definePresetRep(RepPreset.maximum, "HH:MM:SS");
        }

        private bool match1(string str)
        {
            match = r1.Match(str);
            return match.Success && convertTime(grp(1), grp(2), grp(3), "");
        }
        private bool match2(string str)
        {
            match = r2.Match(str);
            return match.Success && convertTime(grp(1), grp(2), grp(3), grp(4));
        }

        private string f1()
        {
            return String.Format("{0:00}:{1:00}:{2:00}", hour, minute, second);
        }
        private string f2()
        {
            // Drops the seconds, so 14:05:30 shows as 14:05.
            return String.Format("{0:00}:{1:00}", hour, minute);
        }
        private string f3()
        {
            // Maps hours 0–23 onto a 12-hour clock: 0 gives (0+11)%12+1 = 12 AM, 12 gives 12 PM
            // and 13 gives 1 PM.
            return String.Format("{0}:{1:00} {2}", (hour + 11) % 12 + 1, minute, hour < 12 ? "AM" : "PM");
        }
    }
}
