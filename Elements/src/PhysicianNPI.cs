/*
 * Recognizes a value with a single pattern, keeps the text of group 0, and writes it back
 * unchanged through its only rep.
 */
namespace Elements
{
    using System;
    using System.Text.RegularExpressions;
    using Belsarel.Utilities;

    using Belsarel.IElements;

    internal class PhysicianNPI : CDE
    {
        string val;

        #region Regex

        protected static Regex r1 = null;

        #endregion

        public PhysicianNPI()
        {
            this.addMatch(ref r1, match1, "PhysicianNPI_1");

            reps.Add("1234567890", f1);
        }

        private bool match1(string str)
        {
            bool matched = true;
            match = r1.Match(str);
            if (match.Success)
            {
                // Group 0 is stored as is, so the formatter echoes exactly what was matched.
                val = grp(0);
            }
            else
            {
                matched = false;
            }
            return matched;
        }

        private string f1()
        {
            // String.Format writes a null val as an empty string.
            return String.Format("{0}", val);
        }
    }
}
