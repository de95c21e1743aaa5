/*
 * Holds what every format shares: a GUID identity, the file name of this library, a name and a
 * type. Subclasses supply line parsing, the element list, statistics and XML output.
 * FixedWidthElement describes one column of a fixed-width line: where it starts, its width, its
 * padding and justification, and its element.
 */
namespace Elements
{
    using System.Collections.Generic;
    using System.IO;

    using Belsarel.IElements;

    /// <summary>
    /// Base of the delimited and fixed-width formats. assembly is this library's file name, so
    /// Factory.makeFormat(xml) loads it back.
    /// </summary>
    public abstract class Format : IFormat
    {
        protected Format()
        {
            // A fresh GUID string makes each instance's ID distinct, even for two formats with the
            // same Name.
            ID = System.Guid.NewGuid().ToString();
            // Only the file name is kept, not the folder. Assembly.Location is empty for an
            // assembly loaded from bytes, which leaves assembly empty.
            assembly = Path.GetFileName(typeof(Format).Assembly.Location);
            Name = "";
        }

        public string ID { get; protected set; }
        public string assembly { get; protected set; }
        public string Name { get; set; }
        /// <summary>
        /// Nothing here sets type, so it stays null unless a subclass assigns it.
        /// </summary>
        public string type { get; protected set; }
        public abstract int NumElements { get; }
        public abstract bool HasHeader { get; set; }
        public abstract string toXml();
        public abstract ICDE getElement(int ndx);
        public abstract IList<ICDE> getElements();
        public abstract List<string> parseLine(string line);
        public abstract ReadResult processLine(string line, out List<string> rawCols, out List<string> stdCols);
        public abstract void updateStats(List<ICDEStatistics> stats);
    }

    public class FixedWidthElement : IFixedWidthElement
    {
        public int Position { get; set; }
        public int Width { get; set; }
        public char PaddingChar { get; set; }
        public Justification Justification { get; set; }
        public ICDE cde { get; set; }
    }
}
