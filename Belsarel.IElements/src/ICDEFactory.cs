/*
 * Contract for a factory that lists the available CDEs and makes one by name.
 */
using System.Collections.Generic;

namespace Belsarel.IElements {
	public interface ICDEFactory {
		IEnumerable<string> CDENames { get; }
		IEnumerable<ICDE> CDEs { get; }
		SortedDictionary<string, ICDE> CDEDictionary { get; }
		ICDE makeCDE(string name);
	}
}
