/*
 * Represents one calendar quarter and converts it to and from text and month numbers. A static
 * constructor fills every lookup table once, before first use. One table maps months 1–12 to
 * quarters. Four tables map each quarter to a display form. Another maps sixteen lowercase
 * spellings back to quarters. Each instance holds a single value: ToString picks a table by Style
 * and then applies a Case, and the static parsers go through the lowercase table or a parsed
 * date's month.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.Utilities.Time
{
    public class Quarter
    {
        public enum Values
        {
            Q1, Q2, Q3, Q4
        };

        public enum Style
        {
            _Q1, _1, _1st, _first
        }

        public enum Case
        {
            upper,
            lower,
            title,
            Default
        }

        /// <summary>
        /// Keys are 1 through 12 only, so any other month number makes the indexer lookups in
        /// fromMonth and tryParseFromDate throw KeyNotFoundException.
        /// </summary>
        static Dictionary<int, Values> monthConvert = new Dictionary<int, Values>();
        static Dictionary<Values, string> _QStrings = new Dictionary<Values, string>();
        static Dictionary<Values, string> NumberStrings= new Dictionary<Values, string>();
        static Dictionary<Values, string> stStrings = new Dictionary<Values, string>();
        static Dictionary<Values, string> firstString = new Dictionary<Values, string>();

        /// <summary>
        /// Every key is lowercase, so input must be lowercased before lookup for mixed-case text
        /// such as "Q1" to match.
        /// </summary>
        static Dictionary<string, Values> parseStrings = new Dictionary<string, Values>();



        static Quarter()
        {

            monthConvert.Add(1, Values.Q1);
            monthConvert.Add(2, Values.Q1);
            monthConvert.Add(3, Values.Q1);
            monthConvert.Add(4, Values.Q2);
            monthConvert.Add(5, Values.Q2);
            monthConvert.Add(6, Values.Q2);
            monthConvert.Add(7, Values.Q3);
            monthConvert.Add(8, Values.Q3);
            monthConvert.Add(9, Values.Q3);
            monthConvert.Add(10, Values.Q4);
            monthConvert.Add(11, Values.Q4);
            monthConvert.Add(12, Values.Q4);

            _QStrings.Add(Values.Q1, "Q1");
            _QStrings.Add(Values.Q2, "Q2");
            _QStrings.Add(Values.Q3, "Q3");
            _QStrings.Add(Values.Q4, "Q4");

            NumberStrings.Add(Values.Q1, "1");
            NumberStrings.Add(Values.Q2, "2");
            NumberStrings.Add(Values.Q3, "3");
            NumberStrings.Add(Values.Q4, "4");

            stStrings.Add(Values.Q1, "1st");
            stStrings.Add(Values.Q2, "2nd");
            stStrings.Add(Values.Q3, "3rd");
            stStrings.Add(Values.Q4, "4th");

            firstString.Add(Values.Q1, "first");
            firstString.Add(Values.Q2, "second");
            firstString.Add(Values.Q3, "third");
            firstString.Add(Values.Q4, "fourth");
            

			
            parseStrings.Add("q1", Values.Q1);
            parseStrings.Add("1", Values.Q1);
            parseStrings.Add("1st", Values.Q1);
            parseStrings.Add("first", Values.Q1);
            parseStrings.Add("q2", Values.Q2);
            parseStrings.Add("2", Values.Q2);
            parseStrings.Add("2nd", Values.Q2);
            parseStrings.Add("second", Values.Q2);            
            parseStrings.Add("q3", Values.Q3);
            parseStrings.Add("3", Values.Q3);
            parseStrings.Add("3rd", Values.Q3);
            parseStrings.Add("third", Values.Q3);
            parseStrings.Add("q4", Values.Q4);
            parseStrings.Add("4", Values.Q4);
            parseStrings.Add("4th", Values.Q4);
            parseStrings.Add("fourth", Values.Q4);               
                        

        }


        private Values _val;
        public Values val
        {
            get { return _val; }
            set { _val = value; }
        }

        /// <summary>
        /// With no argument the quarter starts as Q1.
        /// </summary>
        public Quarter()
        {
            val = Values.Q1;
        }

        public Quarter(Values val)
        {
            this.val = val;
        }

        /// <summary>
        /// Looks up str exactly as given, so "q1" works but "Q1" or "First" throws
        /// KeyNotFoundException; tryParse lowercases first and reports failure instead of throwing.
        /// </summary>
        public Quarter(string str)
        {
            val = parseStrings[str];
        }

        public override string ToString()
        {
            return _QStrings[val];
        }

        /// <summary>
        /// Chooses the table for style, then adjusts case; for Q3, _1st with upper gives "3RD", and
        /// _first with lower gives "third". Both title and Default return the table text unchanged.
        /// </summary>
        public string ToString(Style style, Case strCase = Case.Default)
        {
            string str;

            Dictionary<Values, string> dct = null;

            switch (style)
            {
                case Style._Q1:
                    dct = _QStrings;
                    break;
                case Style._1:
                    dct = NumberStrings;
                    break;
                case Style._1st:
                    dct = stStrings;
                    break;
                case Style._first:
                    dct = firstString;
                    break;
            }



            str = dct[val];


            switch (strCase)
            {
                case Case.upper:
                    return str.ToUpper();
                case Case.lower:
                    return str.ToLower();
                case Case.title:
                    return str;

	
            }

            return str;
        }

        #region QUATER PARSING FUNCTIONS
        /// <summary>
        /// Lowercases the input before lookup, so "Q2", "SECOND" and "2nd" all give Q2. Unknown
        /// text returns false with quarter set to null.
        /// </summary>
        public static bool tryParse(string quarterString, out Quarter quarter)
        {
            Quarter.Values val;

            if (parseStrings.TryGetValue(quarterString.ToLower(), out val))
            {
                quarter = new Quarter(val);
                return true;
            }
            quarter = null;
            return false;
        }

        /// <summary>
        /// Accepts any text DateTime.TryParse understands under the current culture and keeps only
        /// its month; a date in month 8 gives Q3. On failure quarter is still set to Q1, so the
        /// return value must be checked.
        /// </summary>
        public static bool tryParseFromDate(string dateString, out Quarter.Values quarter)
        {
            DateTime dt;

            if (DateTime.TryParse(dateString, out dt))
            {
                int month = dt.Month;
                quarter = monthConvert[month];
                return true;
            }

            quarter = Values.Q1;
            return false;
        }
        /// <summary>
        /// For example, 11 gives Q4, and 0 or 13 throw from the month lookup.
        /// </summary>
        public static Quarter fromMonth(int month)
        {
            return new Quarter(monthConvert[month]);
        }
        #endregion

    }

}
