/*
 * Contract for a CDE that parses, validates and standardizes values, counts results by CDEState,
 * switches representation by name or preset and writes itself to XML.
 */
using System.Collections.Generic;
using System.Xml;

namespace Belsarel.IElements {
	public interface ICDE {
		string Name { get; }
		string ID { get; set; }
		string Label { get; set; }
		IEnumerable<string> AllReps { get; }
		CDEState State { get; }
		bool IsNumeric { get; }
		bool IsDateTime { get; }
		int getCount(CDEState x);
		void setRep(string repName);
		void setRep(RepPreset repPreset);
		string getRep();
		bool tryParse(string s);
		string standardize(string s);
		bool validate();
		void writeXmlElement(XmlWriter writer);
	}
}
