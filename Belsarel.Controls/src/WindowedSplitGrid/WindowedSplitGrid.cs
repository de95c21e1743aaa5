/*
 * Displays a window of lines from a file that may be too large to load, in two stacked grids: the
 * top grid shows each line's parsed fields and the bottom grid shows each field passed through a
 * conversion function chosen per column in the autocomplete boxes above. WindowedFileReader
 * supplies only the lines that fit on screen; ReloadFileData parses them into a DataTable,
 * LoadTopGrid fills the top grid from it, and DoScroll builds the bottom grid from the top grid's
 * cell text. Two vertical scroll bars are kept equal and map a 0 to 100 position to a byte offset,
 * while horizontal scrolling of the bottom grid is copied to the top grid and the header controls.
 * config must run before scrolling, resizing or HasHeader can touch the reader, and line_has_error
 * must stay index-aligned with the rows of both grids.
 */
namespace Belsarel.Controls.WindowedSplitGrid {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Data;
    using System.IO;
    using Belsarel.Utilities;

    public class WindowedSplitGrid : UserControl {
        /// <summary>
        /// Put in the first cell of a row whose field count does not match, in place of that cell's
        /// value.
        /// </summary>
        private const String CORRUPT_ROW = "Corrupt row (wrong number of columns)";
        /// <summary>
        /// Splits one line of file text into its fields; the field count is compared with
        /// numColumns to flag corrupt rows.
        /// </summary>
        public delegate List<String> LineParsingFunction(String line);
        /// <summary>
        /// Signature of SplitGridSelectedItemChanged: the zero-based column index and the item now
        /// chosen for that column.
        /// </summary>
        public delegate void itemChanged(int columnNdx, WindowedSplitGridItem item);

        /// <summary>
        /// Stays null until config, so property setters and the resize path check it before
        /// reloading.
        /// </summary>
        private WindowedFileReader reader;

        private int itemPaddingPx = 10;
        private List<String> _headers = new List<String>();

        /// <summary>
        /// Byte positions of the rows now shown, rebuilt on every reload; a skipped header line is
        /// not recorded.
        /// </summary>
        private List<Int64> linePositions;
        /// <summary>
        /// One flag per row of the current DataTable, in the same order; LoadTopGrid and DoScroll
        /// index it by row number, so it must be rebuilt together with the table.
        /// </summary>
        private List<bool> line_has_error;
        private Color LAST_ERROR_COLOR = Color.LightBlue;
        /// <summary>
        /// Together with minTimeBetweenRedraws, this limits reloads while the thumb is dragged to
        /// one per 10 ms.
        /// </summary>
        private DateTime lastRedrawTime = DateTime.MinValue;
        private DataTable data;
        private int minTimeBetweenRedraws = 10;

        /// <summary>
        /// Upper and lower bounds applied to the measured column width in OnGridColumnWidthChanged.
        /// </summary>
        private int MAX_COL_DRAWING_WIDTH_PIXELS = 250;
        private int MIN_COL_DRAWING_WIDTH_PIXELS = 10;
        private int COL_HEADERS_HEIGHT_PIXELS = 25;
        /// <summary>
        /// One box and one header text box per column, at the same index; each text box's Tag is
        /// its box and each box's Tag is its column index.
        /// </summary>
        List<AutoCompleteBox> acBoxes = new List<AutoCompleteBox>();
        List<TextBox> headerControls = new List<TextBox>();

        /// <summary>
        /// The horizontal bar that sits inside the bottom grid; it is null until the constructor
        /// finds it, and OnResized waits for it.
        /// </summary>
        HScrollBar hScrollBar;

        public List<WindowedSplitGridItem> Items { get; private set; }
        IContainer components;

        /// <summary>
        /// Index into Items used as the starting value of every newly created column box.
        /// </summary>
        private int curSelectedItem;

        private Boolean _hasHeader = false;
        /// <summary>
        /// Set while the thumb is dragged, so EndScroll does one final seek even if the last drag
        /// step was skipped by the throttle.
        /// </summary>
        private Boolean scrollPositionChanged = false;

        private System.Windows.Forms.Timer scrollTimer = new System.Windows.Forms.Timer();
        private Stopwatch redrawTimer = new Stopwatch();

        private int numColumns = 0;

        private string _columnNameFormat = "Col {0}";
        private Color _labelColor = Color.Blue;
        private LineParsingFunction lineParser;
        private FastDataGridView top;
        private FastDataGridView bottom;
        private Panel panel;
        private VScrollBar vScrollTop;
        private VScrollBar vScrollBottom;
        private LabelPanel topLabel;
        private LabelPanel bottomLabel;

        /// <summary>
        /// Changing the text re-runs the layout, because the label heights feed into the grid
        /// positions.
        /// </summary>
        public String topLabelText {
            get { return topLabel.Text; }
            set {
                topLabel.Text = value;
                OnResized(null, null);
            }
        }

