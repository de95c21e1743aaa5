using System;

namespace Belsarel.Utilities
{
    /// <summary>
    /// One line of a file and the byte position where it starts.
    /// </summary>
    public class Line
    {
        public string text;
        public Int64 pos;

        public Line(string text, Int64 pos)
        {
            this.text = text;
            this.pos = pos;
        }
    }
}
