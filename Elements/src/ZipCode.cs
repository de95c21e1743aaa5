/*
 * Recognizes a ZIP code written with or without an extension, keeping the main part and the
 * extension apart. A match succeeds only when the pattern matches and d.Contains accepts the main
 * part. The two formatters then write the main part alone, or the main part with an extension. All
 * presets choose the five-character form.
 */
namespace Elements
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Belsarel.Utilities;

    using Belsarel.IElements;

    internal class ZipCode : CDE
    {
        private string main;
        private string extension;

        #region Regex

        protected static Regex r1 = null;
        protected static Regex r2 = null;

        #endregion

        public ZipCode()
        {
            this.db = "Common\\zipCode.db";

            this.addMatch(ref r1, match1, "ZipCode_1");
            this.addMatch(ref r2, match2, "ZipCode_2");

            reps.Add("xxxxx", f1);
            reps.Add("xxxxx-xxxx", f2);

            this.definePresetRep(RepPreset.minimum, "xxxxx");
            this.definePresetRep(RepPreset.medium, "xxxxx");
            this.definePresetRep(RepPreset.maximum, "xxxxx");
        }

        private bool match1(string str)
        {
            bool matched = true;

            match = r1.Match(str);
            if (match.Success)
            {
                main = grp(0);
                // The extension is reset so that f2 after a short match writes "-0000" instead of
                // an earlier extension.
                extension = "";

                // When this check fails the match is reported as failed, but main and extension
                // have already been overwritten.
                if (!d.Contains(main))
                {
                    matched = false;
                }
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
                main = grp(1);
                extension = grp(2);

                // As in match1, a rejected main part still leaves main and extension overwritten.
                if (!d.Contains(main))
                {
                    matched = false;
                }
            }
            else
            {
                matched = false;
            }
            return matched;
        }

        private string f1()
        {
            return String.Format("{0}", main);
        }

        private string f2()
        {
            string ans;
            // An empty extension, set by match1, is written as "0000", so this layout always has a
            // dash and a four-character tail.
            if (this.extension == "")
            {
                ans = String.Format("{0}-0000", main);
            }
            else
            {
                ans = String.Format("{0}-{1}", main, extension);
            }
            return ans;

        }
    }
}
