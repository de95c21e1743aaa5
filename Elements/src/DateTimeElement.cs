namespace Elements
{
    using System;
    using System.Text.RegularExpressions;

    using Belsarel.IElements;

    /// <summary>
    /// A date with a time of day. Known to the factory as "DateTime"; the class has another name
    /// so that System.DateTime stays visible to the other elements.
    /// </summary>
    public class DateTimeElement : DateTimeBase
    {
        private static Regex r1;
        private static Regex r2;

        public DateTimeElement()
        {
            this.addMatch(ref r1, match1, "DateTime_1");
            this.addMatch(ref r2, match2, "DateTime_2");

            reps.Add("YYYY-MM-DD HH:MM:SS", f1);
            reps.Add("MM-DD-YYYY HH:MM:SS", f2);
            reps.Add("YYYY-MM-DDTHH:MM:SS", f3);

            this.definePresetRep(RepPreset.minimum, "YYYY-MM-DD HH:MM:SS");
            this.definePresetRep(RepPreset.medium, "YYYY-MM-DD HH:MM:SS");
            this.definePresetRep(RepPreset.maximum, "YYYY-MM-DD HH:MM:SS");
        }

        public override string Name { get { return "DateTime"; } }

        private bool match1(string str)
        {
            // M/D/YYYY or M-D-YYYY, then the time.
            match = r1.Match(str);
            return match.Success && convertDate(grp(2), grp(1), grp(3)) && convertTime(grp(4), grp(5), grp(6), grp(7));
        }
        private bool match2(string str)
        {
            // YYYY-MM-DD, then the time.
            match = r2.Match(str);
            return match.Success && convertDate(grp(3), grp(2), grp(1)) && convertTime(grp(4), grp(5), grp(6), "");
        }

        private string f1()
        {
            return String.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", year, month, day, hour, minute, second);
        }
        private string f2()
        {
            return String.Format("{1:00}-{2:00}-{0} {3:00}:{4:00}:{5:00}", year, month, day, hour, minute, second);
        }
        private string f3()
        {
            return String.Format("{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}", year, month, day, hour, minute, second);
        }
    }
}
