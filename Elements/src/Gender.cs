/*
 * Recognizes a sex written as one of four word pairs and writes it back in any of the four pairs.
 * On a successful match, each match method stores its Regex result in the inherited match field
 * and sets val. val becomes true when the captured word, lower-cased, is the first word of its
 * pair (male, M, man or boy), and false for anything else captured. The formatters only read val,
 * so the pair used for input need not be the one used for output. All presets choose M/F.
 */
namespace Elements
{
    using System;
    using System.Text.RegularExpressions;

    using Belsarel.IElements;

    internal class Gender : CDE
    {
        /// <summary>
        /// True stands for the first word of each pair. A failed match leaves the previous value,
        /// and before any match the field is false.
        /// </summary>
        bool val;

        private static Regex r1;
        private static Regex r2;
        private static Regex r3;
        private static Regex r4;

        public Gender()
        {
            this.addMatch(ref r1, match1, "Gender_1");
            this.addMatch(ref r2, match2, "Gender_2");
            this.addMatch(ref r3, match3, "Gender_3");
            this.addMatch(ref r4, match4, "Gender_4");

            reps.Add("male/female", f1);
            reps.Add("M/F", f2);
            reps.Add("man/woman", f3);
            reps.Add("boy/girl", f4);

            this.definePresetRep(RepPreset.minimum, "M/F");
            this.definePresetRep(RepPreset.medium, "M/F");
            this.definePresetRep(RepPreset.maximum, "M/F");
        }
        private bool match1(string str)
        {
            bool matched = true;
            match = r1.Match(str);
            if (match.Success)
            {
                // The comparison uses the word the pattern matched, so surrounding white space
                // (e.g. " male") does not change the sex.
                this.val = grp(1).ToLower() == "male";
            }
            else
            {
                matched = false;
            }

            return matched;
        }
        private bool match2(string str)
        {
            bool matched = true;
            match = r2.Match(str);
            if (match.Success)
            {
                // For example, "F" lowers to "f", which is not "m", so val becomes false.
                this.val = grp(1).ToLower() == "m";
            }
            else
            {
                matched = false;
            }

            return matched;
        }
        private bool match3(string str)
        {
            bool matched = true;
            match = r3.Match(str);
            if (match.Success)
            {
                val = grp(1).ToLower() == "man";
            }
            else
            {
                matched = false;
            }

            return matched;
        }
        private bool match4(string str)
        {
            bool matched = true;
            match = r4.Match(str);
            if (match.Success)
            {
                val = grp(1).ToLower() == "boy";
            }
            else
            {
                matched = false;
            }

            return matched;
        }

        /// <summary>
        /// Before any successful match val is false, so this gives "female".
        /// </summary>
        private string f1()
        {
            if (val)
            {
                return "male";
            }
            else
            {
                return "female";
            }
        }

        private string f2()
        {
            if (val)
            {
                return "M";
            }
            else
            {
                return "F";
            }
        }

        private string f3()
        {
            if (val)
            {
                return "man";
            }
            else
            {
                return "woman";
            }
        }

        private string f4()
        {
            if (val)
            {
                return "boy";
            }
            else
            {
                return "girl";
            }
        }
    }
}
