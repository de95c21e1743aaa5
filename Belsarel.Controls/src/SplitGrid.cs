/*
 * Lays out two read-only grids, top and bottom, with a row of AutoCompleteBox controls between
 * them, one box per column, and keeps the two grids in step. Column widths, horizontal offset,
 * first displayed row and selected row are copied from one grid to the other by the scroll, width
 * and selection handlers, and the boxes are moved to stay over their columns. Setting numColumns
 * rebuilds the boxes, and setTopGridData and setBottomGridData then accept only tables with that
 * many columns. The gridsInitialized flag is cleared during bulk changes so the width handler
 * ignores widths set by code. A second namespace adds WindowedSplitGridItem, a label paired with a
 * ColumnFunction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Belsarel.Controls
{
    public partial class SplitGrid : UserControl
    {
        /// <summary>
        /// Pixel gap above and below the row of boxes, used by resize and middleControl_refresh.
        /// </summary>
        private int middleMarginH;

        /// <summary>
        /// The bottom grid's horizontal bar, taken from its child controls in the constructor.
        /// </summary>
        private System.Windows.Forms.Control hScrollBar;

        /// <summary>
        /// The top grid's vertical bar; resize treats null as a sign that the constructor has not
        /// finished and uses its visibility to narrow the middle panel.
        /// </summary>
        private System.Windows.Forms.Control vScrollBar;
        
        private int numColumnsValue;

        
        /// <summary>
        /// Raised with the column index kept in the box's Tag and the item the box reports.
        /// </summary>
        public event middleItemChanged OnMiddleItemChanged;

        public delegate void middleItemChanged(int ndx, object item);
        /// <summary>
        /// Box i belongs to grid column i; the order here is the order they are laid out left to
        /// right.
        /// </summary>
        private List<AutoCompleteBox> markersItems;
        /// <summary>
        /// Lower bound on column widths in resizeColumns.
        /// </summary>
        private int controlDefaultWidth;
        /// <summary>
        /// Row count used only by createDummyData.
        /// </summary>
        private int numRows;
        /// <summary>
        /// Width for dummy columns and for boxes while the top grid has no data.
        /// </summary>
        private int mainClmDefaultWidth;        
        private int clmPaddingWidth;
        /// <summary>
        /// False while code changes data or widths, so topGrid_ColumnWidthChanged skips those
        /// changes and cannot re-enter itself.
        /// </summary>
        private bool gridsInitialized;

        /// <summary>
        /// Upper bound on a width derived from header text.
        /// </summary>
        private int maxHeaderClmWidth;



        public SplitGrid()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.middleMarginH = 10;
            this.markersItems = new List<AutoCompleteBox>();
            this.mainClmDefaultWidth = 100;
            this.numRows = 20;
            this.controlDefaultWidth = 100;
            this.maxHeaderClmWidth = 250;
            this.clmPaddingWidth = 10;
            // The panel stays hidden and behind; the boxes are added straight to this control and
            // brought to the front instead.
            this.middleEdit.SendToBack();
            this.middleEdit.Visible = false;
            this.topGrid.TabStop = false;
            this.bottomGrid.TabStop = false;
            this.topGrid.EnableHeadersVisualStyles = false;
            this.topGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Blue;

            // With white selection colours nothing looks selected until the first click turns
            // highlighting on in gridSelectedChanged.
            setGridStyle(false);

            // DataGridView hosts its scroll bars as child controls; the top grid only has a
            // vertical one and the bottom grid's horizontal one drives both.
            foreach (Control c in this.topGrid.Controls)
                if (c is VScrollBar)
                {
                    this.vScrollBar = c;
                    break;
                }
            foreach (Control c in this.bottomGrid.Controls)
                if (c is HScrollBar)
                {
                    this.hScrollBar = c;
                    break;
                }
        }

        /// <summary>
        /// Both grids receive the same style object, so they always show selection the same way.
        /// </summary>
        private void setGridStyle(bool highlight)
        {
            // The style starts from the grid's own, since Mono paints no values from a style that
            // lacks a font and colours.
            DataGridViewCellStyle style = new DataGridViewCellStyle(this.topGrid.DefaultCellStyle);
            if (highlight)
            {
                style.SelectionBackColor = Color.FromArgb(255, 230, 200);
                style.SelectionForeColor = Color.Black;
            }
            else
            {
                style.SelectionBackColor = Color.White;
                style.SelectionForeColor = Color.Black;
            }
            this.topGrid.DefaultCellStyle = style;
            this.bottomGrid.DefaultCellStyle = style;
        }

        /// <summary>
        /// Only indexes past the end get the DataException; a negative index fails in the list
        /// indexer instead.
        /// </summary>
        public void setMiddleItemNames(int ndx, object[] items)
        {
            if (ndx >= markersItems.Count)
                throw (new DataException("Index exceeds number of middle controls."));
            markersItems[ndx].DataSource = items;
        }

        /// <summary>
        /// No range check here; a bad index fails in the list indexer.
        /// </summary>
        public void setMiddleActiveItem(int ndx, object selectedItem)
        {
            markersItems[ndx].Value = selectedItem;
        }

        /// <summary>
        /// Two passes: the first takes, for each column, the larger header-based width across both
        /// grids; the second gives that width to both, so the columns line up. For a header
        /// measuring 40 in both grids the first pass gives 50 and the second raises it to 100.
        /// </summary>
        public void resizeColumns()
        {
            // Widths set below raise ColumnWidthChanged; clearing the flag makes the handler
            // ignore them.
            gridsInitialized = false;

            if (topGrid.DataSource != null || bottomGrid.DataSource != null)
            {
                Graphics g = this.CreateGraphics();
                List<DataGridView> gridList = new List<DataGridView>();
                gridList.Add(topGrid);
                gridList.Add(bottomGrid);
                // The data source is cast to DataTable, so each bound grid must hold at least
                // numColumns columns.
                int[] columnWidth = new int[numColumns];
                for (int i = 0; i < numColumns; i++)
                    columnWidth[i] = 0;
                for (int i = 0; i < numColumns; i++)
                {
                    foreach (DataGridView dgv in gridList)
                    {
                        if (dgv.DataSource != null)
                        {
                           SizeF dim = g.MeasureString(((DataTable)dgv.DataSource).Columns[i].ColumnName, this.topGrid.Font);
                           // Header width plus spacer, capped at the limit. A header measuring 180
                           // gives 190, and one measuring 300 gives 250. The loop below then
                           // raises anything under 100 to 100.
                           columnWidth[i] = Math.Max(columnWidth[i], Math.Min((int)dim.Width + clmPaddingWidth, maxHeaderClmWidth));
                        }
                    }
                }
                // Runs only after every width is known, so one grid's header cannot leave the
                // other narrower.
                for (int i = 0; i < numColumns; i++)
                {
                    foreach (DataGridView dgv in gridList)
                    {
                        // A grid with no data has no columns yet.
                        if (dgv.DataSource != null)
                            dgv.Columns[i].Width = Math.Max(columnWidth[i], controlDefaultWidth);
                    }
                }
                g.Dispose();
                // Boxes take the new widths and positions.
                this.middleControl_refresh();
            }
            gridsInitialized = true;
        }

        /// <summary>
        /// A null table is accepted and unbinds the grid; otherwise its column count must equal the
        /// number of boxes, as the middle row and widths are indexed by column.
        /// </summary>
        public void setTopGridData(DataTable t)
        {
            gridsInitialized = false;
            if (t!=null && t.Columns.Count != this.markersItems.Count)
                throw(new Exception("Number of rows in data table is different from number of columns in control."));
            topGrid.DataSource = t;
            // Clearing both grids keeps a selection from the old data from pointing at an
            // unrelated row.
            topGrid.ClearSelection();
            bottomGrid.ClearSelection();
            gridsInitialized = true;
        }

        /// <summary>
        /// Swaps the bottom grid's data while keeping its horizontal offset, first shown row and
        /// selected row where the new data allows.
        /// </summary>
        public void setBottomGridData(DataTable t)
        {
            gridsInitialized = false;
            if (t != null && t.Columns.Count != this.markersItems.Count)
                throw (new Exception("Number of rows in data table is different from number of columns in control."));
            this.SuspendLayout();

            // Read before rebinding, since new data resets the scroll position and selection.
            int oldHSOffset = this.bottomGrid.HorizontalScrollingOffset;
            int oldFirstDisplayedIndex = this.bottomGrid.FirstDisplayedScrollingRowIndex;
            int oldSelectedIndex = -1;
            if (this.bottomGrid.SelectedRows.Count>0)
                oldSelectedIndex = this.bottomGrid.SelectedRows[0].Index;
      
            this.bottomGrid.DataSource = t;
            this.bottomGrid.ClearSelection();

            // Goes through this control's property, so the top grid and the boxes take the old
            // offset too.
            this.HorizontalScrollingOffset = oldHSOffset;
            // Restored only when still in range: a saved first row of 30 with a new 20-row table
            // leaves the grid where binding put it.
            if (oldFirstDisplayedIndex > -1 && oldFirstDisplayedIndex < this.bottomGrid.Rows.Count)
                this.bottomGrid.FirstDisplayedScrollingRowIndex = oldFirstDisplayedIndex;
            if (oldSelectedIndex > -1 && oldSelectedIndex < this.bottomGrid.Rows.Count)
                this.bottomGrid.Rows[oldSelectedIndex].Selected = true;

            // resize columns
            for (int i = 0; i < this.bottomGrid.Columns.Count && i < this.topGrid.Columns.Count; i++)
            {
                // Bottom widths follow the top grid's, once it has columns.
                this.bottomGrid.Columns[i].Width = this.topGrid.Columns[i].Width;
            }
            
            this.ResumeLayout();
            gridsInitialized = true;
        }

        /// <summary>
        /// Every assignment rebuilds the boxes, even with an unchanged value.
        /// </summary>
        public int numColumns
        {
            get
            {
                return numColumnsValue;
            }

            set
            {
                numColumnsValue = value;
                setupMarkingControls();
            }
        }

        /// <summary>
        /// Old boxes are removed and disposed before new ones are made, so event handlers are not
        /// left on controls still shown. The Tag holds the column index that t_OnItemChanged
        /// reports; positions are set later by middleControl_refresh.
        /// </summary>
        private void setupMarkingControls()
        {
            foreach (AutoCompleteBox c in markersItems)
            {
                this.Controls.Remove(c);
                c.Dispose();
            }
            markersItems.Clear();
            for (int i = 0; i < numColumnsValue; i++)
            {
                AutoCompleteBox t = new AutoCompleteBox();
                this.Controls.Add(t);
                t.TabIndex = i;
                t.BringToFront();
                t.Tag = i;
                t.itemValueChanged += t_OnItemChanged;
                t.leaveFocus += t_OnLostFocus;
                markersItems.Add(t);
            }
           
        }
        /**
         * Creates table with specified number of columns for testing. 
        */
        private void createDummyData()
        {
            DataTable t = new DataTable();
            DataTable b = new DataTable();
            for (int i = 0; i < this.numColumns; i++)
            {
                t.Columns.Add(i.ToString());
                b.Columns.Add(i.ToString());
            }
            for (int i = 0; i < numRows; i++)
            {
                DataRow dr = t.NewRow();
                t.Rows.Add(dr);
                dr = b.NewRow();
                b.Rows.Add(dr);
            }
            // Widths are set after binding because the columns only exist once the tables are
            // bound.
            this.topGrid.DataSource = t;
            this.bottomGrid.DataSource = b;

            for (int i = 0; i < this.numColumns; i++)
            {
                this.topGrid.Columns[i].Width = mainClmDefaultWidth;
                this.bottomGrid.Columns[i].Width = mainClmDefaultWidth;
            }
        }

        /// <summary>
        /// Reads the top grid and writes both grids, then shifts the boxes to match.
        /// </summary>
        public int HorizontalScrollingOffset
        {
            get
            {
                return this.topGrid.HorizontalScrollingOffset;
            }

            set
            {
                this.topGrid.HorizontalScrollingOffset = value;
                this.bottomGrid.HorizontalScrollingOffset = value;
                middleControl_Reposition();
            }
        }


        /// <summary>
        /// A box that loses focus is reset.
        /// </summary>
        private void t_OnLostFocus(AutoCompleteBox sender, EventArgs e)
        {
            sender.Reset();
        }

        /// <summary>
        /// The Tag cast relies on setupMarkingControls having stored an int there.
        /// </summary>
        void t_OnItemChanged(AutoCompleteBox sender, object item)
        {
            if (OnMiddleItemChanged != null)
                OnMiddleItemChanged((int)sender.Tag, item);
        }

        /// <summary>
        /// Splits the height evenly between the two grids' row areas, with the box row and its
        /// margins between them. With height 386, a box height of 22 and a header of 23, each row
        /// area is (386 - 22 - 20 - 23) / 2 = 160; the top grid gets 160 + 23 - 1 = 182 and the
        /// bottom grid 160.
        /// </summary>
        private void resize(object sender, EventArgs e)
        {
            // Mono's font autoscaling resizes the control inside InitializeComponent, before the
            // constructor has found the scroll bars; the layout waits for the next resize.
            if (this.vScrollBar == null)
                return;
            this.SuspendLayout();
            // Built only to read viewHeight; it is not added to the control.
            AutoCompleteBox a = new AutoCompleteBox();
            int markerControlHeight = a.viewHeight;
            int sp = 1;
            int topGridHeight = (this.Height - markerControlHeight - 2 * middleMarginH - topGrid.ColumnHeadersHeight) / 2;
            this.topGrid.Height = topGridHeight+topGrid.ColumnHeadersHeight- sp;
            this.middleEdit.Width = topGrid.Width;
            this.bottomGrid.Height = topGridHeight;
            this.middleEdit.Height = markerControlHeight + sp;
            this.middleEdit.Top = topGrid.Bottom + middleMarginH;
            this.bottomGrid.Top = topGrid.Bottom + 2 * middleMarginH + markerControlHeight;
            foreach (AutoCompleteBox m in markersItems)
                m.Top = topGrid.Bottom + middleMarginH;
            // Stops the panel where the top grid's vertical bar starts.
            if (this.vScrollBar.Visible)
                this.middleEdit.Width = topGrid.Width - this.vScrollBar.Width;
            middleControl_refresh();
            this.ResumeLayout();
        }

        /// <summary>
        /// Handles either grid; the new width is given to the same column in both. The flag is
        /// cleared first because those assignments and the offset restore raise this event again.
        /// </summary>
        private void topGrid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (gridsInitialized)
            {
                gridsInitialized = false;
                this.SuspendLayout();
                int topGridHSOffset = this.topGrid.HorizontalScrollingOffset;
                int clmIndex = e.Column.Index;
                int clmWidth = e.Column.Width;
                this.topGrid.Columns[clmIndex].Width = clmWidth;
                this.bottomGrid.Columns[clmIndex].Width = clmWidth;
                middleControl_refresh();
                middleControl_Reposition();
                // A width change can move the scroll position, so the offset read before is put
                // back on both grids.
                this.topGrid.HorizontalScrollingOffset = topGridHSOffset;
                this.bottomGrid.HorizontalScrollingOffset = topGridHSOffset;
                this.ResumeLayout();
                gridsInitialized = true;
            }
        }

        /// <summary>
        /// The top grid has no horizontal bar, so a horizontal event takes its offset from the
        /// bottom grid.
        /// </summary>
        private void topGrid_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
                this.bottomGrid.FirstDisplayedScrollingRowIndex = this.topGrid.FirstDisplayedScrollingRowIndex;
            else if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                this.topGrid.HorizontalScrollingOffset = this.bottomGrid.HorizontalScrollingOffset;
            // Mono reports a vertical scroll as horizontal, so the rows are matched after either.
            this.bottomGrid.FirstDisplayedScrollingRowIndex = this.topGrid.FirstDisplayedScrollingRowIndex;
        }

        /// <summary>
        /// The bottom grid leads here: its offset and first row are copied to the top grid, and the
        /// boxes follow the offset.
        /// </summary>
        private void bottomGrid_Scroll(object sender, ScrollEventArgs e)
        {
            this.SuspendLayout();
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                this.topGrid.HorizontalScrollingOffset = this.bottomGrid.HorizontalScrollingOffset;
                middleControl_Reposition();
            }
            else if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
                this.topGrid.FirstDisplayedScrollingRowIndex = this.bottomGrid.FirstDisplayedScrollingRowIndex;
            // Mono reports a vertical scroll as horizontal, so the rows are matched after either.
            this.topGrid.FirstDisplayedScrollingRowIndex = this.bottomGrid.FirstDisplayedScrollingRowIndex;
            this.ResumeLayout();
        }

        /// <summary>
        /// Sizes each box to its column in the top grid and packs them from x = 0 by viewWidth.
        /// Widths of 100 and 190 put the second box at the first box's viewWidth, then the third
        /// after both.
        /// </summary>
        private void middleControl_refresh()
        {
            int left = 0;
            for (int i = 0; i < this.markersItems.Count; i++)
            {
                AutoCompleteBox b = this.markersItems[i];
                // When bound, the top grid must hold at least as many columns as there are boxes.
                if (this.topGrid.DataSource != null)
                    b.resize(this.topGrid.Columns[i].Width);
                else
                    b.resize(this.mainClmDefaultWidth);
                b.Top = topGrid.Bottom + middleMarginH;
                b.Left = left;
                left += b.viewWidth;
            }
        }

        /// <summary>
        /// Shifts the packed boxes left by the bottom grid's offset; an offset of 150 puts the
        /// first box at -149, keeping each over its column.
        /// </summary>
        private void middleControl_Reposition()
        {
            int left = -this.bottomGrid.HorizontalScrollingOffset + 1;
            foreach (AutoCompleteBox m in this.markersItems)
            {
                m.Left = left;
                left += m.viewWidth;
            }
        }

        /// <summary>
        /// Any mouse press turns the selection highlight on; header rows (index -1) change only the
        /// style.
        /// </summary>
        private void gridSelectedChanged(object sender, DataGridViewCellMouseEventArgs e)
        {
            setGridStyle(true);
            if (e.RowIndex >= 0)
            {
                // The grids can hold different row counts; a row only one of them has is
                // selected there alone.
                topGrid.ClearSelection();
                if (e.RowIndex < topGrid.Rows.Count)
                    topGrid.Rows[e.RowIndex].Selected = true;
                bottomGrid.ClearSelection();
                if (e.RowIndex < bottomGrid.Rows.Count)
                    bottomGrid.Rows[e.RowIndex].Selected = true;
            }
        }

        /// <summary>
        /// Only the focused grid is mirrored, so the SelectionChanged that the other grid raises
        /// when its row is set here does nothing.
        /// </summary>
        private void gridSelectionChanged(object sender, EventArgs e)
        {
            if (sender is Control && ((Control)sender).Focused)
            {
               
                this.SuspendLayout();
                DataGridView A, B;
                if (sender == this.topGrid)
                {
                    A = this.topGrid;
                    B = this.bottomGrid;
                }
                else {
                    A = this.bottomGrid;
                    B = this.topGrid;
                }
                DataGridViewSelectedRowCollection selRows = A.SelectedRows;
                // Only a single selected row is mirrored, at the same index in the other grid when it
                // has that row.
                if (selRows.Count == 1)
                {
                    int index = selRows[0].Index;
                    B.ClearSelection();
                    if (index < B.Rows.Count)
                        B.Rows[index].Selected = true;
                }
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Counts from the top grid only; the bottom grid can show a different number.
        /// </summary>
        public int DisplayedRowCount(bool includePartialRow)
        {
            return this.topGrid.DisplayedRowCount(includePartialRow);
        }
    }
}

namespace Belsarel.Controls.WindowedSplitGrid
{
    /// <summary>
    /// Holds a label and a ColumnFunction, both fixed by the constructor; ToString gives the label,
    /// which list controls that display items by ToString will show.
    /// </summary>
    public class WindowedSplitGridItem
    {
        private string labelValue;
        private ColumnFunction fcnValue;

        public string label
        {
            get { return labelValue; }
            private set { labelValue = value; }
        }

        public ColumnFunction fcn
        {
            get { return fcnValue; }
            private set { fcnValue = value; }
        }

        public WindowedSplitGridItem(string label, ColumnFunction fcn)
        {
            this.label = label;
            this.fcn = fcn;
        }

        public override string ToString()
        {
            return this.label;
        }
    }

}
