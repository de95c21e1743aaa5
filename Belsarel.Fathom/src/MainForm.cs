/*
 * Opens a delimited file by reading up to its first 10,000 characters and letting FileParser find
 * the delimiter and text qualifier. A delimited format then gets its elements from a parsed sample
 * line and labels. The split grid shows every line parsed with those settings beside each column's
 * values standardized by its element. Picking another element in the grid replaces that column's
 * element in the format. Running a module gives it the path and the format's XML, then a timer
 * polls its progress, state and output until the job ends, when the stats table is shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belsarel.Analytical_2;
using Belsarel.Controls.WindowedSplitGrid;
using Belsarel.IElements;
using Belsarel.Jobs;
using Belsarel.Modules;
using Belsarel.Utilities;

namespace Belsarel.Fathom
{
    /// <summary>
    /// The main window: opens a delimited file, discovers its format, shows it in a split grid
    /// with an element per column, and runs the Profiler or the Cleanser on it.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// The sample used to discover the format; a shorter file is read whole.
        /// </summary>
        private const int SAMPLE_CHARS = 10000;

        private Button openButton = new Button { Text = "Open...", AutoSize = true };
        private CheckBox hasHeaderBox = new CheckBox { Text = "Has header", Checked = true, AutoSize = true };
        private ComboBox moduleBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private Button runButton = new Button { Text = "Run", AutoSize = true };
        private Button cancelButton = new Button { Text = "Cancel", AutoSize = true, Enabled = false };
        private ProgressBar progressBar = new ProgressBar { Width = 200 };
        private WindowedSplitGrid grid = new WindowedSplitGrid { Dock = DockStyle.Fill };
        private TextBox outputBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8) };
        private DataGridView statsGrid = new DataGridView { ReadOnly = true, Dock = DockStyle.Fill, AllowUserToAddRows = false };
        /// <summary>
        /// A Windows Forms timer, so each tick runs on the UI thread and can update the controls
        /// directly.
        /// </summary>
        private Timer timer = new Timer { Interval = 100 };

        private string inputFile;
        private IDelimitedFormat format;
        private List<string> elementNames;
        private List<WindowedSplitGridItem> items;
        /// <summary>
        /// Null until the first run; the Cancel button and the timer read it only after startModule
        /// has set it.
        /// </summary>
        private Module module;

        public MainForm()
        {
            Text = "Belsarel Fathom";
            Width = 1000;
            Height = 750;
            moduleBox.Items.AddRange(new object[] { "Profiler", "Cleanser" });
            // The saved index is clamped to 0..1, so a stale setting such as -1 or 5 still selects
            // Profiler or Cleanser respectively.
            moduleBox.SelectedIndex = Math.Min(Math.Max(Settings.Default.lastModule, 0), 1);

            var toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            toolbar.Controls.AddRange(new Control[] { openButton, hasHeaderBox, moduleBox, runButton, cancelButton, progressBar });
            var results = new SplitContainer { Dock = DockStyle.Fill };
            results.Panel1.Controls.Add(outputBox);
            results.Panel2.Controls.Add(statsGrid);
            var main = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 420 };
            main.Panel1.Controls.Add(grid);
            main.Panel2.Controls.Add(results);
            Controls.Add(main);
            // The toolbar is added after the fill container so it is docked first and takes the
            // top strip, leaving the container the rest.
            Controls.Add(toolbar);

            grid.topLabelText = "Values in the file";
            grid.bottomLabelText = "Standardized by the element picked for each column";
            // One grid item per element name, in the same order, so a name's index in elementNames
            // is its item's index in items; each item standardizes a cell with its own element
            // instance.
            elementNames = Factory.getCDENames().ToList();
            items = elementNames.Select(name =>
            {
                ICDE converter = Factory.makeCDE(name);
                return new WindowedSplitGridItem(name, v => converter.standardize(v));
            }).ToList();

            openButton.Click += (s, e) => chooseFile();
            // Changing the header choice reopens the file, since it decides which lines become
            // labels and sample.
            hasHeaderBox.CheckedChanged += (s, e) => { if (inputFile != null) openFile(inputFile); };
            runButton.Click += (s, e) => runModule();
            cancelButton.Click += (s, e) => module.cancel();
            grid.SplitGridSelectedItemChanged += setColumnElement;
            timer.Tick += (s, e) => showProgress();
            // The last file opened is reopened at start if it still exists.
            Load += (s, e) => { if (File.Exists(Settings.Default.inputFile)) openFile(Settings.Default.inputFile); };
        }

        private void chooseFile()
        {
            using (var dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    openFile(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Discovers the file's format from its start and shows the file with the element found
        /// for each column.
        /// </summary>
        internal void openFile(string path)
        {
            string sample;
            using (var reader = new StreamReader(path))
            {
                char[] buffer = new char[SAMPLE_CHARS];
                // Only the characters actually read go into the string, so a 300-character file
                // gives a 300-character sample.
                sample = new string(buffer, 0, reader.Read(buffer, 0, SAMPLE_CHARS));
            }
            int numColumns;
            char delimiter, qualifier;
            if (!FileParser.discover(sample, out numColumns, out delimiter, out qualifier))
            {
                MessageBox.Show(this, string.Format("\"{0}\" is empty.", path), "Open");
                return;
            }
            bool hasHeader = hasHeaderBox.Checked;
            // Splitting on LF and dropping a trailing CR makes CRLF and LF files give the same
            // lines; the last line may be cut short by the sample limit.
            string[] lines = sample.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            var discovery = new FileDiscoveryInfo(path, delimiter, qualifier,
                FileParser.parseLine(lines[0], delimiter, qualifier),
                FileParser.parseLine(hasHeader && lines.Length > 1 ? lines[1] : lines[0], delimiter, qualifier),
                hasHeader);

            format = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            format.FieldDelimiter = delimiter;
            format.TextQualifier = qualifier;
            format.HasHeader = hasHeader;
            format.discoverElements(discovery.sampleLineCols, discovery.colLabels);

            inputFile = path;
            // Saved so the next start reopens this file.
            Settings.Default.inputFile = path;
            Settings.Default.Save();
            Text = "Belsarel Fathom - " + Path.GetFileName(path);

            grid.clearAll();
            // The grid reads the whole file itself, splitting each line with the same delimiter
            // and qualifier as the sample.
            grid.config(path, line => FileParser.parseLine(line, delimiter, qualifier), hasHeader, format.NumElements, items, 0, 1000000);
            // Each column starts on the item whose label is the name of the element the format
            // chose, so every such name must appear in Factory.getCDENames or IndexOf gives -1.
            grid.setItems(format.getElements().Select(cde => items[elementNames.IndexOf(cde.Name)]).ToList());
        }

        /// <summary>
        /// A column's element picked in the grid replaces the format's element there.
        /// </summary>
        private void setColumnElement(int columnNdx, WindowedSplitGridItem item)
        {
            // A fresh element replaces the old one but keeps the column's label, so the column's
            // name survives the change.
            ICDE cde = Factory.makeCDE(item.label);
            cde.Label = format.getElement(columnNdx).Label;
            format.setElement(columnNdx, cde);
        }

        private void runModule()
        {
            if (format == null)
            {
                return;
            }
            // Index 0 is Profiler and any other is Cleanser, in the order the box was filled.
            Module newModule = moduleBox.SelectedIndex == 0 ? new Profiler() : new Cleanser();
            if (newModule.showInputDlg(this))
            {
                startModule(newModule);
            }
        }

        /// <summary>
        /// Gives the module the open file and its format beside the dialog's parameters, and
        /// starts it.
        /// </summary>
        internal void startModule(Module newModule)
        {
            Settings.Default.lastModule = moduleBox.SelectedIndex;
            Settings.Default.Save();
            // Set before mapInputs reads the inputs; the format goes as XML, so element picks made
            // in the grid up to now are included.
            newModule.setInput("inputFile", inputFile);
            newModule.setInput("formatXML", format.toXml());
            newModule.mapInputs();
            module = newModule;
            outputBox.Clear();
            progressBar.Value = 0;
            statsGrid.DataSource = null;
            // Run stays disabled until showProgress sees the job end, so module is not replaced
            // while a job is running.
            runButton.Enabled = false;
            cancelButton.Enabled = true;
            module.start();
            // Started after the job, so the first tick finds a started module.
            timer.Start();
        }

        private void showProgress()
        {
            // Clamped to 0..100 because ProgressBar.Value throws outside its range.
            progressBar.Value = (int)Math.Max(0, Math.Min(100, module.getProgress()));
            // The state is read before the output, so once the job has ended this read drains all
            // that its worker wrote.
            var state = (Job.states)module.getState();
            // CRLF is first collapsed to LF so it is not doubled, then every LF becomes a platform
            // newline that the text box breaks on.
            outputBox.AppendText(module.getOutput().Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
            if (state == Job.states.done || state == Job.states.errored || state == Job.states.cancelled)
            {
                timer.Stop();
                // Outputs are mapped for errored and cancelled jobs as well, before the stats
                // table is read.
                module.mapOutputs();
                statsGrid.DataSource = module.getOutput("inputStatsTable");
                if (state == Job.states.done)
                {
                    // Only a finished job fills the bar; a failed or cancelled run leaves it where
                    // it stopped.
                    progressBar.Value = 100;
                }
                runButton.Enabled = true;
                cancelButton.Enabled = false;
            }
        }
    }
}
