/*
 * Pages through a text file without loading it whole by keeping only a window of lines read around
 * a byte position, each line stored with the byte offset where it starts. The navigation methods
 * first move firstVisibleLineNdx inside the current window. They call _readWindow again, centred
 * on the new top line, only when the view would run past the lines held and the window does not
 * already reach that end of the file. _readWindow replaces the list, rebuilds the flags that
 * checkWindow tests and recomputes the visible index, so every move ends with a consistent view
 * that GetEnumerator yields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Belsarel.Utilities
{
    public class WindowedFileReader
    {
        #region -- Statics -------------------------------------------
        /// <summary>
        /// Doubles as the value StreamReader.Read returns at end of file and as the marker for "no
        /// line started yet" in line_pos.
        /// </summary>
        private const int END_OF_FILE_POS = -1;
        private const int DEFAULT_WINDOW_SIZE_IN_BLOCK_ = (int)Constants.MB;
        private const int DEFAULT_READER_BUFFER_SIZE = (int)Constants.MB;
        #endregion -- Statics ----------------------------------------

        [Flags]
        public enum WindowPosition
        {
            BeginningOfFile = (1 << 0),
            EndOfFile = (1 << 1)
        }
        /// <summary>
        /// Bit flags rebuilt by each _readWindow call, recording which ends of the file the current
        /// window reaches.
        /// </summary>
        private WindowPosition _windowPosition_;

        /// <summary>
        /// Window width in bytes: _readWindow reads half of it before the requested position and
        /// half after.
        /// </summary>
        private int readSize_;

        private int VisibleLines_;
        public int VisibleLines
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return VisibleLines_; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { VisibleLines_ = value; }
        }
        /// <summary>
        /// Percentage of the file above the top visible line, from its byte offset; a top line at
        /// byte 250 of a 1000-byte file gives 25. An empty file still holds one empty line, so with
        /// a view of one or more lines the end check returns 100 before any division by a zero
        /// size.
        /// </summary>
        public int FileFraction
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                int linesAfterFirstVisible = (_lines.Count - VisibleLines - firstVisibleLineNdx);

                if (linesAfterFirstVisible <= 0 && checkWindow(WindowPosition.EndOfFile))
                {
                    // the file's last line is in view (a file shorter than the view shows whole)
                    return (100);
                }

                return (int)((firstVisibleLinePos * 100) / filesize);
            }
        }
        #region -- Properties ----------------------------------------
        /// <summary>
        /// Lines of the current window in file order. Only _readWindow builds this list, and the
        /// navigation methods swap in its result.
        /// </summary>
        List<Line> _lines;

        private string _filename;
        public string filename
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return (_filename); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set { _filename = value; }
        }

        private Int64 _filesize;
        public Int64 filesize
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return (_filesize); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set { _filesize = value; }
        }

        int _firstVisibleLineNdx;
        public int firstVisibleLineNdx
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return (_firstVisibleLineNdx); }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set { _firstVisibleLineNdx = value; }
        }
        #endregion ---------------------------------------------

        /// <summary>
        /// Counts lines held in the window, not in the whole file.
        /// </summary>
        public int Count
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (_lines.Count);
            }
        }

        /// <summary>
        /// Byte offset of the top visible line, the value FileFraction divides by the file size.
        /// </summary>
        public Int64 firstVisibleLinePos
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return (_lines[firstVisibleLineNdx].pos); }
        }

        /// <summary>
        /// Reads the bytes from pos minus half the window to pos plus half and splits them into
        /// lines. It sets firstVisibleLineNdx as a side effect, computed against the returned list,
        /// so the caller must store that list in _lines. With a 1000-byte window and pos 300, bytes
        /// 0 to 800 are read and BeginningOfFile is set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<Line> _readWindow(Int64 pos)
        {
            var lines = new List<Line>();
            // A line can fill the whole window, one character a byte, and the end marker follows it.
            char[] buf = new char[Math.Max(DEFAULT_READER_BUFFER_SIZE, readSize_ + 1)];

            Int64 line_pos = END_OF_FILE_POS;

            Int64 startReadPos = Math.Max(pos - (readSize_ / 2), 0);
            Int64 endReadPos = pos + (readSize_ / 2);

            // The index and the flags are rebuilt from scratch for the new window.
            firstVisibleLineNdx = 0;

            _windowPosition_ = 0;

            // at the beginning of the file?
            if (startReadPos == 0)
            {
                setWindowPosition(WindowPosition.BeginningOfFile);
            }

            using (var reader = new StreamReader(this.filename))
            {
                reader.BaseStream.Seek(startReadPos, SeekOrigin.Begin);
                // Positions are UTF-8 byte offsets, so the window starts on a whole character.
                while (startReadPos > 0 && (reader.BaseStream.ReadByte() & 0xC0) == 0x80) startReadPos++;
                // The reader skips a byte order mark at the file's start, so the first line begins after it.
                bool bom = startReadPos == 0 && reader.BaseStream.ReadByte() == 0xEF && reader.BaseStream.ReadByte() == 0xBB && reader.BaseStream.ReadByte() == 0xBF;
                // The ReadByte calls above moved the stream; seeking back before the reader's
                // first Read makes readPos the offset of the next character read.
                reader.BaseStream.Seek(startReadPos, SeekOrigin.Begin);

                int charCount = 0;
                Int64 readPos = startReadPos + (bom ? 3 : 0);

                while (true)
                {
                    if (line_pos == END_OF_FILE_POS)
                    {
                        line_pos = readPos;
                    }

                    int ch = reader.Read();
                    if (ch == END_OF_FILE_POS)
                    {
                        // we are at the end of the file
                        setWindowPosition(WindowPosition.EndOfFile);
                    }

                    // Tested before the current character's bytes are counted, so reading stops at
                    // the first character at or past endReadPos. The line cut there is not stored.
                    bool finished = (readPos >= endReadPos);

                    // A line ends at \r\n, at \n, at end of file or at the window's end; a lone \r
                    // is kept as text.
                    if ((ushort)ch == 13 && (ushort)reader.Peek() == 10 || ((ushort)ch == 10 || checkWindow(WindowPosition.EndOfFile) || finished))
                    {
                        // The terminator goes after the text and the string below leaves it out,
                        // so charCount - 1 is the line length.
                        buf[charCount++] = (char)0;

                        // The file's last line end is followed by no line.
                        if (!finished && !(ch == END_OF_FILE_POS && charCount == 1 && lines.Count > 0))
                        {

                            // The last line that starts at or before pos becomes the top line, so
                            // the view opens on the line containing pos.
                            if (line_pos <= pos)
                            {
                                firstVisibleLineNdx = lines.Count;
                            }

                            string line = new string(buf, 0, charCount - 1);
                            lines.Add(new Line(line, line_pos));
                            charCount = 0;
                            line_pos = END_OF_FILE_POS;
                        }

                        if (ch == 13 && (ushort)reader.Peek() == 10)
                        {
                            // take out \n of \r\n
                            reader.Read();
                            // Counts the \n byte; the \r byte is counted with the other characters
                            // at the bottom of the loop.
                            readPos++;
                        }

                        if (checkWindow(WindowPosition.EndOfFile))
                        {
                            break;
                        }

                        if (finished)
                        {
                            break;
                        }
                    }
                    else
                    {
                        buf[charCount++] = (char)ch;
                    }

                    // Advances by the UTF-8 length of the character just read. U+00E9 adds 2 and
                    // U+20AC adds 3, while each half of a surrogate pair adds 2, giving 4 for the
                    // pair.
                    readPos += ch < 0x80 ? 1 : (ch < 0x800 || char.IsSurrogate((char)ch) ? 2 : 3);
                }

                // A window that starts inside the file begins at a cut, so its first line may be a
                // fragment of a longer one.
                if (startReadPos != 0)
                {
                    lines.RemoveAt(0);  // the first line is here to show position only
                    // Keeps the index on the same line after the list shifts down by one.
                    firstVisibleLineNdx -= 1;
                }
                // Pulls the top back so the view ends on the window's last line when too few lines
                // follow it.
                firstVisibleLineNdx = calculateFirstVisibleLineNdx(firstVisibleLineNdx, lines, VisibleLines);
            }
            return (lines);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void setWindowPosition(WindowPosition position)
        {
            _windowPosition_ |= position;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int calculateFirstVisibleLineNdx(int lnStart, List<Line> _lines, int visibleLines)
        {
            int bottomSpace = Math.Max(visibleLines - (_lines.Count - lnStart), 0);
            lnStart -= Math.Min(bottomSpace, lnStart);     // remaining empty lines at end

            return (lnStart);
        }

        /// <summary>
        /// The file's length is read here, so the file must exist when the reader is constructed.
        /// The first window is read from byte 0, so the view opens at the top.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WindowedFileReader(string filename, int visibleLines, int sizeInBytes = DEFAULT_WINDOW_SIZE_IN_BLOCK_)
        {
            this.filename = filename;
            this.VisibleLines = visibleLines;

            readSize_ = sizeInBytes;
            filesize = (new System.IO.FileInfo(filename)).Length;
            _lines = _readWindow(0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void lineDown()
        {
            // Positive when lines of the window lie below the view, so the top can move down
            // without reading.
            int linesAfterFirstVisible = (_lines.Count - VisibleLines - firstVisibleLineNdx);

            if (linesAfterFirstVisible > 0)
            {
                ++firstVisibleLineNdx;
                return;
            }

            // The window already holds the file's last line, and it is in view, so the view stays
            // where it is.
            if (checkWindow(WindowPosition.EndOfFile))
            {
                return;
            }

            // Otherwise the next line becomes the top and a window is read around its offset;
            // _readWindow then sets the index within the new list.
            ++firstVisibleLineNdx;

            Int64 pos = _lines[firstVisibleLineNdx].pos;
            _lines = _readWindow(pos);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void lineUp()
        {
            // At index 1 outside the file's start, the move to 0 goes through the read below,
            // which centres a new window on that line so lines above it are loaded.
            if (firstVisibleLineNdx > 1)
            {
                --firstVisibleLineNdx;
                return;
            }

            // The window starts at byte 0, so index 0 is the file's first line.
            if (checkWindow(WindowPosition.BeginningOfFile))
            {
                firstVisibleLineNdx = 0;
                return;
            }

            --firstVisibleLineNdx;

            Int64 pos = _lines[firstVisibleLineNdx].pos;
            _lines = _readWindow(pos);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void pageDown()
        {
            // lines before "last visible lines"
            int linesBeforeLastVisible = Math.Max(_lines.Count - VisibleLines - firstVisibleLineNdx, 0);

            if (linesBeforeLastVisible >= VisibleLines)
            {
                firstVisibleLineNdx += VisibleLines - 1;
                return;
            }

            // Near the end of the file, the index moves only as far as the lines below the view,
            // so the last line lands at the bottom.
            if (checkWindow(WindowPosition.EndOfFile))
            {
                firstVisibleLineNdx += linesBeforeLastVisible;
                return;
            }

            firstVisibleLineNdx += VisibleLines - 1;

            Int64 pos = _lines[firstVisibleLineNdx].pos;
            _lines = _readWindow(pos);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void pageUp()
        {
            // Moves up a page in place while the result stays above index 1 inside the current
            // window.
            if (firstVisibleLineNdx > VisibleLines)
            {
                firstVisibleLineNdx -= (VisibleLines - 1);
                return;
            }

            if (checkWindow(WindowPosition.BeginningOfFile))
            {
                firstVisibleLineNdx = 0;
                return;
            }

            // The window is read around the first visible line, then the page goes up within it.
            Int64 pos = _lines[firstVisibleLineNdx].pos;

            _lines = _readWindow(pos);
            // Clamped at 0 when the new window holds fewer lines above the top than a page.
            firstVisibleLineNdx = Math.Max(firstVisibleLineNdx - (VisibleLines - 1), 0);
        }
        /// <summary>
        /// Jumps the view to any byte offset. The top becomes the line starting at or before pos,
        /// pulled back if too few lines follow.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void setPos(Int64 pos)
        {
            _lines = _readWindow(pos);
        }

        /// <summary>
        /// True only when every bit in position is set, so passing both flags asks whether the
        /// window covers the whole file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean checkWindow(WindowPosition position)
        {
            return ((_windowPosition_ & position) == position);
        }

        /// <summary>
        /// A public GetEnumerator lets foreach run over the reader without IEnumerable. It yields
        /// at most VisibleLines lines from the top, fewer when the window ends sooner.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IEnumerator<Line> GetEnumerator()
        {
            for (int i = firstVisibleLineNdx; i < Math.Min(firstVisibleLineNdx + VisibleLines, _lines.Count); ++i)
            {
                yield return (_lines[i]);
            }
        }
    }
}
