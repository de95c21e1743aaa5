/*
 * Cleanses delimited text files: each line of one input file, or of every file in its directory,
 * is parsed by a format built from formatXml. Lines that parse OK are written to the output file,
 * rebuilt with the chosen delimiter and text qualifier, optionally skipping repeats of one column
 * or of the whole line. mapInputs copies the ports into fields that go reads, and mapOutputs
 * publishes the fields that executeTask fills: the output path, a per-field statistics table and
 * an XML report. The dedupe set is shared by executeTask and isDuplicate and can be moved to disk
 * when memory use grows.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Linq;
using System.Reflection;
using Belsarel.Analytical_2;
using Belsarel.IElements;
using Belsarel.Jobs;
using Belsarel.Utilities;
using Belsarel.Utilities.IO;
using Belsarel.HybridDictionary.ESENTBased;
using Belsarel.Utilities.Misc;
using Settings = Belsarel.Fathom.Settings;
using Module = Belsarel.Analytical_2.Module;

namespace Belsarel.Modules
{
    public class Cleanser : Module
    {
        // Variables for outputs
        private DataTable inputStatsTable = new DataTable();
        private DataTable inputFilePreview = new DataTable();
        private DataTable outputStatsTable = new DataTable();
        private DataTable outputFilePreview = new DataTable();

        // Other private module variables
        private string reportXml;
        private List<string> columnNames = new List<string>();
        private string outputFieldDelimiter;
        private string outputTextQualifier;
        private bool allFilesInDir;
        private string formatXml;
        /// <summary>
        /// Caps each per-file list of good, bad and empty line-number examples; the counts
        /// themselves keep growing past it.
        /// </summary>
        private int maxNumExamples = 10;
        /// <summary>
        /// Set once the dedupe set has moved to disk, so the memory check in executeTask never
        /// triggers a second switch.
        /// </summary>
        private bool switchedToDisk;
        private string inputFile;
        private string outputFile;
        private DedupeOption dedupingOption;
        /// <summary>
        /// Zero-based index into the parsed columns; messages show it plus one.
        /// </summary>
        private int dedupingColumnNumber;

        /// <summary>
        /// Keys stay in the set until go disposes it, so duplicates are detected across all input
        /// files, not per file.
        /// </summary>
        private HybridHashSet<string> dedupeSet = new HybridHashSet<string>(); // Set to hold the values currently being de-duped.
        public enum DedupeOption { none, column, record }

        public Cleanser()
            : base()
        {
            inputDlg = new CleanserInputDlg();
        }

        protected override void definePorts() // Required to be defined by subclasses to setup the UI side with the module's ports
        {
            defineInput("inputFile");
            defineInput("outputFile");
            defineInput("outputFieldDelimiter");
            defineInput("outputTextQualifier");
            defineInput("allFilesInDir");
            defineInput("dedupingOption");
            defineInput("dedupingColumnNumber");
            defineInput("formatXML");

            defineOutput("outputFile");
            defineOutput("reportXml");
            defineOutput("statsFile");
            defineOutput("inputStatsTable");
            defineOutput("inputFilePreview");
            defineOutput("outputStatsTable");
            defineOutput("outputFilePreview");
        }

        public override void mapInputs() // Map the module's inputs here
        {
            inputFile = (string)getInput("inputFile");
            outputFile = (string)getInput("outputFile");
            outputFieldDelimiter = (string)getInput("outputFieldDelimiter");
            outputTextQualifier = (string)getInput("outputTextQualifier");
            allFilesInDir = (bool)getInput("allFilesInDir");
            // Parsed case-insensitively, so "Column" and "column" both select DedupeOption.column;
            // a name outside the enum makes Enum.Parse throw.
            dedupingOption = (DedupeOption)Enum.Parse(typeof(DedupeOption), (string)getInput("dedupingOption"), true);
            dedupingColumnNumber = (int)getInput("dedupingColumnNumber");
            formatXml = (string)getInput("formatXML");

            if (string.IsNullOrEmpty(outputFile))
            {
                // The output file is unspecified, so create a temp one and use it to read out from later.
                outputFile = createFile(NewFileType.txt);
            }
        }

        public override void mapOutputs() // Map the module's outputs here
        {
            setOutput("outputFile", outputFile);
            setOutput("reportXml", reportXml);
            setOutput("inputStatsTable", inputStatsTable);
            setOutput("inputFilePreview", inputFilePreview);
            setOutput("outputStatsTable", outputStatsTable);
            setOutput("outputFilePreview", outputFilePreview);
        }

        /// <summary>
        /// Temp files are deleted here only after a successful run; a cancelled run deletes them
        /// inside executeTask before returning false.
        /// </summary>
        protected override void go()
        {
            bool successful = executeTask();
            // The de-dupe set and any store it moved to disk are released whatever the outcome.
            dedupeSet.Dispose();
            if (!successful)
                return;
            GC.Collect();
            deleteTempFiles();
        }

        /// <summary>
        /// Returns false when the dedupe column is out of range or the run is cancelled, and true
        /// once the output file, stats table and reportXml are complete.
        /// </summary>
        private bool executeTask()
        {
            string rowData;
            List<string> rawCols;
            List<string> cleanCols;
            long nRead = 0;
            long nReadWithHeaders = 0;
            long nWrote = 0;
            long nDups = 0;
            long nRawBytes = 0;
            long nCurBytes = 0;
            long nBadRows = 0;
            long nEmptyRows = 0;
            DateTime startTime = DateTime.Now;
            StreamReader fileReader;
            StreamWriter writer;
            IFormat fmt;
            List<ICDEStatistics> stats = new List<ICDEStatistics>();
            List<FileSummary> fileSummaries = new List<FileSummary>();
            FileInfo fileInfo = new FileInfo(inputFile);
            FileInfo[] inFiles;

            // In directory mode every file beside inputFile is read, and their summed sizes become
            // the denominator for progress.
            if (allFilesInDir)
            {  // Use all files in directory
                DirectoryInfo dir = fileInfo.Directory;
                inFiles = dir.GetFiles();
                foreach (FileInfo fi in inFiles)
                {
                    nRawBytes += fi.Length;
                    fileSummaries.Add(new FileSummary(fi.Name));
                }
            }
            else
            {  // Use just the one input file
                inFiles = new FileInfo[1];
                inFiles[0] = new FileInfo(inputFile);
                nRawBytes = inFiles[0].Length;
                fileSummaries.Add(new FileSummary(inFiles[0].Name));
            }

            // The format decides the column count, whether each file starts with a header, and how
            // a line splits into raw and cleaned columns.
            fmt = Factory.makeFormat(formatXml);

            int i;

            // Set up stats for each CDE
            for (i = 0; i < fmt.NumElements; i++)
            {
                // One statistics object per format element, in element order, so stats[i] lines up
                // with columnNames[i] and fmt.getElement(i).
                ICDEStatistics newStats = Factory.makeCDEStatistics(fmt.assembly);
                newStats.attach(fmt.getElement(i));
                stats.Add(newStats);
            }

            // Both settings are turned into the single characters used when each output line is
            // rebuilt.
            char delimOut = TokenFactory.xmlToChar(outputFieldDelimiter);
            char textQualOut = TokenFactory.xmlToChar(outputTextQualifier);

            if (dedupingOption == DedupeOption.column)
            {
                // Make sure the column number isn't beyond what we have in the file.
                if (dedupingColumnNumber >= fmt.NumElements)
                {
                    // The index is zero-based, so with a five-column format a column number of 5
                    // is rejected and reported as column 6 of 5.
                    output(string.Format("The De-duping column number ({0}) is greater than the number of columns in the file ({1}).", dedupingColumnNumber + 1, fmt.NumElements));
                    output("");
                    comm.returnCode = JobComm.returnCodes.error;
                    return false;
                }
            }
            else if (dedupingOption == DedupeOption.record)
            {
                output("De-duping on the entire record (i.e. complete record match).");
                output("");
            }

            // Opened before any data is read so the header, when present, is the first line of the
            // output.
            writer = new StreamWriter(outputFile);

            // Get header names from the first file
            if (fmt.HasHeader)
            {
                // Header names come only from the named input file, even in directory mode; its
                // raw columns are written as the output header and kept as column names.
                fileReader = new StreamReader(inputFile);
                if ((rowData = fileReader.ReadLine()) != null)
                {
                    ReadResult rr = fmt.processLine(rowData, out rawCols, out cleanCols);
                    rowData = OutputFormatter.makeDelimitedLine(rawCols, delimOut, textQualOut);
                    writer.WriteLine(rowData);

                    columnNames.Clear();
                    for (int col = 0; col < rawCols.Count; col++)
                    {
                        columnNames.Add(rawCols[col]);
                    }
                }
                fileReader.Close();
            }
            else
            {
                // Without a header the columns are named by position: Column 1, Column 2 and so
                // on.
                columnNames.Clear();
                for (int col = 0; col < fmt.NumElements; col++)
                {
                    columnNames.Add(string.Format("Column {0}", col + 1));
                }
            }
            // A header with fewer fields than the format, or none in an empty file, leaves the
            // remaining columns named by number.
            for (int col = columnNames.Count; col < fmt.NumElements; col++)
            {
                columnNames.Add(string.Format("Column {0}", col + 1));
            }

            if (dedupingOption == DedupeOption.column)
            {
                // By now columnNames holds at least NumElements names, and the range check above
                // keeps the index below that.
                output(string.Format("De-duping on column {0} (\"{1}\")\n", dedupingColumnNumber + 1, columnNames[dedupingColumnNumber]));
            }

            for (int f = 0; f < inFiles.Length; f++)
            {
                int fileRowCount = 0;
                // The 1-based line number within the current file, counting the header, so with a
                // header the third data line is reported as 4.
                long recordSummaryId = 0;
                FileInfo curLoadFile = inFiles[f];
                fileReader = new StreamReader(curLoadFile.FullName);
                output(string.Format("File: \"{0}\" ({1})...", curLoadFile.Name, Misc.formatFileSize(curLoadFile)));

                if (fmt.HasHeader)
                {
                    // Every file's first line is skipped as a header, including the later files in
                    // directory mode.
                    fileReader.ReadLine(); // Skip first row
                    recordSummaryId += 1;
                    nReadWithHeaders += 1;
                }

                while ((rowData = fileReader.ReadLine()) != null)
                {
                    bool dup = false;
                    ReadResult res = fmt.processLine(rowData, out rawCols, out cleanCols);
                    recordSummaryId += 1;
                    fileRowCount += 1;
                    nRead += 1;
                    nReadWithHeaders += 1;
                    FileSummary fileSummary = fileSummaries[f];

                    switch (res)
                    {
                        case ReadResult.OK:
                            // Only lines that parse OK reach the dedupe check; bad and empty lines
                            // neither add keys nor count as duplicates.
                            dup = isDuplicate(rawCols, rowData);
                            if (!dup)
                            {
                                // Statistics and output cover first occurrences only, yet
                                // duplicates still count as good records in the file summary
                                // below.
                                fmt.updateStats(stats);
                                // Data rows are written from the cleaned columns, while the header
                                // row was written from raw ones.
                                rowData = OutputFormatter.makeDelimitedLine(cleanCols, delimOut, textQualOut);
                                writer.WriteLine(rowData);
                                nWrote += 1;
                            }
                            else
                            {
                                nDups += 1;
                            }

                            fileSummary.goodRecordCount += 1;
                            if (fileSummary.goodRecordsExamples.Count < maxNumExamples)
                            {
                                fileSummary.goodRecordsExamples.Add(string.Format("{0}", recordSummaryId));
                            }
                            break;

                        case ReadResult.BAD:
                            fileSummary.badRecordCount += 1;
                            nBadRows += 1;
                            if (fileSummary.badRecordsExamples.Count < maxNumExamples)
                            {
                                fileSummary.badRecordsExamples.Add(string.Format("{0}", recordSummaryId));
                            }
                            break;

                        case ReadResult.EMPTY:
                            fileSummary.emptyRecordCount += 1;
                            nEmptyRows += 1;
                            if (fileSummary.emptyRecordsExamples.Count < maxNumExamples)
                            {
                                fileSummary.emptyRecordsExamples.Add(string.Format("{0}", recordSummaryId));
                            }
                            break;
                    }

                    if (comm.updateProgress)
                        comm.progress = ((double)nCurBytes + fileReader.BaseStream.Position) / nRawBytes * 100.0;

                    // Memory is sampled every 10,000 lines read, bad and empty ones included,
                    // against the maxMemory setting parsed from text to a long; once over, the
                    // dedupe set stays on disk for the rest of the run.
                    if (!switchedToDisk && nRead % 10000 == 0 && GC.GetTotalMemory(false) > long.Parse(Settings.Default.maxMemory))
                    {
                        dedupeSet.switchToDisk();
                        switchedToDisk = true;
                        output(StringFcns.WordWrap(Resources.switchingToDiskMsg, 75));
                    }

                    if (comm.cancelRequested)
                    {  // Clean up and exit
                        // The partial output file is closed before temp files are deleted, and the
                        // false result makes go skip its own cleanup.
                        writer.Flush();
                        writer.Close();
                        fileReader.Close();
                        deleteTempFiles();
                        GC.Collect();
                        return false;
                    }
                }

                // Each file's full length is added once it is finished, so progress and the speed
                // figure below work in whole-file sizes.
                nCurBytes += curLoadFile.Length;
                fileReader.Close();
            }

            writer.Flush();
            writer.Dispose();
            writer.Close();

            // The table is rebuilt each run with one row per format element, and its counts are
            // formatted with thousands separators.
            inputStatsTable = new DataTable();
            inputStatsTable.Columns.Add("Field");
            inputStatsTable.Columns.Add("Type");
            inputStatsTable.Columns.Add("Empty");
            inputStatsTable.Columns.Add("Invalid");
            inputStatsTable.Columns.Add("Sum");
            inputStatsTable.Columns.Add("Min");
            inputStatsTable.Columns.Add("Max");
            inputStatsTable.Columns.Add("Mean");
            inputStatsTable.Columns.Add("StdDev");

            for (i = 0; i < stats.Count; i++)
            {
                ICDEStatistics cds = stats[i];
                DataRow row = inputStatsTable.NewRow();
                row["Field"] = columnNames[i];
                row["Type"] = cds.Name;
                row["Empty"] = string.Format("{0:#,0}", cds.getCount(CDEState.empty));
                row["Invalid"] = string.Format("{0:#,0}", cds.getCount(CDEState.invalid));
                row["Sum"] = cds.SumString;
                row["Min"] = cds.MinString;
                row["Max"] = cds.MaxString;
                row["Mean"] = cds.MeanString;
                row["StdDev"] = cds.StdDevString;
                inputStatsTable.Rows.Add(row);
            }

            output("\nDONE.\n");

            // Label left-aligned in 15 characters, count right-aligned in 15 with thousands
            // separators, then the optional header note.
            string format = "{0,-15}{1,15:#,0}  {2}";
            string numHeadersMsg = "";
            string numHeadersDataMsg = "";
            if (fmt.HasHeader)
            {
                string headerLiteral;

                // Read excludes headers and the note adds one per input file, so two files of 100
                // data lines show 200 (202 including headers); the output file holds a single
                // header.
                if (inFiles.Length > 1)
                    headerLiteral = "headers";
                else
                    headerLiteral = "header";
                //(1L+ added to account for header row...
                numHeadersMsg = string.Format("({0:#,0} including {1})", nReadWithHeaders, headerLiteral);
                numHeadersDataMsg = string.Format("({0:#,0} including header)", 1L + nWrote);
            }

            output(string.Format(format, "Read", nRead, numHeadersMsg));
            output(string.Format(format, "  Bad", nBadRows, ""));
            output(string.Format(format, "  Empty", nEmptyRows, ""));
            output(string.Format(format, "  Duplicate", nDups, ""));
            output(string.Format(format, "Wrote", nWrote, numHeadersDataMsg));
            output("\n");
            FileInfo outInfo = new FileInfo(outputFile);
            output(string.Format("Outfile file: \"{0}\" ({1})", outInfo.Name, Misc.formatFileSize(outInfo)));
            output("\n");
            double totalSeconds = (DateTime.Now - startTime).TotalSeconds;

            output("\n");
            output("PERFORMANCE:");
            output(string.Format("{0,-30}{1}", "Data cleansed:", Misc.formatFileSize(nCurBytes)));
            // Speed is bytes of fully read files divided by seconds since startTime, so setup and
            // header reading are included in the time.
            output(string.Format("{0,-30}{1,0:#,0.00} MB/sec", "Speed:", ((double)nCurBytes / Constants.MB / totalSeconds)));

            var sb = new StringBuilder();
            // The report holds a summary of file count, bytes and row counts, then one cde element
            // per field, then the captured module output.
            using (XmlWriter xw = XmlWriter.Create(sb))
            {
                xw.WriteStartDocument();
                xw.WriteStartElement("report"); // <report>
                xw.WriteStartElement("module"); // <module>
                xw.WriteAttributeString("type", "cleanser");
                // The timestamp is written in UTC with a fixed pattern.
                xw.WriteAttributeString("gmt", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                xw.WriteStartElement("summary"); // <summary>
                xw.WriteStartElement("files"); // <files>
                xw.WriteAttributeString("number", fileSummaries.Count.ToString());
                xw.WriteAttributeString("totalBytes", nCurBytes.ToString());
                xw.WriteEndElement(); // </files>
                xw.WriteStartElement("rows"); // <rows>
                xw.WriteAttributeString("read", nRead.ToString());
                xw.WriteAttributeString("bad", nBadRows.ToString());
                xw.WriteAttributeString("empty", nEmptyRows.ToString());
                xw.WriteEndElement(); // </rows>
                xw.WriteEndElement(); // </summary>

                xw.WriteStartElement("statistics"); // <statistics>

                for (int j = 0; j < fmt.NumElements; j++)
                {
                    ICDEStatistics cds = stats[j];
                    xw.WriteStartElement("cde"); // <cde>
                    xw.WriteAttributeString("type", cds.Name);
                    xw.WriteAttributeString("ndx", j.ToString());
                    xw.WriteAttributeString("id", cds.cdeID);
                    xw.WriteAttributeString("label", fmt.getElement(j).Label);
                    xw.WriteAttributeString("ok", cds.getCount(CDEState.ok).ToString());
                    xw.WriteAttributeString("empty", cds.getCount(CDEState.empty).ToString());
                    xw.WriteAttributeString("invalid", cds.getCount(CDEState.invalid).ToString());
                    // Sum, min, max, mean and deviation are written only for numeric elements;
                    // others carry just their counts and isNumeric="no".
                    if (cds.IsNumeric)
                    {
                        xw.WriteAttributeString("isNumeric", "yes");
                        xw.WriteAttributeString("sum", cds.Sum.ToString());
                        xw.WriteAttributeString("min", cds.Min.ToString());
                        xw.WriteAttributeString("max", cds.Max.ToString());
                        xw.WriteAttributeString("mean", cds.Mean.ToString());
                        xw.WriteAttributeString("std_dev", cds.StdDev.ToString());
                    }
                    else
                    {
                        xw.WriteAttributeString("isNumeric", "no");
                    }
                    xw.WriteEndElement(); // </cde>
                } // for (each CDE/field)

                xw.WriteEndElement(); // </statistics>

                xw.WriteStartElement("output"); // <output>
                // The captured module output is written as text, so the writer escapes it.
                xw.WriteString(localCopyOfOutput.ToString());
                xw.WriteEndElement(); // </output>

                xw.WriteEndElement(); // </module>
                xw.WriteEndElement(); // </report>
            }

            reportXml = sb.ToString();

            return true;
        }

        /// <summary>
        /// Returns true when the key was seen on an earlier line of any input file; otherwise it
        /// stores the key and returns false, so a first occurrence always passes. With
        /// DedupeOption.none nothing is stored and the result is false.
        /// </summary>
        private bool isDuplicate(List<string> rawCols, string line)
        {
            bool answer = false;

            if (dedupingOption == DedupeOption.column || dedupingOption == DedupeOption.record)
            {
                string key = "";

                if (dedupingOption == DedupeOption.column)
                {
                    // Column keys are trimmed raw values, so " 42" and "42" match, while
                    // whole-line keys are compared untrimmed.
                    key = rawCols[dedupingColumnNumber].Trim();
                }
                else if (dedupingOption == DedupeOption.record)
                {
                    // Whole-record matching keys on the raw line itself.
                    key = line;
                }

                if (dedupeSet.Contains(key))
                {
                    answer = true;
                }
                else
                {
                    dedupeSet.Add(key);
                }
            }

            return answer;
        }
    }
}
