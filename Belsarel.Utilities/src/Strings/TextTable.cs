using System;
using System.Collections.Generic;
using System.Text;

namespace Belsarel.Utilities.Strings
{
    /// <summary>
    /// Lays out rows as text by building a composite format string per row. Columns are joined with
    /// no separator.
    /// </summary>
    public class TextTable
    {
        private string[] m_colFormats;
        private int[] m_colWidths;
        private List<object[]> m_table;
        public int numColumns {
            get { return m_numColumns; }
            private set { m_numColumns = value; }
        }
        private int m_numColumns;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numColumns">number of columns</param>
        public TextTable(int numColumns)
        {
            m_table = new List<object[]>();
            this.numColumns = numColumns;
            m_colFormats = new string[numColumns];
            m_colWidths = new int[numColumns];
            for (int i = 0; i < numColumns; i++)
            {
                // int.MinValue marks "no width set", so it cannot serve as a real width. ToString
                // then leaves alignment out.
                m_colWidths[i] = int.MinValue;
                m_colFormats[i] = null;
            }                                  
        }

        /// <summary>
        /// Sets the width of the column.
        /// </summary>
        /// <param name="ndx">column index</param>
        /// <param name="width">width</param>
        public void setColWidth(int ndx, int width)
        {
            // Width follows composite formatting: positive right-aligns, negative left-aligns,
            // longer values are not cut. The index is not checked, so out of range throws
            // IndexOutOfRangeException.
            m_colWidths[ndx] = width;
        }

        /// <summary>
        /// sets the column width.
        /// </summary>
        /// <param name="fromNdx">set the first index</param>
        /// <param name="toNdx">set the last index</param>
        /// <param name="width">width</param>
        public void setColWidth(int fromNdx, int toNdx, int width)
        {
            // The range includes toNdx, e.g. (1, 3, 10) sets columns 1, 2 and 3.
            for (int i = fromNdx; i <= toNdx; i++)
            {
                m_colWidths[i] = width;
            }
        }

        /// <summary>
        /// sets width for all columns
        /// </summary>
        /// <param name="width">width</param>
        public void setColWidth(int width)
        {
            for (int i = 0; i < numColumns; i++)
            {
                m_colWidths[i] = width;
            }
        }

        /// <summary>
        /// Sets the format for a column
        /// </summary>
        /// <param name="ndx">column index</param>
        /// <param name="format">format</param>
        public void setColFormat(int ndx, string format)
        {
            // The format is the part after the colon, e.g. "F2". Null means none.
            m_colFormats[ndx] = format;
        }
                
        /// <summary>
        /// sets column format for a range of columns
        /// </summary>
        /// <param name="fromNdx">set the first index</param>
        /// <param name="toNdx">set the last index</param>
        /// <param name="format">format</param>
        public void setColFormat(int fromNdx, int toNdx, string format)
        {
            for (int i = fromNdx; i <= toNdx; i++)
            {
                m_colFormats[i] = format;
            }
        }

        /// <summary>
        /// Sets col format for all columns.
        /// </summary>
        /// <param name="format">format</param>
        public void setColFormat(string format)
        {
            for (int i = 0; i < numColumns; i++)
            {
                m_colFormats[i] = format;
            }
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            for (int i=0; i<m_table.Count; i++)
            {
                StringBuilder rowFormat = new StringBuilder();
                for (int j = 0; j < numColumns; j++)
                {
                    StringBuilder colFormat = new StringBuilder();
                    // "{{" is an escaped brace, so this yields "{0" for j = 0. Width 8 with format
                    // "F2" on column 0 gives "{0,8:F2}".
                    colFormat.Append( string.Format("{{{0}", j));
                    if (m_colWidths[j] != int.MinValue)
                    {
                        colFormat.Append(string.Format(",{0}", m_colWidths[j]));
                    }
                    if (m_colFormats[j] != null)
                    {                        
                        colFormat.Append(string.Format(":{0}}}", m_colFormats[j]));
                    }
                    else
                    {                        
                        colFormat.Append("}");
                    }
                    rowFormat.Append(colFormat);
                }
                // Each row ends with a line break. An empty table gives "".
                result.AppendLine( string.Format(rowFormat.ToString(), m_table[i]));
            }
            return result.ToString();
        }

        /// <summary>
        /// Adds a row to be written to the table. Throws an exception on invalid input.
        /// </summary>
        /// <param name="row">row</param>
        public void addRow(object[] row)
        {
            // A null row throws NullReferenceException here. The array is stored, not copied, so
            // later changes to it show in ToString.
            if (row.Length != numColumns)
            {
                throw new Exception(string.Format("Wrong number of columns. Expected {0} but was {1}", numColumns, row.Length));
            }
            m_table.Add(row);
        }
    }
}
