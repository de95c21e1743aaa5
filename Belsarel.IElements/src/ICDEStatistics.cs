/*
 * Contract for per-CDE statistics: counts by state, plus numeric or date-time aggregates that are
 * nullable, each with a string form. attach binds a CDE and update refreshes the figures from one.
 */
using System;

namespace Belsarel.IElements {
	public interface ICDEStatistics {
		string Name { get; }
		string cdeID { get; }
		bool IsNumeric { get; }
		bool IsDateTime { get; }
		int getCount(CDEState type);
		int TotalCount { get; }
		double? Mean { get; }
		double? Sum { get; }
		double? StdDev { get; }
		double? Min { get; }
		double? Max { get; }
		DateTime? MinDateTime { get; }
		DateTime? MaxDateTime { get; }
		string MeanString { get; }
		string SumString { get; }
		string StdDevString { get; }
		string MinString { get; }
		string MaxString { get; }
		object tag { get; set; }
		void attach(ICDE cde);
		void update(ICDE cde);
	}
}
