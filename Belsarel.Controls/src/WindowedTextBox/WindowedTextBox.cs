/*
 * Shows a file a window of lines at a time in a read-only text box, with its own vertical
 * scrollbar standing for the position in the file as a percentage of its byte length. Setting
 * Filename opens a WindowedFileReader and renders its lines. Arrow and page clicks step the reader
 * by a line or a page and move the thumb to match. Dragging the thumb starts a timer whose tick
 * seeks the reader to the thumb's percentage. Resize passes the new line count back to the reader
 * and rebuilds the view.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Belsarel.Utilities;
using System.IO;

namespace Belsarel.Controls.WindowedTextBox
{
    public partial class WindowedTextBox : UserControl
    {
        WindowedFileReader _reader;
        long _filesize;
        long _windowedPos;
        int _timerInterval;

        /// <summary>
        /// Drives delayed seeking during a thumb drag; it runs from a ThumbTrack or ThumbPosition
        /// event until the EndScroll handled for it.
        /// </summary>
        Timer _timer;

        string _filename;

        public bool VScrollBarVisible { get { return vscrollbar.Visible; } }
        public string SelectedText { get { return mTextBox.SelectedText; } }

        public int visibleLines
        {
            get
            {
                // Line height is the font's line spacing; the count is the whole lines that fit
                // above the horizontal scrollbar, so the last line read is in view. For example
                // 312 px high, 17 px bar, 11 px lines gives 26.
                return (mTextBox.Height - SystemInformation.HorizontalScrollBarHeight) / mTextBox.Font.Height;
            }
        }

        public string Filename
        {
            get { return _filename; }
            set
            {                
                if (value != null)
                {
                    _filename = value;
                    // The window size comes from the box's current height and font, so the font
                    // must be set before this, as the constructor does.
                    _reader = new WindowedFileReader(_filename, visibleLines, 100000);

                    FileInfo f = new FileInfo(_filename);

                    // Kept so scrollbar percentages can be turned into byte positions.
                    _filesize = f.Length;
                    _windowedPos = 0;

                    updateViewPort();
                }
            }
        }

        public WindowedTextBox()
        {
            InitializeComponent();

            _timerInterval = 50;
            _timer = new Timer();

            mTextBox.WordWrap = false;
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            mTextBox.Top = 0;
            mTextBox.Left = 0;

            mTextBox.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8);

            // With LargeChange at 1 the bar's Value can reach its Maximum (100 by default), so the
            // whole 0 to 100 range maps onto the file.
            vscrollbar.LargeChange = 1;
            
			vscrollbar.Scroll += new ScrollEventHandler(vscrollbar_Scroll);
 
            // Timer tick Interval

            _timer.Interval = _timerInterval;
            _timer.Tick += new EventHandler(_timer_Tick);
        }

        void updateViewPort()
        {
            int i = 0;

            StringBuilder sb = new StringBuilder();
            
            // Collects the lines the reader yields from its current position, one text line each.
            foreach (Line l in _reader)
            {
                sb.AppendLine(l.text);
                i++;
            }

            // The bar shows only when the reader reports more lines than fit; the text box then
            // narrows by the bar's width plus one pixel so the two don't overlap.
            vscrollbar.Visible = (_reader.VisibleLines < _reader.Count);

            if (vscrollbar.Visible)
            {
                mTextBox.Width = this.Width - SystemInformation.VerticalScrollBarWidth - 1;
            }
            else
            {
                mTextBox.Width = this.Width;
            }
            
            this.mTextBox.Text = sb.ToString();
            // The caret goes to the start of the text with nothing selected, so the box shows the
            // reader's lines from the first.
            mTextBox.SelectionStart = 0;
            mTextBox.SelectionLength = 0;
            mTextBox.Enabled = true;
        }

        void _timer_Tick(object sender, EventArgs e)
        {
		    // Replays the drag as an EndScroll at the thumb's current value. Because the timer is
		    // running, that branch stops it and seeks, so a drag redraws about every 50 ms rather
		    // than on every track event.
		    vscrollbar_Scroll(vscrollbar, new ScrollEventArgs(ScrollEventType.EndScroll, vscrollbar.Value));
	    }

        void vscrollbar_Scroll(object sender, ScrollEventArgs e)
        {

            switch (e.Type)
            {
                case ScrollEventType.ThumbPosition:
                    if (_timer.Enabled == false)
                    {
                        _timer.Start();
                    }
                    break;
                case ScrollEventType.ThumbTrack:
                    if (_timer.Enabled == false)
                    {
                        _timer.Start();
                    }
                    break;
                case ScrollEventType.SmallIncrement:
                    _reader.lineDown();
                    updateViewPort();
                    // Sets the thumb from the reader's new first line instead of the bar's own
                    // step; a first line at byte 25,000 of a 100,000-byte file puts it at 25.
                    e.NewValue = getBar(_reader.firstVisibleLinePos);
                    break;
                case ScrollEventType.SmallDecrement:
                    _reader.lineUp();
                    updateViewPort();
                    e.NewValue = getBar(_reader.firstVisibleLinePos);
                    break;
                case ScrollEventType.LargeIncrement:
                    _reader.pageDown();
                    updateViewPort();
                    e.NewValue = getBar(_reader.firstVisibleLinePos);
                    break;
                case ScrollEventType.LargeDecrement:
                    _reader.pageUp();
                    updateViewPort();
                    e.NewValue = getBar(_reader.firstVisibleLinePos);
                    break;
                // Acts only after a drag has started the timer; an EndScroll that follows arrow or
                // page clicks finds it stopped and does nothing, since those cases have already
                // redrawn.
                case ScrollEventType.EndScroll:
                    if (_timer.Enabled == true)
                    {
                        _timer.Stop();
                        // Turns the percentage into a byte offset: value 50 in a 1,000,000-byte
                        // file seeks to 500,000.
                        _reader.setPos(e.NewValue*_reader.filesize/100);
                        updateViewPort();
                    }
                    break;
            }
        }

        /// <summary>
        /// Does the same percentage-to-offset conversion as EndScroll, but also stores the offset
        /// in _windowedPos.
        /// </summary>
        void updateWindowPosFromScrollBar()
        {
            _windowedPos = vscrollbar.Value * _filesize / 100;
            _reader.setPos(_windowedPos);
            updateViewPort();
        }
        
        /// <summary>
        /// Returns the reader's first visible line position as a whole percentage of the file
        /// length, truncated toward zero.
        /// </summary>
        int getBar(long pos)
        {
            return (int)((_reader.firstVisibleLinePos * 100) / _filesize);
	    }

        #region events
        private void WindowedTextBox_Resize(object sender, EventArgs e)
        {
            // The text box height follows the control. With a file open, the reader gets the new
            // line count and the view is rebuilt, which also sets the text box width.
            mTextBox.Height = this.Height;
            if (_reader != null)
            {
                _reader.VisibleLines = visibleLines;
                updateViewPort();
            }
            else
            {
                mTextBox.Width = this.Width;
            }

            vscrollbar.Top = 0;
            // The bar is pinned to the right edge and stops above the text box's horizontal
            // scrollbar.
            vscrollbar.Left = this.ClientRectangle.Right - SystemInformation.VerticalScrollBarWidth;
            vscrollbar.Height = mTextBox.Height - SystemInformation.HorizontalScrollBarHeight;
        }

        private void WindowedTextBox_Load(object sender, EventArgs e)
        {
            
        }

        #endregion

    }
}
