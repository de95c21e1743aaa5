/*
 * Tests the hand-made WinForms controls by hosting each on a real form, then reading private
 * fields and calling protected handlers through the Ui helpers. The controls are an auto-complete
 * box, a split grid of two linked DataGridViews with a row of boxes between them, a windowed split
 * grid and a windowed text box, the last two showing a window of a large file. Tests build data
 * tables or temporary files, drive scroll, mouse and key handlers directly, and check that rows,
 * columns, headers and boxes stay aligned and that chosen items convert the cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belsarel.Controls;
using Belsarel.Controls.WindowedSplitGrid;
using Belsarel.Controls.WindowedTextBox;
using Belsarel.Utilities;
using Xunit;

namespace Belsarel.Tests.Controls
{
    public class AutoCompleteBoxTests
    {
        [Fact]
        public void TypingFiltersMovesCommitsAndEscapes()
        {
            var box = new AutoCompleteBox();
            var other = new TextBox();
            using (Form form = Ui.Host(box, 200, 200))
            {
                form.Controls.Add(other);
                box.DataSource = new object[] { "apple", "banana", "grape", "pineapple" };
                // Starts on banana, which the filter "app" then hides from the list.
                box.Value = "banana";
                var changed = new List<object>();
                box.itemValueChanged += (b, item) => changed.Add(item);

                // The filter keeps items that contain the text anywhere, so pineapple stays
                // alongside apple.
                Ui.Type(box, "app");
                ListBox lb = Ui.Get<ListBox>(box, "lb");
                Assert.Equal(new object[] { "apple", "pineapple" }, lb.Items.Cast<object>());
                // A single Down must land on index 1, so the list opens with its first match
                // selected.
                Ui.Type(box, null, Keys.Down);
                Assert.Equal(1, lb.SelectedIndex);
                // Up then Down comes back to pineapple. Return commits it, raises itemValueChanged
                // once and closes the list, after which the lb field is null.
                Ui.Type(box, null, Keys.Up, Keys.Down, Keys.Return);
                Assert.Equal("pineapple", box.Value);
                Assert.Equal(new object[] { "pineapple" }, changed);
                Assert.Null(Ui.Get<ListBox>(box, "lb"));

                // Escape throws away the typed "gr" and puts the committed value back into the
                // text box without raising the event again.
                Ui.Type(box, "gr", Keys.Escape);
                Assert.Equal("pineapple", box.Value);
                Assert.Equal("pineapple", Ui.Get<TextBox>(box, "input").Text);
                Assert.Single(changed);
            }
        }
    }

    public class SplitGridTests
    {
        /// <summary>
        /// Columns are named c0, c1, …, and each cell holds "row,column", so row 2, column 1 holds
        /// "2,1".
        /// </summary>
        static DataTable Table(int cols, int rows)
        {
            var t = new DataTable();
            for (int c = 0; c < cols; c++) t.Columns.Add("c" + c);
            for (int r = 0; r < rows; r++) t.Rows.Add(Enumerable.Range(0, cols).Select(c => (object)(r + "," + c)).ToArray());
            return t;
        }

        [Fact]
        public void ColumnsBoxesDataAndItemChoice()
        {
            var grid = new SplitGrid();
            using (Ui.Host(grid, 500, 400))
            {
                // Setting numColumns creates one AutoCompleteBox per column, each placed directly
                // on the grid.
                grid.numColumns = 3;
                var boxes = Ui.Get<List<AutoCompleteBox>>(grid, "markersItems");
                Assert.Equal(3, boxes.Count);
                Assert.All(boxes, b => Assert.Same(grid, b.Parent));

                grid.setTopGridData(Table(3, 5));
                grid.setBottomGridData(Table(3, 5));
                Assert.Equal(5, Ui.Get<DataGridView>(grid, "bottomGrid").Rows.Count);
                // Either grid rejects a table whose column count differs from numColumns, and the
                // exception is exactly System.Exception.
                Assert.Throws<Exception>(() => grid.setTopGridData(Table(2, 1)));
                Assert.Throws<Exception>(() => grid.setBottomGridData(Table(4, 1)));

                grid.setMiddleItemNames(1, new object[] { "Date", "Gender" });
                grid.setMiddleActiveItem(1, "Date");
                Assert.Equal("Date", boxes[1].Value);
                // Index 3 is past the last of three columns, and the grid answers with a
                // DataException.
                Assert.Throws<DataException>(() => grid.setMiddleItemNames(3, new object[0]));

                int column = -1;
                object chosen = null;
                grid.OnMiddleItemChanged += (ndx, item) => { column = ndx; chosen = item; };
                // "gen" narrows the list to Gender. Return commits it, and the grid reports the
                // column and the item through OnMiddleItemChanged.
                Ui.Type(boxes[1], "gen", Keys.Return);
                Assert.Equal(1, column);
                Assert.Equal("Gender", chosen);
            }
        }

        [Fact]
        public void GridsPaintAndScrollTogether()
        {
            var grid = new SplitGrid();
            using (Ui.Host(grid, 500, 400))
            {
                grid.numColumns = 3;
                grid.setTopGridData(Table(3, 50));
                grid.setBottomGridData(Table(3, 50));
                DataGridView top = Ui.Get<DataGridView>(grid, "topGrid"), bottom = Ui.Get<DataGridView>(grid, "bottomGrid");
                // Each grid is painted into a bitmap, then the first cell, 2 pixels in from each
                // edge, is searched for an opaque dark pixel, which shows that text was drawn.
                foreach (DataGridView g in new[] { top, bottom })
                    using (var bitmap = new Bitmap(g.Width, g.Height))
                    {
                        using (var graphics = Graphics.FromImage(bitmap))
                            Ui.Call(g, "OnPaint", new PaintEventArgs(graphics, g.ClientRectangle));
                        Rectangle cell = g.GetCellDisplayRectangle(0, 0, false);
                        Assert.Contains(Enumerable.Range(cell.Left + 2, cell.Width - 4).SelectMany(x => Enumerable.Range(cell.Top + 2, cell.Height - 4).Select(y => bitmap.GetPixel(x, y))), p => p.A == 255 && p.R < 100 && p.G < 100 && p.B < 100);
                    }

                bottom.Rows[1].Selected = true;
                // A delta of -120 is one wheel notch down on the top grid. The bottom grid must
                // then show the same first row while keeping row 1 selected.
                Ui.Call(top, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
                // The top grid's first row sits below its column headers, whereas the bottom grid
                // is probed right at its top edge.
                int first = top.HitTest(2, top.ColumnHeadersHeight + 2).RowIndex;
                Assert.True(first > 0);
                Assert.Equal(first, bottom.HitTest(2, 2).RowIndex);
                Assert.Equal(new[] { 1 }, bottom.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index));
            }
        }

        [Fact]
        public void LowerBarsKeepBothGridsAndTheBoxesInStep()
        {
            var grid = new SplitGrid();
            using (Ui.Host(grid, 500, 400))
            {
                grid.numColumns = 9;
                DataTable t = Table(9, 50);
                // The long headings on columns 1, 4 and 7 widen those columns once resizeColumns
                // runs, so nine columns no longer fit and the grids scroll sideways.
                for (int c = 1; c < 9; c += 3) t.Columns[c].ColumnName = "a much longer column heading " + c;
                grid.setTopGridData(t);
                grid.setBottomGridData(t.Copy());
                grid.resizeColumns();
                Application.DoEvents();
                DataGridView top = Ui.Get<DataGridView>(grid, "topGrid"), bottom = Ui.Get<DataGridView>(grid, "bottomGrid");
                var boxes = Ui.Get<List<AutoCompleteBox>>(grid, "markersItems");
                HScrollBar across = bottom.Controls.OfType<HScrollBar>().First();
                VScrollBar down = bottom.Controls.OfType<VScrollBar>().First();
                // Checks that both grids show the same first cell and that the box above that
                // column starts at the same x as the bottom grid's cell, then returns the bottom
                // grid's hit.
                Func<DataGridView.HitTestInfo> inStep = () =>
                {
                    DataGridView.HitTestInfo a = top.HitTest(2, top.ColumnHeadersHeight + 2), b = bottom.HitTest(2, 2);
                    Assert.Equal(Tuple.Create(b.RowIndex, b.ColumnIndex), Tuple.Create(a.RowIndex, a.ColumnIndex));
                    Assert.Equal(bottom.GetCellDisplayRectangle(b.ColumnIndex, b.RowIndex, false).Left, boxes[b.ColumnIndex].Left);
                    return b;
                };

                // Each click near the bottom of the bar hits its down arrow and scrolls one row,
                // so after six clicks row 6 comes first.
                for (int i = 0; i < 6; i++) Ui.Click(down, down.Width / 2, down.Height - 4);
                Assert.Equal(6, inStep().RowIndex);
                for (int i = 0; i < 3; i++) Ui.Click(across, across.Width - 4, across.Height / 2);
                Assert.Equal(3, inStep().ColumnIndex);
                // A click 60 pixels from the right end hits the track and pages right. The next
                // arrow click must not move further, which shows the last reachable first column
                // was already reached.
                Ui.Click(across, across.Width - 60, across.Height / 2);
                int end = inStep().ColumnIndex;
                Assert.True(end > 3, end.ToString());
                Ui.Click(across, across.Width - 4, across.Height / 2);
                Assert.Equal(end, inStep().ColumnIndex);
                // A track click above the down arrow pages down by more than one row.
                Ui.Click(down, down.Width / 2, down.Height - 40);
                Assert.True(inStep().RowIndex > 6);
            }
        }

        [Fact]
        public void OneGridBoundOrShorterThanTheOther()
        {
            var grid = new SplitGrid();
            using (Ui.Host(grid, 500, 400))
            {
                grid.numColumns = 3;
                // The bottom grid gets 2 rows and the top grid 5, so top rows 2–4 have no partner
                // below.
                grid.setBottomGridData(Table(3, 2));
                grid.resizeColumns();
                grid.setTopGridData(Table(3, 5));
                DataGridView top = Ui.Get<DataGridView>(grid, "topGrid"), bottom = Ui.Get<DataGridView>(grid, "bottomGrid");
                // Clicking top row 4, which the bottom grid lacks, selects it in the top grid
                // only.
                Ui.Call(top, "OnCellMouseDown", new DataGridViewCellMouseEventArgs(0, 4, 2, 2, new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0)));
                Assert.True(top.Rows[4].Selected);
                Assert.Empty(bottom.SelectedRows);

                top.Focus();
                top.ClearSelection();
                // Selecting a row from code while the top grid has focus also leaves the bottom
                // grid with nothing selected.
                top.Rows[3].Selected = true;
                Assert.Empty(bottom.SelectedRows);
            }
        }
    }

    public class WindowedSplitGridTests
    {
        /// <summary>
        /// raw has no converter, upper upper-cases, and number keeps only text that int.TryParse
        /// accepts and gives an empty string otherwise.
        /// </summary>
        static readonly WindowedSplitGridItem raw = new WindowedSplitGridItem("raw", null);
        static readonly WindowedSplitGridItem upper = new WindowedSplitGridItem("upper", v => v.ToUpperInvariant());
        static readonly WindowedSplitGridItem number = new WindowedSplitGridItem("number", v => int.TryParse(v, out int n) ? v : "");

        static string MakeFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            var lines = new List<string> { "id,name,amount" };
            for (int i = 1; i <= 300; i++)
                lines.Add(i == 3 ? "bad,line" : string.Format("{0},name{0},{1}", i, i == 1 ? "10" : "x" + i));
            File.WriteAllLines(path, lines);
            return path;
        }

        static List<string> Column(DataGridView g, int c)
        {
            // Reads every row of column c as text, so a cell whose Value is null makes this throw.
            return Enumerable.Range(0, g.Rows.Count).Select(r => g[c, r].Value.ToString()).ToList();
        }

        [Fact]
        public void ShowsConvertsAndScrollsAFile()
        {
            var grid = new WindowedSplitGrid();
            using (Ui.Host(grid, 600, 500))
            {
                grid.config(MakeFile(), line => FileParser.parseLine(line, ',', FileParser.EMPTY_CHAR), true, 3,
                    new List<WindowedSplitGridItem> { raw, upper, number }, 0, 2000);
                var top = Ui.Get<DataGridView>(grid, "top");
                var bottom = Ui.Get<DataGridView>(grid, "bottom");
                var headers = Ui.Get<List<TextBox>>(grid, "headerControls");
                Assert.Equal(new[] { "id", "name", "amount" }, headers.Select(h => h.Text));
                Assert.Equal(new[] { "id", "name", "amount" }, Enumerable.Range(0, 3).Select(i => top.Columns[i].HeaderText));
                // Only a window of the file is loaded: at least 3 rows, but fewer than its 300
                // data lines.
                Assert.InRange(top.Rows.Count, 3, 299);
                Assert.Equal("1", top[0, 0].Value);
                // The third data line has two fields, so its first cell shows the corrupt-row text
                // instead of its data.
                Assert.Equal("Corrupt row (wrong number of columns)", top[0, 2].Value);
                Assert.Equal(Column(top, 1), Column(bottom, 1));

                var events = new List<Tuple<int, WindowedSplitGridItem>>();
                grid.SplitGridSelectedItemChanged += (c, item) => events.Add(Tuple.Create(c, item));
                grid.setItem(2, number);
                Assert.Equal("10", bottom[2, 0].Value);
                Assert.Equal("", bottom[2, 1].Value);
                Assert.Equal(Color.Red, top[2, 1].Style.ForeColor);
                Assert.Equal(Color.Black, top[2, 0].Style.ForeColor);
                Assert.Equal(Color.Black, top[0, 1].Style.ForeColor);
                Assert.Same(number, grid.getItem(2));

                var boxes = Ui.Get<List<AutoCompleteBox>>(grid, "acBoxes");
                // Choosing upper through a box, unlike setItem, raises
                // SplitGridSelectedItemChanged. It fires exactly once, with column 1.
                Ui.Type(boxes[1], "upp", Keys.Return);
                Assert.Equal("NAME1", bottom[1, 0].Value);
                Assert.Equal(1, events.Single().Item1);
                Assert.Same(upper, events.Single().Item2);

                // setItems replaces all three items, and raw on column 1 shows the file's own text
                // again.
                grid.setItems(new List<WindowedSplitGridItem> { upper, raw, raw });
                Assert.Equal("name1", bottom[1, 0].Value);

                var bar = Ui.Get<VScrollBar>(grid, "vScrollTop");
                Ui.Call(grid, "OnScroll", bar, new ScrollEventArgs(ScrollEventType.SmallIncrement, 0));
                Assert.Equal("2", top[0, 0].Value);
                Ui.Call(grid, "OnScroll", bar, new ScrollEventArgs(ScrollEventType.LargeIncrement, 0));
                int afterPage = int.Parse(top[0, 0].Value.ToString());
                Assert.True(afterPage > 3, afterPage.ToString());
                // A thumb at 50 lands near the middle of the 300 lines, and the bottom bar follows
                // to the same value.
                Ui.Call(grid, "OnScroll", bar, new ScrollEventArgs(ScrollEventType.ThumbPosition, 50));
                int middle = int.Parse(top[0, 0].Value.ToString());
                Assert.InRange(middle, 120, 180);
                Assert.Equal(50, Ui.Get<VScrollBar>(grid, "vScrollBottom").Value);

                // Without a header, the first line counts as data and the headers fall back to Col
                // 0, Col 1 and Col 2.
                grid.HasHeader = false;
                Assert.Equal(new[] { "Col 0", "Col 1", "Col 2" }, headers.Select(h => h.Text));

                // An empty temporary file with two columns gives no rows and two generic headers,
                // even though a header was asked for.
                grid.config(Path.GetTempFileName(), line => FileParser.parseLine(line, ',', FileParser.EMPTY_CHAR), true, 2,
                    new List<WindowedSplitGridItem> { raw }, 0, 2000);
                Assert.Equal(new[] { "Col 0", "Col 1" }, headers.Select(h => h.Text));
                Assert.Equal(0, top.Rows.Count);
            }
        }

        [Fact]
        public void ScrolledToTheEndShowsTheLastLineFullyAndCorruptRowsInColour()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllLines(path, new[] { "a,b,c,d" }.Concat(Enumerable.Range(1, 3000).Select(i => i.ToString("D5") + (i == 2998 ? ",bad" : ",x,y,z"))));
            var grid = new WindowedSplitGrid();
            using (Ui.Host(grid, 600, 500))
            {
                grid.config(path, line => FileParser.parseLine(line, ',', FileParser.EMPTY_CHAR), true, 4,
                    new List<WindowedSplitGridItem> { raw }, 0, 1000000);
                var top = Ui.Get<DataGridView>(grid, "top");
                Assert.Equal("00001", top[0, 0].Value);
                Assert.Equal(top.Rows.Count, top.DisplayedRowCount(false));
                var bar = Ui.Get<VScrollBar>(grid, "vScrollTop");
                Ui.Call(grid, "OnScroll", bar, new ScrollEventArgs(ScrollEventType.ThumbTrack, 100));
                Ui.Call(grid, "OnScroll", bar, new ScrollEventArgs(ScrollEventType.EndScroll, 100));
                Assert.Equal(top.Rows.Count, top.DisplayedRowCount(false));
                Assert.Equal("03000", top[0, top.Rows.Count - 1].Value);
                DataGridViewRow corrupt = top.Rows[top.Rows.Count - 3];
                Assert.Equal("Corrupt row (wrong number of columns)", corrupt.Cells[0].Value);
                Assert.Equal(Color.LightBlue, corrupt.Cells[1].InheritedStyle.BackColor);
                Assert.True(corrupt.Cells[1].InheritedStyle.Font.Italic);
            }
        }

        [Fact]
        public void ScrolledSidewaysBothGridsAndTheBoxesStayInStep()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // 60 lines of 14 fields named like r0c0. Because the header flag is set, line r0
            // becomes the header, so data starts at r1 and one small step down shows r2.
            File.WriteAllLines(path, Enumerable.Range(0, 60).Select(r => string.Join(",", Enumerable.Range(0, 14).Select(c => "r" + r + "c" + c))));
            var grid = new WindowedSplitGrid();
            using (Ui.Host(grid, 900, 500))
            {
                grid.config(path, line => FileParser.parseLine(line, ',', FileParser.EMPTY_CHAR), true, 14,
                    new List<WindowedSplitGridItem> { raw }, 0, 100000);
                Application.DoEvents();
                var top = Ui.Get<DataGridView>(grid, "top");
                var bottom = Ui.Get<DataGridView>(grid, "bottom");
                var headers = Ui.Get<List<TextBox>>(grid, "headerControls");
                var boxes = Ui.Get<List<AutoCompleteBox>>(grid, "acBoxes");
                HScrollBar across = bottom.Controls.OfType<HScrollBar>().First();
                // Also checks that the header text box and the auto-complete box over the first
                // visible column line up with the bottom grid's cell.
                Func<int> inStep = () =>
                {
                    int c = bottom.HitTest(2, 2).ColumnIndex;
                    Assert.Equal(c, top.HitTest(2, 2).ColumnIndex);
                    int left = bottom.GetCellDisplayRectangle(c, 0, false).Left;
                    Assert.Equal(new[] { left, left }, new[] { headers[c].Left, boxes[c].Left });
                    return c;
                };

                for (int i = 0; i < 2; i++) Ui.Click(across, across.Width - 4, across.Height / 2);
                Assert.Equal(2, inStep());
                Ui.Click(across, across.Width - 100, across.Height / 2);
                int end = inStep();
                Assert.True(end > 2, end.ToString());
                Ui.Click(across, across.Width - 4, across.Height / 2);
                Assert.Equal(end, inStep());
                // Scrolling down a line reloads the rows but must keep the sideways position.
                Ui.Call(grid, "OnScroll", Ui.Get<VScrollBar>(grid, "vScrollTop"), new ScrollEventArgs(ScrollEventType.SmallIncrement, 0));
                Assert.Equal("r2c0", top[0, 0].Value);
                Assert.Equal(end, inStep());
                // A click at the left end hits the left arrow and moves back exactly one column.
                Ui.Click(across, 4, across.Height / 2);
                Assert.Equal(end - 1, inStep());
            }
        }
    }

    public class WindowedTextBoxTests
    {
        [Fact]
        public void ShowsWindowOfLargeFileAndScrolls()
        {
            string big = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // 5000 lines of about 90 characters each, enough to need the windowed view and its
            // scroll bar. The two-line file fits without one.
            File.WriteAllLines(big, Enumerable.Range(0, 5000).Select(i => "row " + i + " " + new string('.', 80)));
            string small = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllLines(small, new[] { "one", "two" });

            var box = new WindowedTextBox();
            using (Ui.Host(box, 300, 300))
            {
                box.Filename = big;
                var text = Ui.Get<RichTextBox>(box, "mTextBox");
                Assert.True(box.VScrollBarVisible);
                Assert.StartsWith("row 0 ", text.Text);
                Assert.Equal(0, text.GetLineFromCharIndex(text.GetCharIndexFromPosition(new Point(2, 2))));
                var bar = Ui.Get<VScrollBar>(box, "vscrollbar");
                // Thumb to 100 followed by EndScroll shows the end of the file. Row 4999 must then
                // sit above the horizontal scroll bar with a full line height to spare, so the
                // last line is fully visible.
                Ui.Call(box, "vscrollbar_Scroll", bar, new ScrollEventArgs(ScrollEventType.ThumbTrack, 100));
                Ui.Call(box, "vscrollbar_Scroll", bar, new ScrollEventArgs(ScrollEventType.EndScroll, 100));
                int last = text.GetPositionFromCharIndex(text.Text.IndexOf("row 4999 ")).Y;
                Assert.InRange(last, 0, text.Height - SystemInformation.HorizontalScrollBarHeight - text.Font.Height);
                // Setting the same file again returns to the top, which the next small step shows
                // by putting row 1 first.
                box.Filename = big;
                Ui.Call(box, "vscrollbar_Scroll", bar, new ScrollEventArgs(ScrollEventType.SmallIncrement, 0));
                Assert.StartsWith("row 1 ", text.Text);
                // A page step moves the window past row 1.
                Ui.Call(box, "vscrollbar_Scroll", bar, new ScrollEventArgs(ScrollEventType.LargeIncrement, 0));
                Assert.False(text.Text.StartsWith("row 1 "));
                Ui.Call(box, "vscrollbar_Scroll", bar, new ScrollEventArgs(ScrollEventType.SmallDecrement, 0));

                // The two-line file hides the vertical bar and shows both lines.
                box.Filename = small;
                Assert.False(box.VScrollBarVisible);
                Assert.StartsWith("one" + Environment.NewLine + "two", text.Text);
            }
        }
    }
}
