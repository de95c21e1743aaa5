/*
 * Runs the Profiler and Cleanser modules end to end on small CSV files in fresh temp folders,
 * checking their text reports, stats tables, written files and report XML, plus cancellation and
 * the two input dialogs. ModuleRun follows the window's steps: it sets named inputs, maps them,
 * starts the job, and gathers drained output until the state leaves running and cancelPending. It
 * then maps the outputs, so getOutput by name works. The sample file mixes a repeated row, a short
 * row, a blank line and invalid values, so each counter in the reports has a known answer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Belsarel.Analytical_2;
using Belsarel.IElements;
using Belsarel.Jobs;
using Belsarel.Modules;
using Belsarel.Tests.Controls;
using Xunit;

namespace Belsarel.Tests.Modules
{
    static class ModuleRun
    {
        public const string Sample =
            "Born,Sex,Zip,Amount\n" +
            "3/5/2001,M,10001,12.50\n" +
            "1/2/1999,F,90210,7\n" +
            "3/5/2001,M,10001,12.50\n" +
            "bad,row\n" +
            "\n" +
            "12/31/2010,F,99999,abc\n";

        /// <summary>
        /// A new folder holding the sample file; gives the file's path.
        /// </summary>
        public static string SampleFile(string name = "data.csv", string text = Sample)
        {
            // A new GUID-named folder per call keeps allFilesInDir runs limited to the files a
            // test puts there.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        public static string FormatXml()
        {
            // A delimited format with a header row and four element types in column order; the
            // reports take field names from the file's header and types from these elements.
            var f = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            f.HasHeader = true;
            foreach (string name in new[] { "Date", "Gender", "ZipCode", "Decimal" }) f.addElement(Factory.makeCDE(name));
            return f.toXml();
        }

        /// <summary>
        /// Sets the inputs as the window does, starts the module and waits for it to end.
        /// </summary>
        public static string Run(Module m, Dictionary<string, object> inputs, Action<Module> whileRunning = null)
        {
            foreach (var p in inputs) m.setInput(p.Key, p.Value);
            // mapInputs comes after every setInput and before start, as the window does it.
            m.mapInputs();
            m.start();
            // Runs on the test thread while the module works; the cancel tests use it to call
            // cancel after a delay.
            whileRunning?.Invoke(m);
            var text = new System.Text.StringBuilder();
            var end = DateTime.Now.AddSeconds(30);
            // cancelPending counts as still running, so a cancelled module's closing output is
            // also gathered.
            while (m.getState() == (int)Job.states.running || m.getState() == (int)Job.states.cancelPending)
            {
                Assert.True(DateTime.Now < end, "module did not end");
                text.Append(m.getOutput());
                Thread.Sleep(20);
            }
            // A short pause and then one last read catch text written as the state changed.
            Thread.Sleep(50);
            text.Append(m.getOutput());
            // Called before the tests read named outputs such as inputStatsTable and outputFile.
            m.mapOutputs();
            return text.ToString();
        }

        /// <summary>
        /// The default maxRows of int.MaxValue matches what the profiler dialog gives when all rows
        /// are chosen.
        /// </summary>
        public static Dictionary<string, object> ProfilerInputs(string file, int maxRows = int.MaxValue, bool allFiles = false)
        {
            return new Dictionary<string, object> {
                { "inputFile", file }, { "formatXML", FormatXml() }, { "maxRowsToProfile", maxRows },
                { "allFilesInDir", allFiles }, { "trackDistinctFields", true }, { "trackDistinctRecords", true } };
        }

        /// <summary>
        /// column is zero-based: 0 is the first field, and the error for 4 reports column 5.
        /// </summary>
        public static Dictionary<string, object> CleanserInputs(string file, string output, string dedupe = "none", int column = 0, bool allFiles = false)
        {
            return new Dictionary<string, object> {
                { "inputFile", file }, { "formatXML", FormatXml() }, { "outputFile", output },
                { "outputFieldDelimiter", "pipe" }, { "outputTextQualifier", "double-quote" }, { "allFilesInDir", allFiles },
                { "dedupingOption", dedupe }, { "dedupingColumnNumber", column } };
        }
    }

    public class ProfilerTests
    {
        [Fact]
        public void ProfilesFileIntoReportAndSummary()
        {
            var profiler = new Profiler();
            string text = ModuleRun.Run(profiler, ModuleRun.ProfilerInputs(ModuleRun.SampleFile()));
            Assert.Equal((int)Job.states.done, profiler.getState());

            Assert.Contains("Found 4 fields:", text);
            string files = text.Substring(text.IndexOf("FILES:"), text.IndexOf("FIELDS:") - text.IndexOf("FILES:"));
            Assert.Matches(@"data\.csv\s+4\s+1\s+1\s+5, 6", files);
            Assert.Contains("*Wrong number of fields", files);
            string dups = text.Substring(text.IndexOf("DUPLICATES:"));
            // Born repeats one value (3/5/2001); Sex repeats two, M and F, each seen twice.
            Assert.Matches(@"Born : 1\s+3/5/2001", dups);
            Assert.Matches(@"Sex : 2\s+M, F", dups);
            string invalid = text.Substring(text.IndexOf("INVALID VALUES:"));
            Assert.Matches(@"Zip : 1\s+99999", invalid);
            Assert.Matches(@"Amount : 1\s+abc", invalid);
            // Every date in the sample parses, so no Born entry appears before DUPLICATE RECORDS.
            Assert.DoesNotMatch(@"Born : \d", invalid.Substring(0, invalid.IndexOf("DUPLICATE RECORDS:")));
            Assert.Matches(@"DUPLICATE RECORDS:\s+Count: 1\s+Example Pairs:\s+Line 2 of ""data.csv"" and Line 4 of ""data.csv""", text);

            // Six data lines are counted, blank and short ones included; seven with the header.
            Assert.Contains("Profiled 6 rows (7 including header).", text);

            var table = (DataTable)profiler.getOutput("inputStatsTable");
            Assert.Equal(new[] { "Born", "Sex", "Zip", "Amount" }, table.Rows.Cast<DataRow>().Select(r => r["Field"]));
            DataRow amount = table.Rows[3];
            Assert.Equal("Decimal", amount["Type"]);
            // The sum over the valid amounts is 12.50 + 7 + 12.50 = 32; abc is the one invalid
            // value and also stays out of Min and Max.
            Assert.Equal("32", amount["Sum"]);
            Assert.Equal("7", amount["Min"]);
            Assert.Equal("12.5", amount["Max"]);
            Assert.Equal("1", amount["Invalid"]);
            // Three distinct dates; Min is written year-first, so 1/2/1999 becomes 1999-01-02.
            Assert.Equal("3", table.Rows[0]["Distinct"]);
            Assert.Equal("1999-01-02", table.Rows[0]["Min"]);

            // First a two-name header over a four-field row, then an empty file: either way the
            // fourth field has no header name and is called Column 4.
            foreach (string file in new[] { "Born,Sex\n3/5/2001,M,10001,1\n", "" })
            {
                profiler = new Profiler();
                ModuleRun.Run(profiler, ModuleRun.ProfilerInputs(ModuleRun.SampleFile(text: file)));
                Assert.Equal((int)Job.states.done, profiler.getState());
                Assert.Equal("Column 4", ((DataTable)profiler.getOutput("inputStatsTable")).Rows[3]["Field"]);
            }
        }

        [Fact]
        public void MaxRowsAndAllFilesInFolder()
        {
            string file = ModuleRun.SampleFile();
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "more.csv"), "Born,Sex,Zip,Amount\n5/6/2007,F,60601,1\n");
            var profiler = new Profiler();
            // maxRows 2 limits each file separately: data.csv gives 2 rows and more.csv its only
            // row, 3 in all, or 5 lines with both headers.
            string text = ModuleRun.Run(profiler, ModuleRun.ProfilerInputs(file, 2, true));
            Assert.Equal((int)Job.states.done, profiler.getState());
            Assert.Matches(@"data\.csv\s+2\s+0\s+0", text);
            Assert.Matches(@"more\.csv\s+1\s+0\s+0", text);
            Assert.Contains("Profiled 3 rows (5 including headers).", text);
        }

        [Fact]
        public void MissingInputFileEndsInError()
        {
            var profiler = new Profiler();
            // No such file is expected there; the module ends errored, and the message names the
            // file by name only.
            string text = ModuleRun.Run(profiler, ModuleRun.ProfilerInputs(Path.Combine(Path.GetTempPath(), "no-such-file.csv")));
            Assert.Equal((int)Job.states.errored, profiler.getState());
            Assert.Contains("Could not find input file \"no-such-file.csv\"", text);
        }
    }

    public class CleanserTests
    {
        static string[] Lines(string path) { return File.ReadAllLines(path); }

        [Fact]
        public void WritesStandardizedGoodRowsAndReport()
        {
            var cleanser = new Cleanser();
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // The < and & in the file name check that the report XML escapes it, which is tested
            // by parsing the report below.
            string text = ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(ModuleRun.SampleFile("a<b&c.csv"), output));
            Assert.Equal((int)Job.states.done, cleanser.getState());
            Assert.Equal(output, cleanser.getOutput("outputFile"));
            // The header and every value are double-quoted and pipe-separated, dates are
            // year-first and 12.50 is trimmed to 12.5. The short and blank lines are dropped. The
            // last row is kept, with its invalid zip and amount emptied.
            Assert.Equal(new[] {
                "\"Born\"|\"Sex\"|\"Zip\"|\"Amount\"",
                "\"2001-03-05\"|\"M\"|\"10001\"|\"12.5\"",
                "\"1999-01-02\"|\"F\"|\"90210\"|\"7\"",
                "\"2001-03-05\"|\"M\"|\"10001\"|\"12.5\"",
                "\"2010-12-31\"|\"F\"|\"\"|\"\"" }, Lines(output));
            Assert.Matches(@"Read\s+6\s+\(7 including header\)", text);
            Assert.Matches(@"Bad\s+1", text);
            Assert.Matches(@"Empty\s+1", text);
            Assert.Matches(@"Duplicate\s+0", text);
            // 4 written = 6 read - 1 bad - 1 empty; with dedupe none, the repeated row stays.
            Assert.Matches(@"Wrote\s+4", text);

            var table = (DataTable)cleanser.getOutput("inputStatsTable");
            Assert.Equal(new[] { "Born", "Sex", "Zip", "Amount" }, table.Rows.Cast<DataRow>().Select(r => r["Field"]));
            Assert.Equal("1", table.Rows[2]["Invalid"]);
            Assert.Equal("32", table.Rows[3]["Sum"]);

            XDocument report = XDocument.Parse((string)cleanser.getOutput("reportXml"));
            Assert.Equal("6", report.Descendants("rows").Single().Attribute("read").Value);
            Assert.Contains("a<b&c.csv", report.Descendants("output").Single().Value);
            // One cde element per format element, four here.
            Assert.Equal(4, report.Descendants("cde").Count());

            cleanser = new Cleanser();
            ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(ModuleRun.SampleFile(text: "Born,Sex\n3/5/2001,M,10001,1\n"), output));
            Assert.Equal((int)Job.states.done, cleanser.getState());
            table = (DataTable)cleanser.getOutput("inputStatsTable");
            // With only two header names, the Cleanser names the rest Column 3 and Column 4 by
            // one-based position.
            Assert.Equal(new[] { "Born", "Sex", "Column 3", "Column 4" }, table.Rows.Cast<DataRow>().Select(r => r["Field"]));
        }

        /// <summary>
        /// Without deduping, 4 rows are written; each case gives the rows left, and the file holds
        /// one more line for the header.
        /// </summary>
        [Theory]
        [InlineData("record", 0, 3)]
        [InlineData("column", 0, 3)]
        [InlineData("column", 1, 2)]
        public void DeDupes(string option, int column, int rowsWritten)
        {
            var cleanser = new Cleanser();
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            string text = ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(ModuleRun.SampleFile(), output, option, column));
            Assert.Equal((int)Job.states.done, cleanser.getState());
            Assert.Equal(rowsWritten + 1, Lines(output).Length);
            // Duplicates = 4 - written. The record key and Born (column 0) each drop the repeated
            // 3/5/2001 row. Sex (column 1) keeps one M and one F and drops 2.
            Assert.Matches(@"Duplicate\s+" + (4 - rowsWritten), text);
        }

        [Fact]
        public void RecordDeDupeKeysOnTheWholeLine()
        {
            // Two different lines with the same string hash code, found by the birthday bound.
            var seen = new Dictionary<int, string>();
            string a = null, b = null;
            // seen maps each hash to the first line that had it; with 2^32 hash values, sqrt(2^32)
            // = 65536 sets the scale of how many lines a clash usually takes.
            for (int i = 0; b == null; i++)
            {
                string line = "3/5/2001,M,10001," + i;
                if (seen.TryGetValue(line.GetHashCode(), out a)) b = line;
                else seen[line.GetHashCode()] = line;
            }
            var cleanser = new Cleanser();
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(ModuleRun.SampleFile(text: "Born,Sex,Zip,Amount\n" + a + "\n" + b + "\n" + a + "\n"), output, "record"));
            // The header, a and b remain: only the true repeat of a goes, while b, equal to a only
            // by hash, stays.
            Assert.Equal(3, Lines(output).Length);
        }

        [Fact]
        public void DeDupeColumnBeyondFieldsEndsInError()
        {
            var cleanser = new Cleanser();
            // Column 4 is zero-based, so the message shows it as 5 against the file's four
            // columns.
            string text = ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(ModuleRun.SampleFile(), Path.GetTempFileName(), "column", 4));
            Assert.Equal((int)Job.states.errored, cleanser.getState());
            Assert.Contains("The De-duping column number (5) is greater than the number of columns in the file (4).", text);
        }

        [Fact]
        public void AllFilesInFolderMergeIntoOneOutput()
        {
            string file = ModuleRun.SampleFile();
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "more.csv"), "Born,Sex,Zip,Amount\n5/6/2007,F,60601,1\n");
            var cleanser = new Cleanser();
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(file, output, allFiles: true));
            Assert.Equal((int)Job.states.done, cleanser.getState());
            // One header, 4 rows from data.csv and 1 from more.csv make 6 lines.
            Assert.Equal(6, Lines(output).Length);
            Assert.Contains("\"2007-05-06\"|\"F\"|\"60601\"|\"1\"", Lines(output));
        }

        [Fact]
        public void NoOutputFileGivesANewTempFile()
        {
            var cleanser = new Cleanser();
            // A null output path makes the module create a temp file, reported through the
            // outputFile output; 5 lines are the header plus 4 rows.
            ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(ModuleRun.SampleFile(), null));
            string output = (string)cleanser.getOutput("outputFile");
            Assert.True(File.Exists(output));
            Assert.Equal(5, Lines(output).Length);
        }
    }

    public class ModuleCancelTests
    {
        /// <summary>
        /// 400,000 rows so that work is left when cancel arrives; i % 12 + 1 and i % 28 + 1 keep
        /// every month and day valid.
        /// </summary>
        static string BigFile()
        {
            var lines = new List<string> { "Born,Sex,Zip,Amount" };
            for (int i = 0; i < 400000; i++) lines.Add(string.Format("{0}/{1}/2001,M,10001,{2}", i % 12 + 1, i % 28 + 1, i));
            return ModuleRun.SampleFile("big.csv", string.Join("\n", lines));
        }

        [Fact]
        public void CancelStopsEitherModule()
        {
            string file = BigFile();
            // Passed as whileRunning: after start it waits 300 ms on the test thread, then
            // cancels.
            Action<Module> cancel = m => { Thread.Sleep(300); m.cancel(); };
            var profiler = new Profiler();
            ModuleRun.Run(profiler, ModuleRun.ProfilerInputs(file), cancel);
            Assert.Equal((int)Job.states.cancelled, profiler.getState());
            // A cancelled profile leaves the stats table with no columns.
            Assert.Equal(0, ((DataTable)profiler.getOutput("inputStatsTable")).Columns.Count);

            var cleanser = new Cleanser();
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            ModuleRun.Run(cleanser, ModuleRun.CleanserInputs(file, output), cancel);
            Assert.Equal((int)Job.states.cancelled, cleanser.getState());
            // Fewer lines than the header plus 400,000 rows shows that writing stopped early.
            Assert.True(Lines(output).Length < 400001);
        }

        static string[] Lines(string path) { return File.ReadAllLines(path); }
    }

    public class InputDialogTests
    {
        /// <summary>
        /// Shows the dialog, pumps messages so it loads, clicks OK and tells whether it closed with
        /// OK.
        /// </summary>
        static bool ClickOk(Form dlg)
        {
            dlg.Show();
            Application.DoEvents();
            Ui.Get<Button>(dlg, "bOK").PerformClick();
            return dlg.DialogResult == DialogResult.OK;
        }

        [Fact]
        public void ProfilerDialogGivesItsParamsAndRejectsBadMaxRows()
        {
            var dlg = new ProfilerInputDlg();
            dlg.Show();
            Application.DoEvents();
            Ui.Get<RadioButton>(dlg, "radioPartial").Checked = true;
            // Partial profiling with a zero or non-numeric row count shows a message box and keeps
            // the dialog open.
            foreach (string bad in new[] { "0", "ten" })
            {
                Ui.Get<TextBox>(dlg, "tb_maxRows").Text = bad;
                var boxes = Ui.DismissingMessageBoxes(() => Ui.Get<Button>(dlg, "bOK").PerformClick());
                Assert.NotEmpty(boxes);
                Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
            }
            Ui.Get<TextBox>(dlg, "tb_maxRows").Text = "250";
            Ui.Get<CheckBox>(dlg, "checkBox_allFilesInDir").Checked = true;
            Ui.Get<CheckBox>(dlg, "checkbox_distinctRecords").Checked = false;
            Ui.Get<Button>(dlg, "bOK").PerformClick();
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            // Distinct fields stays true from the dialog's default, while distinct records follows
            // the unchecked box.
            Assert.Equal(new Dictionary<string, object> {
                { "maxRowsToProfile", 250 }, { "allFilesInDir", true }, { "trackDistinctFields", true }, { "trackDistinctRecords", false } },
                dlg.getParams());

            var all = new ProfilerInputDlg();
            Assert.True(ClickOk(all));
            // Left at its default choice, the dialog asks for every row as int.MaxValue.
            Assert.Equal(int.MaxValue, all.getParams()["maxRowsToProfile"]);
        }

        [Fact]
        public void CleanserDialogNeedsAnOutputFileAndGivesZeroBasedColumn()
        {
            // Settings.Default is shared state: the dialog takes its output file name from it, and
            // OK writes the chosen delimiter back to it.
            var settings = Belsarel.Fathom.Settings.Default;
            settings.cleanser_outputFilename = "";
            var dlg = new CleanserInputDlg();
            dlg.Show();
            Application.DoEvents();
            var boxes = Ui.DismissingMessageBoxes(() => Ui.Get<Button>(dlg, "bOK").PerformClick());
            Assert.NotEmpty(boxes);
            Assert.NotEqual(DialogResult.OK, dlg.DialogResult);

            string output = Path.Combine(Path.GetTempPath(), "out.txt");
            settings.cleanser_outputFilename = output;
            dlg = new CleanserInputDlg();
            dlg.Show();
            Application.DoEvents();
            Ui.Get<ComboBox>(dlg, "cb_delimiter").SelectedItem = TokenFactory.getFieldDelimiters().First(t => t.xml == "pipe");
            Ui.Get<ComboBox>(dlg, "cb_qualifier").SelectedItem = TokenFactory.getTextQualifiers().First(t => t.xml == "single-quote");
            Ui.Get<ComboBox>(dlg, "cb_dedupeOption").SelectedItem = Cleanser.DedupeOption.column;
            // The box shows 1 for the first column; getParams gives it zero-based, as 0.
            Ui.Get<NumericUpDown>(dlg, "numeric_deDupeColNo").Value = 1;
            Ui.Get<Button>(dlg, "bOK").PerformClick();
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            var p = dlg.getParams();
            Assert.Equal(output, p["outputFile"]);
            Assert.Equal("pipe", p["outputFieldDelimiter"]);
            Assert.Equal("single-quote", p["outputTextQualifier"]);
            Assert.Equal("column", p["dedupingOption"]);
            Assert.Equal(0, p["dedupingColumnNumber"]);
            Assert.Equal(false, p["allFilesInDir"]);
            Assert.Equal("pipe", settings.cleanser_outputFieldDelimiter);

            dlg = new CleanserInputDlg();
            dlg.Show();
            Application.DoEvents();
            // Text typed into the combo boxes, instead of a chosen item, passes through as the
            // delimiter and qualifier.
            Ui.Get<ComboBox>(dlg, "cb_delimiter").Text = "#";
            Ui.Get<ComboBox>(dlg, "cb_qualifier").Text = "~";
            Ui.Get<Button>(dlg, "bOK").PerformClick();
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            Assert.Equal("#", dlg.getParams()["outputFieldDelimiter"]);
            Assert.Equal("~", dlg.getParams()["outputTextQualifier"]);
        }
    }
}
