/*
 * Drives the main window end to end. Opening a file discovers its delimited format and fills a
 * split grid whose bottom pane holds standardized values, and choosing a different element for a
 * column re-converts that column. Starting a module runs it under the form's timer while the
 * window shows output text, progress and a statistics table. Settings persist the input file, last
 * module and activation code, so the tests clear or restore them where a result depends on them.
 * Private controls are reached by name through the Ui helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belsarel.Controls.WindowedSplitGrid;
using Belsarel.Fathom;
using Belsarel.IElements;
using Belsarel.Modules;
using Belsarel.Tests.Controls;
using Belsarel.Tests.Modules;
using Xunit;

namespace Belsarel.Tests.Fathom
{
    public class MainFormTests
    {
        /// <summary>
        /// The form is shown and the message queue pumped before openFile, so the file loads into a
        /// window already on screen. The fixture path is made absolute because that same path is
        /// stored in the settings.
        /// </summary>
        static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            form.openFile(Path.GetFullPath("Sample Data.txt"));
            return form;
        }

        static IDelimitedFormat Format(MainForm form) { return Ui.Get<IDelimitedFormat>(form, "format"); }
        static WindowedSplitGrid Grid(MainForm form) { return Ui.Get<WindowedSplitGrid>(form, "grid"); }
        static IEnumerable<string> Headers(MainForm form) { return Ui.Get<List<TextBox>>(Grid(form), "headerControls").Select(h => h.Text); }

        [Fact]
        public void OpeningFilesDiscoversTheirFormat()
        {
            using (MainForm form = Open())
            {
                // Column titles come from the header row, but each type comes from the data, which
                // is why ZIP and Physician NPI are discovered as Decimal.
                Assert.Equal(new[] { "Visit Date", "Gender", "ZIP", "Physician NPI", "Amount", "Time" }, Headers(form));
                IDelimitedFormat format = Format(form);
                Assert.Equal(',', format.FieldDelimiter);
                // '\0' means no text qualifier was found in this file.
                Assert.Equal('\0', format.TextQualifier);
                Assert.True(format.HasHeader);
                Assert.Equal(new[] { "Date", "String", "Decimal", "Decimal", "Decimal", "Time" }, format.getElements().Select(e => e.Name));
                Assert.Equal(new[] { "Date", "String", "Decimal", "Decimal", "Decimal", "Time" }, Enumerable.Range(0, 6).Select(i => Grid(form).getItem(i).label));
                Assert.Equal(Path.GetFullPath("Sample Data.txt"), Settings.Default.inputFile);

                // Opening a pipe-delimited file with quoted fields replaces the format. The quotes
                // let "Smith, J" keep its comma inside one field, and the bottom grid shows the
                // date standardized.
                string pipe = ModuleRun.SampleFile("pipe.txt", "\"Name\"|\"Born\"\n\"Smith, J\"|\"3/5/2001\"\n\"Doe\"|\"4/6/2002\"\n");
                form.openFile(pipe);
                format = Format(form);
                Assert.Equal('|', format.FieldDelimiter);
                Assert.Equal('"', format.TextQualifier);
                Assert.Equal(new[] { "Name", "Born" }, Headers(form));
                Assert.Equal(new[] { "String", "Date" }, format.getElements().Select(e => e.Name));
                Assert.Equal(new[] { "Name", "Born" }, format.getElements().Select(e => e.Label));
                DataGridView bottom = Ui.Get<DataGridView>(Grid(form), "bottom");
                Assert.Equal("Smith, J", bottom[0, 0].Value);
                Assert.Equal("2001-03-05", bottom[1, 0].Value);

                // Unchecking the header box updates the format at once, and the column titles fall
                // back to numbered names starting at 0.
                Ui.Get<CheckBox>(form, "hasHeaderBox").Checked = false;
                Assert.False(Format(form).HasHeader);
                Assert.Equal(new[] { "Col 0", "Col 1" }, Headers(form));
            }
        }

        [Fact]
        public void PickingAnElementChangesTheFormatAndTheConvertedColumn()
        {
            using (MainForm form = Open())
            {
                var boxes = Ui.Get<List<Belsarel.Controls.AutoCompleteBox>>(Grid(form), "acBoxes");
                // Typing "zip" and pressing Return in the third column's box replaces that element
                // with ZipCode while keeping its label. The bottom grid then shows that column
                // converted, with row 5 as empty text.
                Ui.Type(boxes[2], "zip", Keys.Return);
                ICDE zip = Format(form).getElement(2);
                Assert.Equal("ZipCode", zip.Name);
                Assert.Equal("ZIP", zip.Label);
                DataGridView bottom = Ui.Get<DataGridView>(Grid(form), "bottom");
                Assert.Equal("02139", bottom[2, 3].Value);
                Assert.Equal("", bottom[2, 5].Value);
            }
        }

        /// <summary>
        /// Polls the form's timer until it is disabled, pumping messages so the module can advance,
        /// and fails after 30 seconds.
        /// </summary>
        static void WaitForModule(MainForm form)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (Ui.Get<Timer>(form, "timer").Enabled)
            {
                Assert.True(DateTime.Now < end, "module did not end");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void RunsTheModulesFromTheWindow()
        {
            // As a new user: no saved settings (user.config under the company's folder).
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.CompanyName);
            // Reload makes Settings drop the values it had already read, so this run starts from
            // defaults.
            foreach (string config in Directory.Exists(saved) ? Directory.GetFiles(saved, "user.config", SearchOption.AllDirectories) : new string[0]) File.Delete(config);
            Settings.Default.Reload();
            using (MainForm form = Open())
            {
                Ui.Get<ComboBox>(form, "moduleBox").SelectedIndex = 0;
                var profiler = new Profiler();
                // The Profiler inputs set no row limit, read only the opened file, and track
                // distinct fields and records.
                foreach (var p in new Dictionary<string, object> { { "maxRowsToProfile", int.MaxValue }, { "allFilesInDir", false }, { "trackDistinctFields", true }, { "trackDistinctRecords", true } })
                    profiler.setInput(p.Key, p.Value);
                form.startModule(profiler);
                WaitForModule(form);
                Assert.Contains("INVALID VALUES:", Ui.Get<TextBox>(form, "outputBox").Text);
                Assert.Equal(100, Ui.Get<ProgressBar>(form, "progressBar").Value);
                var stats = (DataTable)Ui.Get<DataGridView>(form, "statsGrid").DataSource;
                // The statistics table has one row per column, six here, starting with the first
                // column's title.
                Assert.Equal(6, stats.Rows.Count);
                Assert.Equal("Visit Date", stats.Rows[0]["Field"]);
                // Starting a module stores its index as lastModule.
                Assert.Equal(0, Settings.Default.lastModule);

                // The Cleanser through its dialog, with the delimiter and qualifier as saved.
                Ui.Get<ComboBox>(form, "moduleBox").SelectedIndex = 1;
                string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
                Settings.Default.cleanser_outputFilename = output;
                // runModule opens the cleanser dialog, so a timer keeps ticking until that dialog
                // appears, presses OK, and then stops itself.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) => { foreach (var dlg in Application.OpenForms.OfType<CleanserInputDlg>().ToList()) { timer.Stop(); Ui.Get<Button>(dlg, "bOK").PerformClick(); } };
                timer.Start();
                Ui.Call(form, "runModule");
                timer.Dispose();
                WaitForModule(form);
                Assert.Contains("PERFORMANCE:", Ui.Get<TextBox>(form, "outputBox").Text);
                Assert.Equal(6, ((DataTable)Ui.Get<DataGridView>(form, "statsGrid").DataSource).Rows.Count);
                string[] lines = File.ReadAllLines(output);
                // The output holds the header plus eight converted rows in default reps; Decimal
                // drops the trailing zero (125.5) and Time gains seconds.
                Assert.Equal("Visit Date,Gender,ZIP,Physician NPI,Amount,Time", lines[0]);
                Assert.Equal("2001-03-05,M,10001,1234567893,125.5,13:45:00", lines[1]);
                Assert.Equal(9, lines.Length);
                Settings.Default.Reload(); // as the next start reads them
                Assert.Equal(1, Settings.Default.lastModule);
                // After the reload the persisted values must hold the cleanser's index and the
                // activation code asserted here.
                Assert.Equal("TrialPeriod", Settings.Default.activationCode);
            }
        }

        [Fact]
        public void MainWithACorruptedCodeEndsWithoutTheWindow()
        {
            // A corrupted activation code must make Main return without showing the main window or
            // the activation form. The timer closes either one if it does appear, so the test
            // cannot hang, and the stored code is put back in finally.
            string stored = Settings.Default.activationCode;
            Settings.Default.activationCode = "corrupted";
            bool windowOpened = false;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f is MainForm || f is Belsarel.Licensing.ActivationForm) { windowOpened = true; f.Close(); }
                }
            };
            timer.Start();
            try
            {
                Program.Main();
            }
            finally
            {
                timer.Dispose();
                Settings.Default.activationCode = stored;
            }
            Assert.False(windowOpened);
        }
    }
}