        public String bottomLabelText {
            get { return bottomLabel.Text; }
            set {
                bottomLabel.Text = value;
                OnResized(null, null);
            }
        }
        /// <summary>
        /// Before config this only stores the flag. After config it re-reads the first line for
        /// names, copies them into the header boxes, reloads the window and re-aligns the top grid
        /// with the bottom grid's horizontal offset. It relies on headerControls having numColumns
        /// entries.
        /// </summary>
        public bool HasHeader {
            get {
                return _hasHeader;
            }
            set {
                _hasHeader = value;
                if (reader != null) {
                    ReadHeaders(reader.filename);
                    for (int i = 0; i < numColumns; i++) {
                        headerControls[i].Text = _headers[i];
                    }

                    ReloadFileData();

                    top.HorizontalScrollingOffset = bottom.HorizontalScrollingOffset;
                }
            }
        }
        /// <summary>
        /// Rebuilds the columns of both grids only; header names and header controls are rebuilt
        /// separately, as config does afterwards.
        /// </summary>
        public int NumColumns {
            get {
                return numColumns;
            }
            set {
                numColumns = value;
                InitDataGrid(top, numColumns);
                InitDataGrid(bottom, numColumns);
            }
        }

        /// <summary>
        /// Example: client height 170 and row height 22 give 7.72, which is floored to 7 rows.
        /// </summary>
        public int visibleRows {
            get {
                int rowHeight = top.RowTemplate.Height;
                double numRows = (double)top.ClientSize.Height / rowHeight;
                // Only rows that fit whole are counted, so the last line read is fully in view.
                return (int)Math.Floor(numRows);
            }
        }

        /// <summary>
        /// Overwrites every header, including names read from the file, with the zero-based index
        /// formatted in, so "Col {0}" yields "Col 0", "Col 1" and so on, then recreates and
        /// repositions the header controls.
        /// </summary>
        public string ColumnNameFormat {
            get {
                return _columnNameFormat;
            }
            set {
                _columnNameFormat = value;
                for (int i = 0; i < _headers.Count; i++) {
                    _headers[i] = String.Format(_columnNameFormat, i);
                }
                RefreshHeaderControls();
                RefreshBottomColumns();
            }
        }

        public Color LabelColor {
            get {
                return _labelColor;
            }
            set {
                _labelColor = value;
                topLabel.ForeColor = _labelColor;
                bottomLabel.ForeColor = _labelColor;
            }
        }

        public LineParsingFunction LineParser {
            set {
                lineParser = value;
            }
        }

        /// <summary>
        /// Finishes the designer layout: it moves controls to their runtime parents, wires the
        /// scroll events and fixes the header style of the top grid.
        /// </summary>
        public WindowedSplitGrid() {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();

            // First throws if the bottom grid holds no HScrollBar child.
            hScrollBar = bottom.Controls.OfType<HScrollBar>().First();
            vScrollTop.Parent = this;
            vScrollBottom.Parent = this;
            top.Parent = panel;
            bottom.Parent = panel;
            topLabel.Parent = panel;
            topLabel.color = Color.FromArgb(150,150,150);
            topLabel.FontColor = Color.White;
            bottomLabel.Parent = panel;
            bottomLabel.color = Color.FromArgb(150, 150, 150);
            bottomLabel.FontColor = Color.White;
            top.TabStop = false;
            bottom.TabStop = false;
            vScrollTop.TabStop = false;
            vScrollBottom.TabStop = false;
            // A scroll bar's Value can reach only Maximum minus LargeChange plus one, so this
            // makes the reachable range exactly 0 to 100, matching the percentage-of-file mapping
            // in OnScroll.
            vScrollTop.Maximum = 100 + vScrollTop.LargeChange - 1;
            vScrollBottom.Maximum = 100 + vScrollBottom.LargeChange - 1;
            vScrollTop.Scroll += OnScroll;
            vScrollBottom.Scroll += OnScroll;
            bottom.Scroll += OnScrollBottom;
            // Only the bottom grid shows a horizontal bar; the top grid follows it through
            // OnScrollBottom.
            bottom.ScrollBars = ScrollBars.Horizontal;
            panel.BorderStyle = BorderStyle.None;

            top.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            top.ColumnHeadersHeight = COL_HEADERS_HEIGHT_PIXELS;
            top.EnableHeadersVisualStyles = false;
            top.ColumnHeadersDefaultCellStyle.ForeColor = Color.Blue;

            top.ReadOnly = true;
            bottom.ReadOnly = true;
        }

