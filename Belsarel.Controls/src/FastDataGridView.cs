using System;
using System.Windows.Forms;

namespace Belsarel.Controls
{
    /// <summary>
    /// Double buffered grid to reduce flicker while both grids repaint together.
    /// </summary>
    public class FastDataGridView : DataGridView
    {
        private static readonly bool mono = Type.GetType("Mono.Runtime") != null;
        private bool scrolling;

        public FastDataGridView()
            : base()
        {
            this.DoubleBuffered = true; 
        }

        /// <summary>
        /// Mono's grid scrolls in whole columns and rows, from the ones that its bars' values fall
        /// in, and its own offset and first row only store a number. There these two give what is
        /// shown, and setting them moves the bar and has the grid read it, as it does when resized.
        /// </summary>
        public new int HorizontalScrollingOffset
        {
            get
            {
                if (!mono)
                    return base.HorizontalScrollingOffset;
                int offset = 0;
                for (int i = 0; i < ColumnCount - 1 && GetColumnDisplayRectangle(i, false).Width == 0; i++)
                    offset += Columns[i].Width;
                return offset;
            }
            set
            {
                if (mono && value != HorizontalScrollingOffset)
                    scrollTo(HorizontalScrollBar, value);
                base.HorizontalScrollingOffset = value;
            }
        }

        public new int FirstDisplayedScrollingRowIndex
        {
            get
            {
                if (!mono)
                    return base.FirstDisplayedScrollingRowIndex;
                int row = 0;
                while (row < RowCount - 1 && GetRowDisplayRectangle(row, false).Height == 0)
                    row++;
                return row;
            }
            set
            {
                if (mono && value != FirstDisplayedScrollingRowIndex)
                {
                    int top = 0;
                    for (int i = 0; i < value; i++)
                        top += Rows.SharedRow(i).Height;
                    scrollTo(VerticalScrollBar, top);
                }
                base.FirstDisplayedScrollingRowIndex = value;
            }
        }

        /// <summary>
        /// Moves the bar and has Mono's grid read it again; not while the grid is already doing so,
        /// since the scroll handlers that it raises set both grids again.
        /// </summary>
        private void scrollTo(ScrollBar bar, int value)
        {
            if (scrolling)
                return;
            scrolling = true;
            bar.Value = Math.Min(value, bar.Maximum);
            OnResize(EventArgs.Empty);
            scrolling = false;
        }
    }
}
