/*
 * Builds a fixed-width text table of per-file good, bad and empty counts with example line numbers
 * of bad and empty rows, sorting the given list in place first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Belsarel.Utilities;

namespace Belsarel.Modules {
    public static class Common {
        public static string reportFileSummaries(List<FileSummary> fileSummaries, int maxNumExamplesToDisplay) {
            var sb = new StringBuilder();

            // Uses FileSummary's own ordering and reorders the caller's list.
            fileSummaries.Sort();
            int maxLength = 0;
            const int filenamePadding = 5; // Extra spaces between longest filename and starting position of next column of stats.
            foreach (FileSummary fileSummary in fileSummaries) {
                // The filename column is as wide as the longest name plus padding; a longest name
                // of 8 characters gives width 13.
                maxLength = Math.Max(maxLength, fileSummary.filename.Length + filenamePadding);
            }

            { // block for adding headers
                string format = "{0,-maxLength}{1,-15:#,0}{2,-15:#,0}{3,-15:#,0}{4}";
                // Alignment widths must be literal in a composite format, so the computed width is
                // spliced into the format text, giving {0,-13} in that example.
                format = format.Replace("maxLength", maxLength.ToString());

                sb.AppendLine(string.Format(format, "FILENAME", "GOOD", "BAD*", "EMPTY", "BAD/EMPTY ROW EXAMPLES (LINE NUMBERS)"));
            }

            foreach (FileSummary fileSummary in fileSummaries) { // for each file in report
                // Bad examples come before empty ones, and buildExampleList is given the display
                // limit.
                var badAndEmptyRowsExamples = fileSummary.badRecordsExamples.Concat(fileSummary.emptyRecordsExamples);

                string format = "{0,-maxLength}{1,-15:#,0}{2,-15:#,0}{3,-15:#,0}{4}";
                format = format.Replace("maxLength", maxLength.ToString());
                sb.AppendLine(string.Format(format,
                    fileSummary.filename,
                    fileSummary.goodRecordCount,
                    fileSummary.badRecordCount,
                    fileSummary.emptyRecordCount,
                    StringFcns.buildExampleList(badAndEmptyRowsExamples, maxNumExamplesToDisplay)));
            }

            sb.AppendLine("\n*Wrong number of fields");
            return sb.ToString();
        }
    }
}
