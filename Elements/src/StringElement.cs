/*
 * Keeps the text captured by its one pattern and gives it back unchanged, upper-cased or
 * lower-cased. Every preset uses the unchanged form.
 */
namespace Elements
{
    using System;
    using System.Text.RegularExpressions;

    using Belsarel.IElements;

    /// <summary>
    /// Any non-empty text. Known to the factory as "String".
    /// </summary>
    public class StringElement : CDE
    {
        string val;

        private static Regex r1;

        public StringElement()
        {
            this.addMatch(ref r1, match1, "String_1");

            reps.Add("as is", f1);
            reps.Add("UPPER CASE", f2);
            reps.Add("lower case", f3);

            this.definePresetRep(RepPreset.minimum, "as is");
            this.definePresetRep(RepPreset.medium, "as is");
            this.definePresetRep(RepPreset.maximum, "as is");
        }

        public override string Name { get { return "String"; } }

        private bool match1(string str)
        {
            match = r1.Match(str);
            if (match.Success)
            {
                // val is written only when the match succeeds, so a failed match leaves the last
                // good value in place.
                val = grp(1);
            }
            return match.Success;
        }

        private string f1()
        {
            return val;
        }
        private string f2()
        {
            return val.ToUpperInvariant();
        }
        private string f3()
        {
            return val.ToLowerInvariant();
        }
    }
}
