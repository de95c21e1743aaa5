/*
 * Reads a signed number with either of two registered match methods and writes it back in one of
 * three layouts. A successful match leaves the parsed value in val, and the layout methods format
 * that val. The constructor gives each match method a static regex and a name through addMatch,
 * keys the layouts by sample text, then picks a layout for each preset.
 */
namespace Elements
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    using Belsarel.IElements;

    /// <summary>
    /// A signed number, with or without thousands separators and decimals. Known to the factory as
    /// "Decimal".
    /// </summary>
    public class DecimalNumber : CDE
    {
        decimal val;

        private static Regex r1;
        private static Regex r2;

        public DecimalNumber()
        {
            this.addMatch(ref r1, match1, "Decimal_1");
            this.addMatch(ref r2, match2, "Decimal_2");

            reps.Add("1234.5", f1);
            reps.Add("1,234.5", f2);
            reps.Add("1234.50", f3);

            this.definePresetRep(RepPreset.minimum, "1234.5");
            this.definePresetRep(RepPreset.medium, "1234.5");
            this.definePresetRep(RepPreset.maximum, "1,234.5");
        }

        public override string Name { get { return "Decimal"; } }
        public override bool IsNumeric { get { return true; } }
        /// <summary>
        /// A cast from decimal to double keeps only about 15 to 17 significant digits, so a long
        /// value such as 0.1234567890123456789 loses its tail here.
        /// </summary>
        internal override double numericValue { get { return (double)val; } }

        private bool match1(string str)
        {
            match = r1.Match(str);
            // InvariantCulture fixes the point as the decimal separator on any machine.
            // NumberStyles.Number also allows a sign, surrounding spaces and thousands separators.
            return match.Success && decimal.TryParse(grp(1), NumberStyles.Number, CultureInfo.InvariantCulture, out val);
        }
        private bool match2(string str)
        {
            // Thousands separators are dropped before parsing.
            match = r2.Match(str);
            return match.Success && decimal.TryParse(grp(1).Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out val);
        }

        private string f1()
        {
            // The 28 optional places cover every scale a decimal can hold and drop trailing zeros:
            // 1234.50 gives 1234.5, and 1234 gives 1234 with no point.
            return val.ToString("0.############################", CultureInfo.InvariantCulture);
        }
        private string f2()
        {
            return val.ToString("#,0.############################", CultureInfo.InvariantCulture);
        }
        private string f3()
        {
            // Rounds to two places, so 1234.567 gives 1234.57.
            return val.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