        /// <summary>
        /// Adds one extended window style flag to the parameters the base class builds for this
        /// control's window.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// Keeps the table so OnItemChanged can rebuild the top grid without reading the file
        /// again, and fills the bottom grid only after the top grid, because DoScroll reads the top
        /// grid's cells.
        /// </summary>
        public void setData(System.Data.DataTable data) {
            this.data = data;

            LoadTopGrid(data);
            DoScroll();
        }

        /// <summary>
        /// The order of steps matters, as the inline notes show. Items must be non-null and
        /// defaultColumnItemNdx a valid index into it, because RefreshHeaderControls reads
        /// Items[curSelectedItem] for each column. The reader's window size comes from the grid
        /// height at the moment of this call.
        /// </summary>
        public void config(String filename, LineParsingFunction lineParser, bool hasHeader, int numColumns, List<WindowedSplitGridItem> columnItems, int defaultColumnItemNdx, int bufferBytes) {
            this.lineParser = lineParser;
            this._hasHeader = hasHeader;
            this.Items = columnItems;
            curSelectedItem = defaultColumnItemNdx;

            NumColumns = numColumns;

            ReadHeaders(filename); // dependencies: NumColumns, lineParser, hasHeader


            RefreshHeaderControls(); // dependencies: headers, Items, curSelectedItem
            RefreshBottomColumns();

            reader = new WindowedFileReader(filename, visibleRows, bufferBytes); // dependency: visibleRows
            ReloadFileData(); // dependencies filename, lineParser, hasHeader, NumColumns, headers, reader
        }

        public void setItem(int columnNdx, WindowedSplitGridItem item) {
            acBoxes[columnNdx].Value = item;
            DoScroll();
        }
        /// <summary>
        /// Items are applied from column 0 onward; a shorter list leaves the remaining columns
        /// unchanged, and a longer list than there are boxes throws.
        /// </summary>
        public void setItems(IList<WindowedSplitGridItem> items) {
            for (int i = 0; i < items.Count; i++) {
                acBoxes[i].Value = items[i];
            }
            DoScroll();
        }
        public WindowedSplitGridItem getItem(int columnNdx) {
            return (WindowedSplitGridItem)acBoxes[columnNdx].Value;
        }
        public void refreshBottom() {
            DoScroll();
        }
        /// <summary>
        /// Removes and disposes every header control and clears the rows, but keeps the grid
        /// columns; the header controls must be recreated before rows are shown again, since
        /// DoScroll reads acBoxes for each column.
        /// </summary>
        public void clearAll() {
            panel.SuspendLayout();
            foreach (TextBox tb in headerControls) {
                panel.Controls.Remove(tb);
                tb.Dispose();
            }
            foreach (AutoCompleteBox b in acBoxes) {
                panel.Controls.Remove(b);
                b.Dispose();
            }
            panel.ResumeLayout();
            headerControls.Clear();
            acBoxes.Clear();
            top.Rows.Clear();
            bottom.Rows.Clear();
        }

        /// <summary>
        /// Opens the file on its own stream and reads only the first line, so it works whether or
        /// not the reader exists yet.
        /// </summary>
        private void ReadHeaders(String filename) {
            this._headers = new List<string>();
            using (var sr = new StreamReader(filename)) {
                String rowText = sr.ReadLine();

                // Example: with numColumns 3, a first line that parses to two fields gives the
                // names "Col 0", "Col 1" and "Col 2" even when a header is expected.
                var cols = rowText != null ? lineParser(rowText) : new List<String>();

                // Header text is used only when the first line has exactly numColumns fields;
                // otherwise, as in an empty file, names come from ColumnNameFormat.
                if (_hasHeader && cols.Count == numColumns) {
                    for (int i = 0; i < numColumns; i++)
                        this._headers.Add(cols[i]);
                } else {
                    for (int i = 0; i < numColumns; i++)
                        this._headers.Add(String.Format(_columnNameFormat, i));
                }
                
            }
            
        }

