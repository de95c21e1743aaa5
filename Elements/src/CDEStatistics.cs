/*
 * Collects one element's statistics as its values are standardized. attach copies the element's
 * name, ID and kind, and must come first, because update branches on that kind. Each update counts
 * the element's current state and, for an accepted value, folds in its number or date. Numbers are
 * kept as a running count, sum and sum of squares, from which the mean and deviation are derived
 * on demand. The string properties give "" when nothing was accepted.
 */
namespace Elements
{
    using System;
    using System.Collections.Generic;

    using Belsarel.IElements;

    /// <summary>
    /// Counts one element's states and sums its accepted values: numbers (sum, min, max, mean and
    /// sample standard deviation) or dates and times (earliest and latest).
    /// </summary>
    public class CDEStatistics : ICDEStatistics
    {
        /// <summary>
        /// A state never seen reads as 0 through getCount.
        /// </summary>
        private Dictionary<CDEState, int> counts = new Dictionary<CDEState, int>();
        /// <summary>
        /// Counts accepted numeric values only, unlike TotalCount, which counts every update.
        /// </summary>
        private int numValues;
        private double sum;
        private double sumSquares;

        public string Name { get; private set; }
        public string cdeID { get; private set; }
        public bool IsNumeric { get; private set; }
        public bool IsDateTime { get; private set; }
        public int TotalCount { get; private set; }
        public double? Sum { get; private set; }
        public double? Min { get; private set; }
        public double? Max { get; private set; }
        public DateTime? MinDateTime { get; private set; }
        public DateTime? MaxDateTime { get; private set; }
        public object tag { get; set; }

        /// <summary>
        /// For the values 2, 4 and 9 this is 15 / 3 = 5.
        /// </summary>
        public double? Mean { get { return numValues == 0 ? null : sum / numValues; } }

        public double? StdDev
        {
            get
            {
                if (numValues == 0) return null;
                // One value has no spread; this also avoids dividing by n − 1 = 0.
                if (numValues == 1) return 0;
                double mean = sum / numValues;
                // Sample variance from the running sums, (Σx² − n·mean²)/(n − 1): for 2, 4 and 9
                // that is (101 − 75) / 2 = 13, giving about 3.61. Max stops rounding from passing
                // a tiny negative to Sqrt, which would return NaN.
                return Math.Sqrt(Math.Max(0, (sumSquares - numValues * mean * mean) / (numValues - 1)));
            }
        }

        public string SumString { get { return format(Sum); } }
        public string MeanString { get { return format(Mean); } }
        public string StdDevString { get { return format(StdDev); } }
        public string MinString { get { return IsDateTime ? format(MinDateTime) : format(Min); } }
        public string MaxString { get { return IsDateTime ? format(MaxDateTime) : format(Max); } }

        public int getCount(CDEState type)
        {
            int n;
            counts.TryGetValue(type, out n);
            return n;
        }

        public void attach(ICDE cde)
        {
            Name = cde.Name;
            cdeID = cde.ID;
            IsNumeric = cde.IsNumeric;
            IsDateTime = cde.IsDateTime;
        }

        public void update(ICDE cde)
        {
            // Empty and invalid values are counted here too, before the early return.
            counts[cde.State] = getCount(cde.State) + 1;
            TotalCount++;
            if (cde.State != CDEState.ok)
            {
                return;
            }
            if (IsNumeric)
            {
                // The cast reaches the internal numericValue, so update needs an element derived
                // from CDE.
                double x = ((CDE)cde).numericValue;
                numValues++;
                sum += x;
                sumSquares += x * x;
                // Sum stays null until a value is accepted, so SumString shows "" for a column
                // with no accepted values.
                Sum = sum;
                Min = Min.HasValue ? Math.Min(Min.Value, x) : x;
                Max = Max.HasValue ? Math.Max(Max.Value, x) : x;
            }
            else if (IsDateTime)
            {
                DateTime t = ((CDE)cde).dateTimeValue;
                // The first accepted value sets both bounds; later ones replace a bound only when
                // they pass it.
                MinDateTime = MinDateTime.HasValue && MinDateTime.Value <= t ? MinDateTime : t;
                MaxDateTime = MaxDateTime.HasValue && MaxDateTime.Value >= t ? MaxDateTime : t;
            }
        }

        private static string format(double? x)
        {
            // Groups thousands and keeps up to two decimals with the current culture's separators;
            // in English 1234.5 shows as 1,234.5.
            return x.HasValue ? x.Value.ToString("#,0.##") : "";
        }

        /// <summary>
        /// A time of day alone, a date alone, or both.
        /// </summary>
        private static string format(DateTime? t)
        {
            if (!t.HasValue) return "";
            // A value on the first day of year 1 is shown as a time alone; that is the date
            // DateTimeBase keeps when only a time was parsed, and midnight on any other day shows
            // the date alone.
            if (t.Value.Date == DateTime.MinValue.Date) return t.Value.ToString("HH:mm:ss");
            return t.Value.ToString(t.Value.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
        }
    }
}
