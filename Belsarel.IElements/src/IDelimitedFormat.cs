/*
 * Delimited format: line, field and qualifier characters plus an ordered CDE list, which can be
 * built by hand or discovered from sample columns and labels.
 */
using System.Collections.Generic;

namespace Belsarel.IElements {
	public interface IDelimitedFormat : IFormat {
		char LineDelimiter { get; set; }
		char FieldDelimiter { get; set; }
		char TextQualifier { get; set; }
		void addElement(ICDE element);
		void setElement(int ndx, ICDE element);
		void clearElements();
		void discoverElements(IList<string> sampleLineCols, IList<string> labels);
		void setReps(Dictionary<string, string> reps);
		IEnumerable<string> getDistinctCDENames();
	}
}