        /// <summary>
        /// Replaces the grid's columns with numColumns numbered columns
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="numColumns"></param>
        void InitDataGrid(DataGridView grid, int numColumns) {
            // Removing and then adding leaves exactly one OnScrollBottom subscription whether or
            // not one existed, and none is active while the columns are cleared.
            grid.Scroll -= OnScrollBottom;
            grid.Columns.Clear();
            grid.Scroll += OnScrollBottom;

            for (int i = 0; i < numColumns; i++) {
                // Column names are index strings; OnGridColumnWidthChanged measures these names,
                // not the header texts.
                grid.Columns.Add(i.ToString(), i.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the top grid from a table. The scroll handlers are detached so clearing and
        /// refilling does not feed scroll events back into the header layout, and the horizontal
        /// offset is saved and restored around the refill.
        /// </summary>
        private void LoadTopGrid(DataTable data) {
            int offset = top.HorizontalScrollingOffset;
            top.Scroll -= OnScrollBottom;
            bottom.Scroll -= OnScrollBottom;
            top.Rows.Clear();
            var toLoad = new List<DataGridViewRow>();

            for (int i = 0; i < numColumns; i++) {
                top.Columns[i].HeaderText = _headers[i];
            }

            // A flagged row keeps the empty values its DataRow was created with, apart from the
            // marker text in its first cell, and is shown in italics on a light blue background.
            for (int i = 0; i < data.Rows.Count; i++) {
                DataGridViewRow row = new DataGridViewRow();
                for (int j = 0; j < data.Rows[i].ItemArray.Length; j++) {
                    String v = data.Rows[i][j].ToString();
                    var cell = new DataGridViewTextBoxCell();
                    if (line_has_error[i] && j == 0) {
                        cell.Value = CORRUPT_ROW;
                    } else {
                        cell.Value = v;
                    }
                    row.Cells.Add(cell);
                }
                if (line_has_error[i]) {
                    row.DefaultCellStyle.BackColor = LAST_ERROR_COLOR;
                    row.DefaultCellStyle.Font = new Font(top.DefaultCellStyle.Font, FontStyle.Italic);
                }
                toLoad.Add(row);
            }
            // Adding the rows in one AddRange call avoids adding them to the grid one at a time.
            top.Rows.AddRange(toLoad.ToArray());
            top.HorizontalScrollingOffset = offset;
            top.Scroll += OnScrollBottom;
            bottom.Scroll += OnScrollBottom;
        }

        /// <summary>
        /// Reads the reader's current window, parses each line into a DataTable row and hands the
        /// table to setData.
        /// </summary>
        void ReloadFileData() {
            if (_hasHeader && reader.checkWindow(WindowedFileReader.WindowPosition.BeginningOfFile) && reader.firstVisibleLineNdx == 0) {
                // Example: with 7 visible rows the reader is asked for 8 lines; the header at byte
                // 0 is skipped below, leaving 7 rows.
                reader.VisibleLines = (visibleRows + 1); // reader has a fake line at the start for the header
            } else {
                reader.VisibleLines = visibleRows;
            }

            DataTable dt = new System.Data.DataTable();

            line_has_error = new List<bool>();

            HashSet<string> usedColumnNames = new System.Collections.Generic.HashSet<String>();

            for (int i = 0; i < numColumns; i++) {
                String s = _headers[i];

                //Ensures that the header names are unique since the DataTable requires unique header names
                for (; usedColumnNames.Contains(s); s += ' ') {

                }

                usedColumnNames.Add(s);
                dt.Columns.Add(s);
            }
            linePositions = new List<Int64>();

            foreach (var line in reader) {

                // The parser runs on every line, including the header line that is skipped next.
                List<String> lineData = lineParser(line.text);

                // The header is recognised by its byte position 0, so it is skipped only when the
                // window starts at the file's start.
                if (line.pos == 0 && _hasHeader) {
                    continue;
                }
                var aRow = dt.NewRow();
                linePositions.Add(line.pos);
                // Lines with zero or one field are not flagged. Example: with numColumns 4, "a,b"
                // is flagged, while "a" gives a row with "a" in column 0 and the other cells
                // empty.
                if (lineData.Count != numColumns && lineData.Count > 1) {
                    line_has_error.Add(true);
                } else {
                    for (int i = 0; i < lineData.Count; i++) {
                        aRow[i] = lineData[i];
                    }
                    line_has_error.Add(false);
                }

                dt.Rows.Add(aRow);
            }

            setData(dt);
        }

        /// <summary>
        /// A click on a header label moves focus to the column box stored in its Tag.
        /// </summary>
        private void textBox_Click(object sender, EventArgs e) {
            TextBox box = (TextBox)sender;
            AutoCompleteBox controlForBox = (AutoCompleteBox)box.Tag;

            controlForBox.Focus();
        }

        /// <summary>
        /// Disposes the previous header controls and creates a fresh box and label pair for each
        /// column. The box Tag holds the column index that OnItemChanged reports, and BringToFront
        /// keeps both above the grids in the panel.
        /// </summary>
        private void RefreshHeaderControls() {
            panel.SuspendLayout();
            foreach (TextBox tb in headerControls) {
                panel.Controls.Remove(tb);
                tb.Dispose();
            }
            foreach (AutoCompleteBox b in acBoxes) {
                panel.Controls.Remove(b);
                b.Dispose();
            }
            headerControls.Clear();
            acBoxes.Clear();
            for (int i = 0; i < numColumns; i++) {

                var acBox = new AutoCompleteBox();
                panel.Controls.Add(acBox);
                acBox.TabIndex = i;
                acBox.BringToFront();
                acBox.Tag = i;
                acBox.itemValueChanged += new AutoCompleteBox.itemChanged(OnItemChanged);
                acBox.leaveFocus += new AutoCompleteBox.lostFocus(OnLostFocus);
                acBox.DataSource = Items.ToArray();
                acBox.Value = Items[curSelectedItem];
                acBoxes.Add(acBox);

                var headerLabel = new TextBox();
                panel.Controls.Add(headerLabel);
                headerLabel.BringToFront();
                headerLabel.ReadOnly = true;
                headerLabel.Text = _headers[i];
                headerLabel.TabStop = false;
                headerLabel.Tag = acBox;
                headerLabel.Click += new System.EventHandler(this.textBox_Click);
                headerControls.Add(headerLabel);
            }
            panel.ResumeLayout();
        }

        /// <summary>
        /// Places each header label and box above its column, shifted left by the top grid's
        /// horizontal offset so they scroll with it. Example: at offset 0 the first column starts
        /// at x = -1 + 2 = 1; if that box's viewWidth is 80, the next starts at 81. Each box's
        /// drop-down is limited to reach no lower than the bottom grid's lower edge.
        /// </summary>
        private void RefreshBottomColumns() {

            DrawingControl.SuspendDrawing(panel);
            int left = -1;
            for (int i = 0; i < numColumns; i++) {

                var headerLabel = headerControls[i];
                headerLabel.Width = top.Columns[i].Width;
                headerLabel.Top = 0;
                headerLabel.Left = -top.HorizontalScrollingOffset + HEADER_PADDING + left;

                var acBox = acBoxes[i];
                acBox.resize(headerLabel.Width);
                acBox.Top = headerLabel.Bottom;
                acBox.Left = headerLabel.Left;
                acBox.maxListHeight = bottom.Bottom - acBox.Bottom;

                left += acBox.viewWidth;
            }
            DrawingControl.ResumeDrawing(panel);
        }

        private const int HEADER_PADDING = 2;

        /// <summary>
        /// Automatically sets controls to prevent scrollbars 
        /// </summary>
        public void enableResizeHandler(bool enable) {
            if (enable) {
                this.Resize += OnResized;
            } else {
                this.Resize -= OnResized;
            }
        }

        /// <summary>
        /// Stacks the parts from top to bottom: two box rows plus padding, the top label, the top
        /// grid, padding, the bottom label and the bottom grid. The two grids share equally what
        /// remains.
        /// </summary>
        private void ResizeLayout() {
            this.SuspendLayout();
            // A throwaway box is built only to read the height a box takes.
            AutoCompleteBox tempAcBox = new AutoCompleteBox();
            int acTextBoxHeight = tempAcBox.viewHeight;
            int topLabelHeight = topLabel.Height;
            int labelPadding = 1;
            // Example: height 439, box height 20 and label height 23 give (439 - 40 - 20 - 46) / 2
            // = 166, so each grid is 165 high.
            int centerHeight = (this.Height - (2 * acTextBoxHeight) - (2 * itemPaddingPx) - 2 * topLabelHeight) / 2;

            panel.Top = 0;
            panel.Left = 0;
            // The grids leave room on the right for the vertical scroll bars placed next to them.
            panel.Width = this.Width - SystemInformation.VerticalScrollBarWidth;
            panel.Height = this.Height;

            topLabel.Top = (2 * acTextBoxHeight) + itemPaddingPx;
            topLabel.Left = 0;
            topLabel.Width = this.Width;

            top.Top = topLabel.Bottom - 1;
            top.Left = 0;
            top.Height = centerHeight - labelPadding;
            top.Width = this.Width - SystemInformation.VerticalScrollBarWidth;

            bottomLabel.Top = top.Bottom + itemPaddingPx;
            bottomLabel.Left = 0;
            bottomLabel.Width = this.Width;

            bottom.Top = bottomLabel.Bottom - 1;
            bottom.Left = 0;
            bottom.Height = top.Height;
            bottom.Width = top.Width;

            vScrollTop.Top = top.Top;
            vScrollTop.Left = top.Right;
            vScrollTop.Height = top.Height;

            vScrollBottom.Top = bottom.Top;
            vScrollBottom.Left = bottom.Right;
            vScrollBottom.Height = bottom.Height;

            foreach (AutoCompleteBox acBox in acBoxes) {
                acBox.maxListHeight = bottom.Bottom - acBox.Bottom;
            }

            if (reader != null) {
                reader.VisibleLines = visibleRows;
                // A new height changes visibleRows, so the window is re-read to match.
                ReloadFileData(); // behind the decision to call this in Layout is that the number of visible rows determines how many lines are in the file reader's window
                top.HorizontalScrollingOffset = bottom.HorizontalScrollingOffset;
            }

            // When the bottom grid's horizontal bar shows, the top grid is shortened by the bar's
            // height.
            if (hScrollBar.Visible) {
                top.Height -= SystemInformation.HorizontalScrollBarHeight;
            }
            top.HorizontalScrollingOffset = bottom.HorizontalScrollingOffset;
            RefreshBottomColumns();
            this.ResumeLayout();
        }



        private int TotalWidth() {
            int sum = 0;
            foreach (DataGridViewColumn col in top.Columns) {
                sum += col.Width;
            }
            return sum;
        }

        public event itemChanged SplitGridSelectedItemChanged;
        /// <summary>
        /// Rebuilding the top grid from the stored table resets the red marks left by the previous
        /// function before DoScroll applies the new one; the event reports the column index held in
        /// the box's Tag.
        /// </summary>
        private void OnItemChanged(AutoCompleteBox box, Object item) {
            LoadTopGrid(data);
            DoScroll();
            if (SplitGridSelectedItemChanged != null) {
                SplitGridSelectedItemChanged((int)box.Tag, (WindowedSplitGridItem)box.Value);
            }
        }

        private void OnResized(object sender, EventArgs e) {
            // Mono's font autoscaling resizes the control inside InitializeComponent, before the
            // constructor has found the scroll bar; the layout waits for the next resize.
            if (hScrollBar != null)
                ResizeLayout();
        }


        /// <summary>
        /// Both vertical bars share this handler. Their Scroll handlers are detached while it runs,
        /// so setting the other bar's Value at the end cannot re-enter it, and drawing of both
        /// grids is suspended until the window is reloaded.
        /// </summary>
        private void OnScroll(object sender, ScrollEventArgs e) {
            DrawingControl.SuspendDrawing(top);
            DrawingControl.SuspendDrawing(bottom);
            vScrollTop.Scroll -= OnScroll;
            vScrollBottom.Scroll -= OnScroll;

            ScrollBar toScroll = (ScrollBar)sender;
            ScrollBar other;
            if (toScroll == vScrollTop) {
                other = vScrollBottom;
            } else {
                other = vScrollTop;
            }

            switch (e.Type) {
                case ScrollEventType.ThumbPosition:
                case ScrollEventType.ThumbTrack:
                    scrollPositionChanged = true;
                    if ((DateTime.Now - lastRedrawTime).TotalMilliseconds > minTimeBetweenRedraws) {
                        // Example: position 37 in a file of 1,000,000 bytes seeks to byte 370,000.
                        long newpos = e.NewValue * reader.filesize / 100;
                        reader.setPos(newpos);
                        ReloadFileData();
                        lastRedrawTime = DateTime.Now;
                    }
                    break;
                case ScrollEventType.SmallIncrement:
                    // At the file's start the first line is the hidden header, so one extra step
                    // moves past it and the visible rows actually change.
                    if (_hasHeader && reader.firstVisibleLineNdx == 0) {
                        reader.lineDown();
                    }
                    reader.lineDown();
                    ReloadFileData();
                    // The bar is moved to the reader's own position after each line or page step,
                    // and the other bar is set to the same value below.
                    e.NewValue = reader.FileFraction;
                    break;
                case ScrollEventType.SmallDecrement:
                    reader.lineUp();
                    ReloadFileData();                    
                    e.NewValue = reader.FileFraction;
                    break;
                case ScrollEventType.LargeIncrement:
                    reader.pageDown();
                    ReloadFileData();
                    e.NewValue = reader.FileFraction;
                    break;
                case ScrollEventType.LargeDecrement:
                    reader.pageUp();
                    ReloadFileData();
                    e.NewValue = reader.FileFraction;
                    break;
                case ScrollEventType.EndScroll:
                    if (scrollPositionChanged) {
                        scrollPositionChanged = false;

                        long endPos = e.NewValue * reader.filesize / 100;
                        reader.setPos(endPos);
                        ReloadFileData();
                    }
                    break;
            }
            other.Value = e.NewValue;

            vScrollTop.Scroll += OnScroll;
            vScrollBottom.Scroll += OnScroll;
            DrawingControl.ResumeDrawing(top);
            DrawingControl.ResumeDrawing(bottom);
        }

        /// <summary>
        /// Rebuilds the bottom grid from the top grid's text. It returns early when the top grid is
        /// empty, which also keeps it from reading acBoxes after clearAll. Each column's box value
        /// must be a WindowedSplitGridItem, and a null fcn shows the text unchanged.
        /// </summary>
        private void DoScroll() {

            if (top.Rows.Count == 0) {
                return;
            }
            top.Scroll -= OnScrollBottom;
            bottom.Scroll -= OnScrollBottom;
            bottom.Rows.Clear();
            var toLoadB = new DataGridViewRow[top.Rows.Count];

            
            for (int i = 0; i < top.Rows.Count; i++) {

                DataGridViewRow row = new DataGridViewRow();
                for (int j = 0; j < top.Columns.Count; j++) {
                    var fcn = ((WindowedSplitGridItem)acBoxes[j].Value).fcn;
                    // The bottom grid is built from the top grid's cell text, so LoadTopGrid must
                    // run first. A conversion function that returns "" for non-empty input marks
                    // the source cell red. Each cell gets its own style, so its colour stays its
                    // own.
                    String v = top[j, i].Value.ToString();
                    String s = fcn != null ? fcn(v) : v;
                    var cell = new DataGridViewTextBoxCell();
                    // Only the fore colour is set, so a corrupt row's own style still shows.
                    var toColor = new System.Windows.Forms.DataGridViewCellStyle();
                    // Example: with a number-parsing function, "12" stays black, while "abc"
                    // giving "" turns red.
                    if ((s == "") && v != "") {
                        toColor.ForeColor = Color.Red;
                    } else {
                        toColor.ForeColor = Color.Black;
                    }
                    top[j, i].Style = toColor;
                    // Flagged rows get empty cells in the bottom grid.
                    if (line_has_error[i]) {
                        cell.Value = "";
                    } else {
                        cell.Value = s;
                    }
                    row.Cells.Add(cell);
                }
                toLoadB[i] = row;
            }
            bottom.Rows.AddRange(toLoadB);
            // Replacing the rows can scroll the grid back to its first column (Mono does).
            bottom.HorizontalScrollingOffset = top.HorizontalScrollingOffset;
            // A second pass marks failed conversions by copying each cell's existing style, so the
            // top grid's other style settings are kept.
            CheckRowForError();
            top.Scroll += OnScrollBottom;
            bottom.Scroll += OnScrollBottom;            
        }
        /// <summary>
        /// A cell is marked red when its bottom value is empty but its top value is not.
        /// </summary>
        private void CheckRowForError() {
            for (int i = 0; i < top.Rows.Count; i++) {
                for (int j = 0; j < top.Columns.Count; j++) {
                    String raw = top[j, i].Value.ToString();
                    var res = bottom[j, i].Value.ToString();
                    // A failed conversion is an empty result for non-empty input. A new style copy
                    // per cell keeps the red to that cell.
                    if (res == "" && raw != "") {
                        System.Windows.Forms.DataGridViewCellStyle style = new System.Windows.Forms.DataGridViewCellStyle(top[j, i].Style);
                        style.ForeColor = Color.Red;
                        top[j, i].Style = style;
                    }
                }
            }
        }

        /// <summary>
        /// Resets a column box whenever it loses focus.
        /// </summary>
        private void OnLostFocus(AutoCompleteBox acBox, EventArgs e) {
            acBox.Reset();
        }

        /// <summary>
        /// Marks every key pressed in the top grid as handled.
        /// </summary>
        private void handleKeypress(object sender, KeyEventArgs e) {
            e.Handled = true;
        }
        /// <summary>
        /// Wired to SelectionChanged of both grids, so whichever row becomes current is deselected
        /// straight away and no selection highlight shows.
        /// </summary>
        private void ClearSelection(object sender, EventArgs e) {
            if (top.CurrentRow != null) {
                top.CurrentRow.Selected = false;
            }
            if (bottom.CurrentRow != null) {
                bottom.CurrentRow.Selected = false;
            }
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer layout; the constructor and ResizeLayout then reposition most of these
        /// controls. Resize is wired here, before the constructor finds hScrollBar.
        /// </summary>
        private void InitializeComponent() {
            this.panel = new System.Windows.Forms.Panel();
            this.topLabel = new Belsarel.Controls.WindowedSplitGrid.LabelPanel();
            this.bottomLabel = new Belsarel.Controls.WindowedSplitGrid.LabelPanel();
            this.top = new FastDataGridView();
            this.bottom = new FastDataGridView();
            this.vScrollTop = new System.Windows.Forms.VScrollBar();
            this.vScrollBottom = new System.Windows.Forms.VScrollBar();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.top)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottom)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Controls.Add(this.topLabel);
            this.panel.Controls.Add(this.bottomLabel);
            this.panel.Controls.Add(this.top);
            this.panel.Controls.Add(this.bottom);
            this.panel.Location = new System.Drawing.Point(3, 3);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(629, 433);
            this.panel.TabIndex = 1;
            // 
            // topLabel
            // 
            this.topLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.topLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.topLabel.color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.topLabel.FontColor = System.Drawing.SystemColors.ControlText;
            this.topLabel.Location = new System.Drawing.Point(-2, 44);
            this.topLabel.Name = "topLabel";
            this.topLabel.Size = new System.Drawing.Size(629, 23);
            this.topLabel.TabIndex = 2;
            this.topLabel.TabStop = false;
            this.topLabel.textFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // bottomLabel
            // 
            this.bottomLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.bottomLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.bottomLabel.color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.bottomLabel.FontColor = System.Drawing.SystemColors.ControlText;
            this.bottomLabel.Location = new System.Drawing.Point(-1, 249);
            this.bottomLabel.Name = "bottomLabel";
            this.bottomLabel.Size = new System.Drawing.Size(629, 23);
            this.bottomLabel.TabIndex = 2;
            this.bottomLabel.TabStop = false;
            this.bottomLabel.textFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // top
            // 
            this.top.AllowUserToAddRows = false;
            this.top.AllowUserToDeleteRows = false;
            this.top.AllowUserToResizeRows = false;
            this.top.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.top.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.top.ColumnHeadersVisible = false;
            this.top.Location = new System.Drawing.Point(-1, 67);
            this.top.MultiSelect = false;
            this.top.Name = "top";
            this.top.RowHeadersVisible = false;
            this.top.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.top.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.top.Size = new System.Drawing.Size(629, 170);
            this.top.TabIndex = 0;
            this.top.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.OnGridColumnWidthChanged);
            this.top.SelectionChanged += new System.EventHandler(this.ClearSelection);
            this.top.KeyDown += new System.Windows.Forms.KeyEventHandler(this.handleKeypress);
            // 
            // bottom
            // 
            this.bottom.AllowUserToAddRows = false;
            this.bottom.AllowUserToDeleteRows = false;
            this.bottom.AllowUserToResizeRows = false;
            this.bottom.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.bottom.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.bottom.ColumnHeadersVisible = false;
            this.bottom.Location = new System.Drawing.Point(-1, 272);
            this.bottom.MultiSelect = false;
            this.bottom.Name = "bottom";
            this.bottom.RowHeadersVisible = false;
            this.bottom.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.bottom.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.bottom.Size = new System.Drawing.Size(629, 160);
            this.bottom.TabIndex = 0;
            this.bottom.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.OnGridColumnWidthChanged);
            this.bottom.SelectionChanged += new System.EventHandler(this.ClearSelection);
            // 
            // vScrollTop
            // 
            this.vScrollTop.Location = new System.Drawing.Point(635, 3);
            this.vScrollTop.Name = "vScrollTop";
            this.vScrollTop.Size = new System.Drawing.Size(17, 150);
            this.vScrollTop.TabIndex = 2;
            // 
            // vScrollBottom
            // 
            this.vScrollBottom.Location = new System.Drawing.Point(635, 232);
            this.vScrollBottom.Name = "vScrollBottom";
            this.vScrollBottom.Size = new System.Drawing.Size(17, 207);
            this.vScrollBottom.TabIndex = 2;
            // 
            // WindowedSplitGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vScrollBottom);
            this.Controls.Add(this.vScrollTop);
            this.Controls.Add(this.panel);
            this.Name = "WindowedSplitGrid";
            this.Size = new System.Drawing.Size(655, 439);
            this.Resize += new System.EventHandler(this.OnResized);
            this.panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.top)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottom)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Attached to both grids; it copies the bottom grid's horizontal offset to the top grid
        /// and moves the header controls to match.
        /// </summary>
        private void OnScrollBottom(object sender, ScrollEventArgs e) {
            top.HorizontalScrollingOffset = bottom.HorizontalScrollingOffset;
            RefreshBottomColumns();
        }

