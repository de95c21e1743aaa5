/*
 * Builds output lines from column values, either delimited with an optional text qualifier or
 * fixed-width with padding and truncation. FixedWidthOutputColumn carries each column's placement
 * and value into makeFixedWidthLine.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belsarel.IElements {
	public static class OutputFormatter {
		public class FixedWidthOutputColumn {
			public int Position { get; set; }
			public int Width { get; set; }
			public char PaddingChar { get; set; }
			public Justification Justification { get; set; }
			public string Value { get; set; }
		}
		/// <summary>
		/// Example: a and b with ',' and '"' give "a","b"; with EMPTY_CHAR as the qualifier they
		/// give a,b.
		/// </summary>
		public static string makeDelimitedLine(List<string> cols, char fieldDelimiter, char textQualifier) {
			StringBuilder line = new StringBuilder();
			string delim = fieldDelimiter.ToString(),
				qualifier = textQualifier.ToString();
			int iCol = 0;
			// first turns true after the first column, so a delimiter goes only before each later
			// column.
			bool first = false;
			foreach (string col in cols) {
				if (first) {
					line.Append(delim);
				} else {
					first = true;
				}
				// Each column is wrapped in the text qualifier, unless there is none.
				if (textQualifier == TokenFactory.EMPTY_CHAR) {
					line.Append(col);
				} else {
					line.Append(qualifier).Append(col).Append(qualifier);
				}
				iCol++;
			}
			return line.ToString();
		}
		/// <summary>
		/// Columns must arrive in order and touch: each one after the first must start at the
		/// current line length, which makes positions zero-based when the first sits at 0. The
		/// first column's position is not checked.
		/// </summary>
		public static string makeFixedWidthLine(IList<FixedWidthOutputColumn> cols) {
			StringBuilder line = new StringBuilder();
			for (int i = 0; i < cols.Count; i++) {
				FixedWidthOutputColumn col = cols[i];
				if (i > 0) {
					// Make sure the position starts where the previous column left off.
					if (col.Position != line.Length) {
						throw new Exception("Incompatible position or width in fixed-width column list.");
					}
				}
				string col_value = "";
				// Overlong values are cut to Width, e.g. abcdefg at width 3 gives abc. Shorter
				// ones are padded: 42 at width 5, right-justified with '0', gives 00042, and any
				// justification other than left pads on the left.
				if (col.Value.Length > col.Width) {
					col_value = col.Value.Substring(0, col.Width);
				} else {
					switch (col.Justification) {
						case Justification.left:
							col_value = col.Value.PadRight(col.Width, col.PaddingChar);
							break;
						default:
							col_value = col.Value.PadLeft(col.Width, col.PaddingChar);
							break;
					}
				}
				line.Append(col_value);
			}
			return line.ToString();
		}
	}
}
