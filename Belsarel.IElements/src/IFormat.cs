/*
 * Common contract for line formats: identity, element list and XML form, plus parsing a line into
 * raw and standardized columns with a ReadResult and feeding statistics.
 */
using System.Collections.Generic;

namespace Belsarel.IElements {
	public interface IFormat {
		string ID { get; }
		string assembly { get; }
		string Name { get; set; }
		string type { get; }
		int NumElements { get; }
		bool HasHeader { get; set; }
		string toXml();
		ICDE getElement(int ndx);
		IList<ICDE> getElements();
		List<string> parseLine(string line);
		ReadResult processLine(string line, out List<string> rawCols, out List<string> stdCols);
		void updateStats(List<ICDEStatistics> stats);
	}
}