        /// <summary>
        /// Copies column widths from the grid that changed to the other grid. Each width is at
        /// least the column name's measured width plus 10, capped at 250, but never narrower than
        /// the changed grid's current width. Example: the name "3" measuring 8 px gives min(18,
        /// 250) = 18, so a 100 px column stays 100 and a 5 px column becomes 18.
        /// </summary>
        private void OnGridColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) {
            System.Drawing.Graphics g = this.CreateGraphics();
            DataGridView changed = sender == top ? top : bottom;
            DataGridView other = sender == top ? bottom : top;
            
            int[] columnWidths = new int[numColumns];
            for (int i = 0; i < this.numColumns; i++) {
                columnWidths[i] = 0;
            }
            
            for (int i = 0; i < this.numColumns; i++) {
                string col = changed.Columns[i].Name;
                SizeF sizef = g.MeasureString(col, changed.Font);
                columnWidths[i] = Math.Max(changed.Columns[i].Width, Math.Min(((int)sizef.Width) + MIN_COL_DRAWING_WIDTH_PIXELS, MAX_COL_DRAWING_WIDTH_PIXELS));
            }

            for (int i = 0; i < this.numColumns; i++) {
                other.Columns[i].Width = columnWidths[i];
            }
            // The Graphics object created above is disposed before the header controls are
            // repositioned.
            g.Dispose();
            RefreshBottomColumns();
        }

        #endregion
    }
}
