/*
 * Profiles one delimited text file, or every top-level file in that file's directory, against a
 * format built from XML, and writes per-file and per-field statistics through comm. mapInputs must
 * run before go, because go reads the filename, options and format it sets. go then checks the
 * file, previews its first characters to test the delimiter and qualifier, names the fields from
 * the header or by number, and reads every line through the format. While reading, per-field
 * counters, example sets and the two shared hybrid stores fill in; afterwards profileFields builds
 * a new summary DataTable, so mapOutputs must follow go to publish it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using System.Data;

using Belsarel.Analytical_2;
using Belsarel.HybridDictionary;
using Belsarel.HybridDictionary.ESENTBased;
using Belsarel.IElements;
using Belsarel.Jobs;
using Belsarel.Utilities;
using Belsarel.Utilities.IO;
using Belsarel.Utilities.Misc;
using Settings = Belsarel.Fathom.Settings;
using Module = Belsarel.Analytical_2.Module;

namespace Belsarel.Modules
{
    /// <summary>
    /// Per-field lists are parallel: entry i of mFieldNames, mFieldSummariesList, the example sets
    /// and the distinct and duplicate counters all describe field i, and profileFields sizes the
    /// per-field sets and counters from mFieldNames.Count.
    /// </summary>
    public class Profiler : Module
    {
        #region Fields

        // Format
        private IDelimitedFormat mFormat;

        // Reporting
        private bool mTrackDistinctFields, mTrackDistinctRecords;
        /// <summary>
        /// profileFields replaces this with a new table at its end, so the empty table made in the
        /// constructor is what mapOutputs publishes when profiling stops early.
        /// </summary>
        private DataTable mSummaryTable;
        private DataTable mFilePreviewTable;
        private List<string> mFieldNames;
        /// <summary>
        /// One statistics object per format element, attached to that element in discoverFields and
        /// handed to mFormat.updateStats for each record that parses OK.
        /// </summary>
        private List<ICDEStatistics> mFieldSummariesList;
        /// <summary>
        /// Holds up to mExampleValueCount distinct non-empty trimmed values per field.
        /// </summary>
        private List<HashSet<string>> mValueExampleList;
        /// <summary>
        /// Unlike the other example sets, these keep the untrimmed value text.
        /// </summary>
        private List<HashSet<string>> mInvalidValueExampleList;
        private List<HashSet<string>> mDuplicateValueExampleList;
        /// <summary>
        /// Shared by all fields and files; keys come from buildValueKey so the same text in two
        /// fields stays apart.
        /// </summary>
        private HybridHashSet<string> mDistinctValues;
        /// <summary>
        /// Maps the string form of a good record's hash code to the location of its first
        /// occurrence, as built by buildExampleStr.
        /// </summary>
        private HybridDictionary<string, string> mDuplicateRecordPairs;
        private List<string> mDuplicateRecordExamples;
        private List<int> mFieldDistinctCountList;

        // State
        private List<int> mFieldDuplicateCountList;
        private int mNumCharsToPreview;
        private int mHeaderRowsToSkip;
        private int mExampleValueCount;
        private int mExampleDisplayCount;
        /// <summary>
        /// Starts at 10 and grows in discoverFields to the longest field name; it becomes the
        /// right-aligned width of the name column in the text reports.
        /// </summary>
        private int mMaxFieldNameWidth;
        private int mMaxRowsToProfile;
        private bool mProfileAllFilesInDir;
        /// <summary>
        /// Set once both hybrid stores move to disk, so the memory check in profileFields acts at
        /// most once.
        /// </summary>
        private bool mSwitchedToDisk;
        private string mInputFilename;

        #endregion Fields

        public Profiler()
        {
            mSummaryTable = new DataTable();
            mFilePreviewTable = new DataTable();
            mFieldNames = new List<string>();
            mFieldSummariesList = new List<ICDEStatistics>();
            mValueExampleList = new List<HashSet<string>>();
            mInvalidValueExampleList = new List<HashSet<string>>();
            mDuplicateValueExampleList = new List<HashSet<string>>();
            mDuplicateRecordExamples = new List<string>();
            mFieldDistinctCountList = new List<int>();
            mFieldDuplicateCountList = new List<int>();

            // Primitive types.
            mNumCharsToPreview = 10000; // How many characters to examine to see if we can parse the file.
            mHeaderRowsToSkip = 2; // Attempts to skip headers, but make sure some amount of fields exist.
            mExampleValueCount = 10; // Number of distinct values to collect for each field.
            mExampleDisplayCount = 5; // Number of example values to show for each field.
            mMaxFieldNameWidth = 10;
            mMaxRowsToProfile = int.MaxValue;
            mProfileAllFilesInDir = false;
            mSwitchedToDisk = false;

            // Both hybrid stores start in memory; profileFields can move them to disk partway
            // through a run.
            inputDlg = new ProfilerInputDlg();
            mDistinctValues = new HybridHashSet<string>();
            mDuplicateRecordPairs = new HybridDictionary<string, string>();
        }

        #region Setup

        /// <summary>
        /// Input names here must match the getInput calls in mapInputs, and output names the
        /// setOutput calls in mapOutputs.
        /// </summary>
        protected override void definePorts()
        {
            defineInput("inputFile");
            defineInput("maxRowsToProfile");
            defineInput("allFilesInDir");
            defineInput("trackDistinctFields");
            defineInput("trackDistinctRecords");
            defineInput("formatXML");

            defineOutput("inputStatsTable");
            defineOutput("inputFilePreview");
        }

        #endregion Setup


        #region IO

        public override void mapInputs()
        {
            // Each cast throws InvalidCastException if the port holds a value of another type.
            mInputFilename = (string) getInput("inputFile");
            // It caps the data lines read per file, and int.MaxValue means no cap. Both the early
            // break and the progress formula depend on that sentinel.
            mMaxRowsToProfile = (int) getInput("maxRowsToProfile");
            mProfileAllFilesInDir = (bool) getInput("allFilesInDir");
            mTrackDistinctFields = (bool) getInput("trackDistinctFields");
            mTrackDistinctRecords = (bool) getInput("trackDistinctRecords");

            // Get the format!
            string formatXML = (string) getInput("formatXML");
            // The cast expects the XML to describe a delimited format; mFormat then supplies the
            // delimiter, qualifier, header flag, element count and line parsing for every later
            // step.
            mFormat = (IDelimitedFormat) Factory.makeFormat(formatXML);
        }

        public override void mapOutputs()
        {
            // Reads mSummaryTable at call time, so it only holds profiling results when called
            // after go has finished.
            setOutput("inputStatsTable", mSummaryTable);
            setOutput("inputFilePreview", mFilePreviewTable);
        }

        #endregion IO


        #region Main Method(s)

        protected override void go()
        {
            // Only the input file itself is checked, even when every file in its directory will be
            // profiled.
            FileDirChecker fdc = new FileDirChecker();
            fdc.addFileToCheck("input file", mInputFilename);

            string fdcMsg;
            if (!fdc.checkWithMsg(out fdcMsg))
            {
                comm.output(fdcMsg);
                comm.returnCode = JobComm.returnCodes.error;
                return;
            }

            // 0. Report
            if (!reportProfilingOptions()) { return; }

            /* 1. Test the RecordSplitter functions.
             * This method attempts to read the first N characters (mNumCharsToPreview) from mInputFilename
             * and to interpret them using the custom record splitter.
             *
             */
            comm.output("\nVALIDATING FORMAT...\n");
            // Each step writes its own message and returns false to stop the rest; discoverFields
            // must precede profileFields because profiling sizes its per-field lists from
            // mFieldNames.
            if (!validateFormat()) { return; }

            // 2. Discover Fields
            comm.output("DISCOVERING FIELDS...\n");
            if (!discoverFields()) { return; }

            // 3. Generate Statistics
            comm.output("PROFILING...\n");
            if (!profileFields()) { return; }
            System.GC.Collect();
        }

        #endregion Main Method(s)


        #region Helpers

        // 0. Report
        private bool reportProfilingOptions()
        {
            // Always returns true; it only prints whether each tracking option is on, with labels
            // padded to 40 characters.
            bool result = true;
            string setting;

            if (mTrackDistinctFields) { setting = "ON"; }
            else { setting = "OFF"; }
            comm.output(string.Format("{0,-40}{1}", "Tracking distinct/duplicate values:", setting));

            if (mTrackDistinctRecords) { setting = "ON"; }
            else { setting = "OFF"; }
            comm.output(string.Format("{0,-40}{1}", "Tracking duplicate records:", setting));

            return result;
        }

        // 1. Test the RecordSplitter functions.
        private bool validateFormat()
        {
            bool result = true;

            // Grab some of the file for parsing
            char[] fileBuffer = new char[mNumCharsToPreview];
            using (StreamReader sr = new StreamReader(mInputFilename))
            {
                // At most mNumCharsToPreview characters are read. A shorter file leaves the rest of
                // the buffer as '\0' characters, which are still passed to testFormat.
                sr.Read(fileBuffer, 0, mNumCharsToPreview);
                sr.Close();
                // mHeaderRowsToSkip (2) is passed whether or not mFormat.HasHeader is set.
                result = FileParser.testFormat(new string(fileBuffer),
                    mFormat.FieldDelimiter, mFormat.TextQualifier, mHeaderRowsToSkip);
            }

            if (!result)
            {
                comm.output("ERROR: Unable to parse file using chosen delimiter and qualifier.\n");
                comm.returnCode = JobComm.returnCodes.error;
            }
            else { comm.output("Passed.\n"); }
            return result;
        }

        // 2. Discover Fields.
        private bool discoverFields()
        {
            bool result = true;
            
            // Grab the header row.
            List<string> columns = null;
            // Only the first line is read here; profileFields reopens the file and skips that line
            // again when the format has a header.
            using (StreamReader sr = new StreamReader(mInputFilename))
            {
                string buffer = sr.ReadLine(); // Header
                sr.Close();

                // An empty file has no header line, so its fields are named by number.
                if (mFormat.HasHeader && buffer != null)
                { mFormat.processLine(buffer, out mFieldNames, out columns); }
                else
                {
                    // Names are 1-based, so a 3-element format without a header gives Column 1,
                    // Column 2 and Column 3.
                    for (int i = 0; i < mFormat.NumElements; i++)
                    {
                        mFieldNames.Add(string.Format("Column {0}", i + 1));
                    }
                }
            }
            // A header with fewer fields than the format leaves the remaining fields named by
            // number too, as the Cleanser names them.
            for (int i = mFieldNames.Count; i < mFormat.NumElements; i++)
            {
                // E.g. a header of 3 names with a 5-element format adds Column 4 and Column 5.
                mFieldNames.Add(string.Format("Column {0}", i + 1));
            }

            // Define our fields.
            for (int fieldID = 0; fieldID < mFormat.NumElements; fieldID++)
            {
                // Statistics are created in element order, so index fieldID here matches the same
                // field in mFieldNames and the counters.
                ICDEStatistics stats = Factory.makeCDEStatistics(null);
                stats.attach(mFormat.getElement(fieldID));
                mFieldSummariesList.Add(stats);
            }
            
            // Determine the longest field name/label (for pretty-print later).
            foreach(string fieldName in mFieldNames)
            {
                // The name column is at least 10 characters wide, because mMaxFieldNameWidth starts
                // at 10, and grows to fit the longest field name.
                if (fieldName.Length > mMaxFieldNameWidth)
                { mMaxFieldNameWidth = fieldName.Length; }
            }

            // Report
            comm.output(String.Format("Found {0} fields:\n", mFieldNames.Count));
            for(int i = 0; i < mFieldNames.Count; i++)
            {
                // The field number is right-aligned in 5 characters.
                comm.output(String.Format("   {0,5}. {1}", i + 1, mFieldNames[i]));
            }
            comm.output("\n");
            return result;
        }

        // 3. Generate Statistics.
        private bool profileFields()
        {
            bool fileProfiled = true;

            // Setup some lists to store coarse metrics
            for (int i = 0; i < mFieldNames.Count; i++)
            {
                // One empty example set and one zero counter per field name, so index i lines up
                // with mFieldNames[i].
                mValueExampleList.Add(new HashSet<string>());
                mInvalidValueExampleList.Add(new HashSet<string>());
                mDuplicateValueExampleList.Add(new HashSet<string>());

                mFieldDistinctCountList.Add(0);
                mFieldDuplicateCountList.Add(0);
            }


            // Scan each file using the structure given by the RecordSplitter.
            FileInfo[] files;
            long rowsProfiled = 0;
            // rowsProfiled counts data lines across all files, while rowsRead also counts header
            // lines: two files with headers and 100 data lines each give 200 and 202.
            long rowsRead = 0;
            long totalFileSize = 0;
            long fileSizeAccumulator = 0;
            long dupRecordCount = 0;
            DateTime startTime = DateTime.Now;
            List<FileSummary> fileSummaries = new List<FileSummary>();

            FileInfo loneParentFile = new FileInfo(mInputFilename);
            if (mProfileAllFilesInDir)
            {
                DirectoryInfo loneParentDirectory = loneParentFile.Directory;
                // GetFiles lists only the top-level files of the input file's directory; their
                // summaries are added in the same order, so fileSummaries[fileIndex] matches
                // files[fileIndex], and totalFileSize sums their lengths for the byte-based
                // progress.
                files = loneParentDirectory.GetFiles();
                foreach (FileInfo file in files)
                {
                    totalFileSize += file.Length;
                    fileSummaries.Add(new FileSummary(file.Name));
                }
            }
            else
            {
                files = new FileInfo[1] { new FileInfo(mInputFilename) };
                totalFileSize = files[0].Length;
                fileSummaries.Add(new FileSummary(files[0].Name));
            }

            for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
            {
                FileInfo file = files[fileIndex];
                FileSummary fileSummary = fileSummaries[fileIndex];

                // Give each file its own access. We need these to stop when they are bored rather
                // than have the profiler try to stop them, so each file has its own extractor.
                using (StreamReader extractor = new StreamReader(file.FullName))
                {
                    comm.output(string.Format("File: \"{0}\" ({1})...", file.Name, Misc.formatFileSize(file)));

                    string record;
                    int recordCount = 0;
                    // dataRecordCount restarts for each file, so the row cap applies to each file
                    // separately; recordCount also counts the header line.
                    int dataRecordCount = 0;
                    if (mFormat.HasHeader)
                    {
                        extractor.ReadLine();
                        recordCount++;
                        rowsRead++;
                    }

                    List<string> vals; // Place to store the splitter's results.
                    List<string> stdVals; // Place to store the splitter's results.

                    while ((record = extractor.ReadLine()) != null)
                    {
                        // 1. Process and attempt to parse the record.
                        ReadResult result = mFormat.processLine(record, out vals, out stdVals);
                        // Only records that come back OK feed the field statistics, the value
                        // tracking and the duplicate-record check.
                        if (result == ReadResult.OK)
                        { mFormat.updateStats(mFieldSummariesList); }
                        recordCount++;
                        dataRecordCount++;
                        rowsProfiled++;
                        rowsRead++;

                        // Add record to valid count/examples if required...
                        if (result == ReadResult.OK)
                        {
                            fileSummary.goodRecordCount++;
                            if (fileSummary.goodRecordsExamples.Count < mExampleValueCount)
                            {
                                // The example stored is the file line number as text.
                                fileSummary.goodRecordsExamples.Add(string.Format("{0}", recordCount));
                            }

                            // 2. Update the StatWrappers representing each field.
                            for (int i = 0; i < vals.Count; i++)
                            {
                                string value = vals[i];
                                // Tracking and value examples use the trimmed value, while the
                                // invalid example below keeps the untrimmed text.
                                updateFieldValues(value.Trim(), i);

                                if (mFormat.getElement(i).State == CDEState.invalid)
                                {
                                    // Add this invalid value as an example...
                                    if ((!mInvalidValueExampleList[i].Contains(value)) &&
                                        (mInvalidValueExampleList[i].Count < mExampleValueCount))
                                    { mInvalidValueExampleList[i].Add(value); }
                                }
                            }

                            // 3. Report duplicate records if asked to do so.
                            if (mTrackDistinctRecords)
                            {
                                // The lookup compares the string of record.GetHashCode() for the
                                // whole raw line, not the text itself; the first record with a
                                // given hash stores its location, and each later one adds to
                                // dupRecordCount, across all files since the store is shared.
                                int hash = record.GetHashCode();
                                string dupRecordCandidate;
                                if (mDuplicateRecordPairs.TryGetValue(hash.ToString(), out dupRecordCandidate))
                                {
                                    dupRecordCount++;
                                    if (mDuplicateRecordExamples.Count < mExampleValueCount)
                                    {
                                        mDuplicateRecordExamples.Add(dupRecordCandidate + " and "
                                            + buildExampleStr(recordCount, file.Name));
                                    }
                                }
                                else { mDuplicateRecordPairs.Add(hash.ToString(), buildExampleStr(recordCount, file.Name)); }
                            }
                        }
                        else if (result == ReadResult.BAD)
                        {
                            fileSummary.badRecordCount++;
                            if (fileSummary.badRecordsExamples.Count < mExampleValueCount)
                            {
                                fileSummary.badRecordsExamples.Add(string.Format("{0}", recordCount));
                            }
                        }
                        else if (result == ReadResult.EMPTY)
                        {
                            fileSummary.emptyRecordCount++;
                            if (fileSummary.emptyRecordsExamples.Count < mExampleValueCount)
                            {
                                fileSummary.emptyRecordsExamples.Add(string.Format("{0}", recordCount));
                            }
                        }

                        // 4. Report/track progress!
                        if (comm.updateProgress)
                        {
                            if (mMaxRowsToProfile < int.MaxValue)
                            {
                                // With a row cap, progress is rows done over cap times file count:
                                // a cap of 1,000, 2 files and 500 rows gives 500 / 2,000 × 100 =
                                // 25.
                                comm.progress = (rowsProfiled / ((double)mMaxRowsToProfile * files.Length)) * 100.0;
                            }
                            else
                            {
                                // Without a cap, progress is bytes of finished files plus the
                                // current stream position over all bytes: 40 MB done, 10 MB into
                                // the current file and 100 MB in total gives 50.
                                comm.progress = (((double)fileSizeAccumulator + extractor.BaseStream.Position) /
                                    totalFileSize) * 100.0;
                            }
                        }

                        // Stop profiling after the max record count!
                        if (dataRecordCount == mMaxRowsToProfile) { break; }

                        // If memory is running low, switch to disk-based hybrids.
                        if (!mSwitchedToDisk && rowsRead % 10000 == 0 && (System.GC.GetTotalMemory(false) > long.Parse(Settings.Default.maxMemory)))
                        {
                            // The check runs only when rowsRead is a multiple of 10,000 and
                            // compares GC.GetTotalMemory, in bytes, with
                            // Settings.Default.maxMemory parsed as a long; both shared stores
                            // switch together.
                            mDistinctValues.switchToDisk();
                            mDuplicateRecordPairs.switchToDisk();

                            mSwitchedToDisk = true;
                            comm.output(StringFcns.WordWrap(
                                Resources.switchingToDiskMsg, 75));
                        }

                        if (comm.cancelRequested) // Check for user interruption
                        {
                            // On cancel the reader is closed, temp files deleted and both stores
                            // disposed before returning false, so no summary table is built and go
                            // skips its final GC.Collect.
                            extractor.Close();
                            deleteTempFiles();
                            mDistinctValues.Dispose();
                            mDuplicateRecordPairs.Dispose();

                            mValueExampleList.Clear();
                            System.GC.Collect();

                            return false;
                        }
                    }

                    // Adds this file's final stream position to the byte total used by progress
                    // and by the speed report.
                    fileSizeAccumulator += extractor.BaseStream.Position;
                    extractor.Close();
                }
            }

            if (!fileProfiled) { return fileProfiled; }


            // Move the stats for each field into a table.
            mSummaryTable = new DataTable();
            // A new table replaces the constructor's one; cells are filled as formatted strings.
            mSummaryTable.Columns.Add("Field");
            mSummaryTable.Columns.Add("Type");
            mSummaryTable.Columns.Add("Distinct");
            mSummaryTable.Columns.Add("Duplicate");
            mSummaryTable.Columns.Add("Empty");
            mSummaryTable.Columns.Add("Invalid");
            mSummaryTable.Columns.Add("Sum");
            mSummaryTable.Columns.Add("Min");
            mSummaryTable.Columns.Add("Max");
            mSummaryTable.Columns.Add("Mean");
            mSummaryTable.Columns.Add("StdDev");

            for (int i = 0; i < mFieldSummariesList.Count; i++)
            {
                ICDEStatistics f = mFieldSummariesList[i];

                DataRow dr = mSummaryTable.NewRow();
                dr["Field"] = mFieldNames[i];
                dr["Type"] = f.Name;
                // {0:#,0} adds group separators, e.g. 12345 becomes 12,345 under a culture using
                // commas; these counts stay 0 when distinct tracking is off, since
                // updateFieldValues only counts when mTrackDistinctFields is set.
                dr["Distinct"] = string.Format("{0:#,0}", mFieldDistinctCountList[i]);
                dr["Duplicate"] = string.Format("{0:#,0}", mFieldDuplicateCountList[i]);
                dr["Empty"] = string.Format("{0:#,0}", f.getCount(CDEState.empty));
                dr["Invalid"] = string.Format("{0:#,0}", f.getCount(CDEState.invalid));
                dr["Sum"] = f.SumString;
                dr["Min"] = f.MinString;
                dr["Max"] = f.MaxString;
                dr["Mean"] = f.MeanString;
                dr["StdDev"] = f.StdDevString;

                mSummaryTable.Rows.Add(dr);
            }

            // Send some useful output.
            comm.output("\nDONE.\n");

            if (mFormat.HasHeader)
            {
                string extraLinesStr = "header";
                if (files.Length > 1) { extraLinesStr = "headers"; }
                // rowsRead adds one header line per file, e.g. two files of 100 data lines print
                // 200 rows (202 including headers).
                comm.output(string.Format("Profiled {0:#,0} rows ({1:#,0} including {2}).", rowsProfiled, rowsRead, extraLinesStr));
            }
            else { comm.output(string.Format("Profiled {0:#,0} rows.", rowsRead)); }
            comm.output("\n");


            // Report the files
            comm.output("FILES:");
            comm.output(Common.reportFileSummaries(fileSummaries, mExampleDisplayCount));
            comm.output("\n");

            // Report the fields and their statistics
            comm.output("FIELDS:\n");

            // Set formatting
            string scanReportStr = "{0,width} : {1,-13}{2,-13}{3,-13:#,0}{4,-13:#,0}{5,-13:#,0}{6}";
            // Replacing "width" gives a right-aligned name column, e.g. a width of 14 yields
            // {0,14}; the other columns are left-aligned in 13 characters.
            scanReportStr = scanReportStr.Replace("width", mMaxFieldNameWidth.ToString());

            comm.output(string.Format(scanReportStr, "FIELD", "DISTINCT", "DUPLICATE", "GOOD", "EMPTY", "INVALID", "EXAMPLE VALUES"));

            for (int i = 0; i < mFieldNames.Count; i++)
            {
                string exampleList;
                if (mValueExampleList[i].Count == 0) { exampleList = ""; }
                else
                {
                    // Up to mExampleValueCount (10) examples are collected, but only
                    // mExampleDisplayCount (5) are asked for in the list.
                    exampleList = StringFcns.buildExampleList(mValueExampleList[i],
                        mExampleDisplayCount);
                }

                // If we are not tracking distinct/duplicates, just leave the cells empty.
                string distinct = "";
                string duplicate = "";
                if (mTrackDistinctFields)
                {
                    distinct = string.Format("{0:#,0}", mFieldDistinctCountList[i]);
                    duplicate = string.Format("{0:#,0}", mFieldDuplicateCountList[i]);
                }

                comm.output(string.Format(scanReportStr,
                    mFieldNames[i],
                    distinct,
                    duplicate,
                    mFieldSummariesList[i].getCount(CDEState.ok),
                    mFieldSummariesList[i].getCount(CDEState.empty),
                    mFieldSummariesList[i].getCount(CDEState.invalid),
                    exampleList));
            }

            // Report the duplicate values of each field
            if (mTrackDistinctFields)
            {
                string dupReportStr = "{0,width} : {1,-13:#,0}{2}";
                dupReportStr = dupReportStr.Replace("width", mMaxFieldNameWidth.ToString());

                comm.output("\n");
                comm.output("DUPLICATES:\n");
                comm.output(string.Format(dupReportStr, "FIELD", "DUPLICATES", "EXAMPLE DUPLICATES"));

                for (int i = 0; i < mFieldNames.Count; i++)
                {
                    // Only fields with at least one duplicate value get a line.
                    if (mFieldDuplicateCountList[i] > 0)
                    {
                        string dupExampleList;
                        if (mDuplicateValueExampleList[i].Count == 0) { dupExampleList = ""; }
                        else
                        {
                            dupExampleList = StringFcns.buildExampleList(mDuplicateValueExampleList[i],
                                mExampleDisplayCount);
                        }
                        comm.output(string.Format(dupReportStr, mFieldNames[i], mFieldDuplicateCountList[i], dupExampleList));
                    }
                }
            }

            // Report the invalid values of each field
            string invalidReportStr = "{0,width} : {1,-13:#,0}{2}";
            invalidReportStr = invalidReportStr.Replace("width", mMaxFieldNameWidth.ToString());

            comm.output("\n");
            comm.output("INVALID VALUES:\n");
            comm.output(string.Format(invalidReportStr, "FIELD", "INVALIDS", "EXAMPLE INVALID VALUES"));

            for (int i = 0; i < mFieldNames.Count; i++)
            {
                // The count comes from the field statistics, while the examples come from
                // mInvalidValueExampleList.
                int invalidCount = mFieldSummariesList[i].getCount(CDEState.invalid);
                if (invalidCount > 0)
                {
                    string invalidExampleList;
                    if (mInvalidValueExampleList[i].Count == 0) { invalidExampleList = ""; }
                    else
                    {
                        invalidExampleList = StringFcns.buildExampleList(mInvalidValueExampleList[i],
                            mExampleDisplayCount);
                    }
                    comm.output(string.Format(invalidReportStr, mFieldNames[i], invalidCount, invalidExampleList));
                }
            }

            // Report the suspected duplicate records
            if (mTrackDistinctRecords)
            {
                comm.output("\n");
                comm.output("DUPLICATE RECORDS:");

                comm.output(String.Format("  Count: {0:#,0}", dupRecordCount));
                if (mDuplicateRecordExamples.Count > 0)
                {
                    comm.output("  Example Pairs:");
                    for (int i = 0; i < mDuplicateRecordExamples.Count; i++)
                    {
                        // At most mExampleValueCount pairs were collected, and this stops after
                        // mExampleDisplayCount of them.
                        if (i >= mExampleDisplayCount) { break; }
                        comm.output("    " + mDuplicateRecordExamples[i]);
                    }
                }
            }

            

            // Output performance
            double totalSeconds = (DateTime.Now - startTime).TotalSeconds;

            comm.output("\n");
            comm.output("PERFORMANCE:");
            comm.output(string.Format("{0,-30}{1}", "Data profiled:", Misc.formatFileSize(fileSizeAccumulator)));
            // Bytes read are divided by Constants.MB and by elapsed seconds, e.g. 50 MB in 10
            // seconds prints 5.00 MB/sec; the elapsed time also includes writing the reports
            // above.
            comm.output(string.Format("{0,-30}{1:#,0.00} MB/sec", "Speed:",
                ((double)fileSizeAccumulator / Constants.MB) / totalSeconds));

            // The stores are only disposed after reporting; the counts and examples needed for the
            // reports live in the per-field lists.
            mDistinctValues.Dispose();
            mDuplicateRecordPairs.Dispose();

            return fileProfiled;
        }

        private string buildValueKey(int pIndex, string pValue)
        {
            // Prefixes the field index so the shared mDistinctValues set keeps fields apart: "abc"
            // in field 3 becomes "3:abc".
            return pIndex.ToString() + ":" + pValue;
        }

        private string removeDelimStr(string pStr)
        {
            // Drops the first four characters, e.g. "abcdHello" gives "Hello"; a string shorter
            // than four characters makes Substring throw ArgumentOutOfRangeException.
            return pStr.Substring(4, pStr.Length - 4);
        }

        private void updateFieldValues(string pValue, int pIndex)
        {
            // Let's track duplicate values and common values.
            if (pValue != "")
            {
                // Empty values never reach here, so they count as neither distinct nor duplicate
                // and never become examples.
                string tempKey = buildValueKey(pIndex, pValue);
                if (mTrackDistinctFields)
                {
                    // The first time a value appears in a field it counts as distinct and each
                    // later time as a duplicate, so a value seen 3 times gives 1 distinct and 2
                    // duplicates.
                    if (mDistinctValues.Contains(tempKey))
                    {
                        mFieldDuplicateCountList[pIndex]++;
                        if (!mDuplicateValueExampleList[pIndex].Contains(pValue) &&
                            mDuplicateValueExampleList[pIndex].Count < mExampleValueCount)
                        { mDuplicateValueExampleList[pIndex].Add(pValue); }
                    }
                    else
                    {
                        mDistinctValues.Add(tempKey);
                        mFieldDistinctCountList[pIndex]++;
                    }
                }

                // Value examples are collected whether or not distinct tracking is on.
                if ((!mValueExampleList[pIndex].Contains(pValue)) && mValueExampleList[pIndex].Count < mExampleValueCount)
                { mValueExampleList[pIndex].Add(pValue); }
            }
        }

        private string buildExampleStr(int pRecordCount, string pFilename)
        {
            return string.Format("Line {0:#,0} of \"{1}\"", pRecordCount, pFilename);
        }

        #endregion Helpers
    }

    // Stores per-file information for reporting.
	public class FileSummary : IComparable
	{
		/// <summary>
		/// profileFields fills this through its public fields: each count covers every line of that
		/// kind in the file, while each example list holds at most mExampleValueCount line numbers
		/// as strings.
		/// </summary>
		public string filename;

        public long goodRecordCount;
        public long badRecordCount;
        public long emptyRecordCount;

        public List<string> goodRecordsExamples;
        public List<string> badRecordsExamples;
        public List<string> emptyRecordsExamples;

        public FileSummary(string filename)
		{
			this.filename = filename;
            this.goodRecordsExamples = new List<string>();
            this.badRecordsExamples = new List<string>();
            this.emptyRecordsExamples = new List<string>();
		}

        public int CompareTo(object obj)
        {
            FileSummary otherFS = obj as FileSummary;
            // Orders summaries by filename using string.CompareTo, which compares by the current
            // culture.
            return this.filename.CompareTo(otherFS.filename);
        }
    }
}
