/*
 * Guesses how a delimited text sample is laid out and splits lines into fields. discover reads the
 * header row and scores each candidate delimiter with two checks: testDelimitedRow asks whether
 * the header fits the pattern, and testFormat asks whether the next lines agree on a field count.
 * It keeps the best candidate in a FileFormat and then tries each text qualifier with it.
 * parseLine is the one splitter behind testFormat, countFields and the qualifier check, so its
 * rules decide every field count here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Belsarel.Utilities
{
    public static class FileParser
    {
        public enum SampleSource
        {
            File,
            String
        }
        /// <summary>
        /// Marker for "no text qualifier"; testDelimitedRow and parseLine take their unqualified
        /// branch by comparing against it, and discover returns it when no qualifier is chosen.
        /// </summary>
        public static char EMPTY_CHAR;

        /// <summary>
        /// Matches the whole row against a regex built from the delimiter and qualifier; true means
        /// the row reads as a run of fields separated by the delimiter.
        /// </summary>
        private static bool testDelimitedRow(string str, char fieldDelimiter, char textQualifier)
        {
            bool success = false;
            if (textQualifier == EMPTY_CHAR) //non-text qualified
            {            
                // The pattern is repeated (run of non-delimiters, then delimiter or end of line);
                // Regex.Escape makes characters such as '|' match literally.
                string regex = string.Format(@"^(([^{0}]*)({0}|$))*$", Regex.Escape(new string(fieldDelimiter, 1)));
                Regex r = new Regex(regex);
                Match m = r.Match(str);
                success = m.Success;
            }
            else //text qualified
            {
                string quotedField = string.Format(@"{0}[^{0}]*{0}", textQualifier);
                string nonQuotedField = string.Format(@"[^{0}{1}]*", fieldDelimiter, textQualifier);
                // Each field is tried first as qualified text (qualifier, no qualifier inside,
                // qualifier) and otherwise as a bare field holding neither delimiter nor
                // qualifier, so a qualifier in the middle of a bare field makes the row fail.
                string regex = string.Format(@"^(?:(?:({1})|({2}))({0}|$))*$", Regex.Escape(new string(fieldDelimiter, 1)), quotedField, nonQuotedField);
                Regex r = new Regex(regex);
                Match m = r.Match(str);
                success = m.Success;
                if (success)
                {
                    // A match that never used the quoted alternative is rejected, so a qualifier
                    // counts only if it actually surrounds a field: for name,"x,y",z with '"' the
                    // middle field sets group 1 and the row passes, while with '\'' every field is
                    // bare and the row fails.
                    success = m.Groups[1].Success;
                }                
            }
            return success;
        }

        /// <summary>
        /// Returns false on an empty sample; otherwise true unless the data lines among the first
        /// numLinesToTest lines disagree on how many fields parseLine finds.
        /// </summary>
        public static bool testFormat(string sample, char fieldDelimiter, char textQualifier, int numLinesToTest)
        {
            bool passes = true;

            if (sample.Length == 0)
            {
                return false;
            }

            List<string> lines = new List<string>();
            StringReader sr = new StringReader(sample);
            int numLines = 0;
            string line;
            while ((line = sr.ReadLine()) != null && numLines < numLinesToTest)
            {
                lines.Add(line);
                numLines++;
            }

            int numTokensSeen = -1;
            for (int i = 1; i < lines.Count; i++) //start at 1 because header is overly fussy regarding these things
            {
                List<string> tokens = parseLine(lines[i], fieldDelimiter, textQualifier);

                if (numTokensSeen == -1)
                {
                    numTokensSeen = tokens.Count;
                }
                else if (numTokensSeen != tokens.Count)
                {
                    passes = false;
                }   
            }
            return passes;
        }

        public static int countFields(string line, char fieldDelimiter, char textQualifier)
        {
            return parseLine(line, fieldDelimiter, textQualifier).Count;

        }

        /// <summary>
        /// Discovers the format of delimited text. Tries each candidate delimiter on the header row and on the
        /// first few lines of the sample, and picks the delimiter that yields the most columns.
        /// Then tries each text qualifier with that delimiter on the header row.
        /// </summary>
        /// <param name="sample">the string containing the delimited data</param>
        /// <param name="numColumns">the number of columns found</param>
        /// <param name="fieldDelimiter">the discovered field delimiter</param>
        /// <param name="textQualifier">the discovered text qualifier</param>
        /// <returns>false if the sample is empty, otherwise true</returns>
        public static bool discover(string sample, out int numColumns, out char fieldDelimiter, out char textQualifier)
        {
            numColumns = 0;
            int numLinesToCheck = 5;
            fieldDelimiter = EMPTY_CHAR;
            textQualifier = EMPTY_CHAR;

            if (sample.Length == 0)
            {
                return false;
            }

            string headerLine;
            StringReader sr = new StringReader(sample);
            headerLine = sr.ReadLine();

            // Candidates in priority order: when two delimiters give the same column count,
            // discover keeps the earlier one.
            char[] delimiters = {',','|',';','\t','-'};
            char[] textQualifiers = { '"', '\'' };
            List<FileFormat> formats = new List<FileFormat>();
            foreach (char delimiter in delimiters)
            {
                formats.Add(new FileFormat(delimiter, EMPTY_CHAR));
            }
            
            //check all the formats with no text qualifier

            foreach (FileFormat format in formats)
            {
                // A delimiter that fails the header pattern or the line-count agreement gets
                // numFields -1, which ranks it below any delimiter that passed.
                if (testDelimitedRow(headerLine, format.fieldDelimiter, format.textQualifier))//if this format works on the header row
                {
                    if (testFormat(sample, format.fieldDelimiter, format.textQualifier, numLinesToCheck))//if this format is cool
                    {
                        format.numFields = countFields(headerLine, format.fieldDelimiter, format.textQualifier);
                    }
                    else
                    {
                        format.numFields = -1;
                    }
                }
                else
                {
                    format.numFields = -1;
                }
            }

            //choose the format with the most columns

            FileFormat mostUsefulFormat = null;
            // Strict greater-than keeps the first of equal scores; if every candidate scored -1,
            // the comma format is returned with -1 columns.
            foreach (FileFormat format in formats)
            {
                if (mostUsefulFormat == null)
                {
                    mostUsefulFormat = format;
                }
                else if (format.numFields > mostUsefulFormat.numFields)
                {
                    mostUsefulFormat = format;
                }
            }

            //test each text qualifier, and pick the one that appears to work best
            foreach (char qualifier in textQualifiers)
            {            
                if (testDelimitedRow(headerLine, mostUsefulFormat.fieldDelimiter, qualifier)) //try each text qualifier with the best format
                {
                    List<string> fields = parseLine(headerLine, mostUsefulFormat.fieldDelimiter, qualifier);

                    // A qualifier is adopted only if it gives no more fields than the current
                    // best, because grouping quoted text can only merge fields. For name,"x,y",z
                    // the comma split gives 4 fields and the '"' split gives 3, so '"' is kept and
                    // numColumns becomes 3. numFields is lowered each time, so a later qualifier
                    // must match or beat the earlier one.
                    if (fields.Count <= mostUsefulFormat.numFields)
                    {
                        mostUsefulFormat.textQualifier = qualifier;
                        mostUsefulFormat.numFields = fields.Count;
                    }
                }                 
            }
            fieldDelimiter = mostUsefulFormat.fieldDelimiter;
            textQualifier = mostUsefulFormat.textQualifier;
            numColumns = mostUsefulFormat.numFields;

            return true;
        }

        /// <summary>
        /// Always returns at least one token, since the text after the last delimiter is added even
        /// when empty: "" gives one empty field and "a," gives "a" and "".
        /// </summary>
        public static List<string> parseLine(string str, char fieldDelimiter, char textQualifier)
        {
            List<string> tokens = new List<string>();
            if (textQualifier == EMPTY_CHAR)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == fieldDelimiter)
                    {
                        tokens.Add(sb.ToString());
                        sb.Remove(0, sb.Length);
                    }
                    else
                    {
                        sb.Append(str[i]);
                    }
                }
                // Only this final token is trimmed; tokens added at a delimiter keep their
                // surrounding spaces.
                tokens.Add(sb.ToString().Trim());
            }
            else
            {
                bool textIsQualified = false;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == fieldDelimiter)
                    {
                        if (!textIsQualified)
                        {
                            tokens.Add(sb.ToString());
                            sb.Remove(0, sb.Length);
                        }
                        else
                        {
                            sb.Append(str[i]);
                        }                        
                    }
                    else if (str[i] == textQualifier)
                    {
                        // Qualifier characters are never copied into a field; each one flips
                        // whether delimiters split, so a,"b,c",d yields a, b,c and d.
                        textIsQualified = !textIsQualified;
                    }
                    else
                    {
                        sb.Append(str[i]);
                    }
                }
                //deal with the last one
                tokens.Add(sb.ToString().Trim());
            }
            return tokens;
        }
    }

    class FileFormat
    {
        public char fieldDelimiter;
        public char textQualifier;
        public int numFields;

        public FileFormat(char fieldDelimiter, char textQualifier)
        {
            // -1 marks a format that has not passed any test, so it ranks below every passing
            // format.
            numFields = -1;
            this.fieldDelimiter = fieldDelimiter;
            this.textQualifier = textQualifier;
        }
    }
}
