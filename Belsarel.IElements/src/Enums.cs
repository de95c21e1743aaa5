/*
 * Shared enumerations for element state, error kinds, format type, fixed-width justification and
 * position base, factory products, line read results and representation presets.
 */
namespace Belsarel.IElements {
	public enum CDEState {
		ok = 0,
		empty = 1,
		invalid = 2
	}
	public enum ErrorType {
		empty = 0,
		invalidPattern = 1,
		invalidValue = 2,
		tooLong = 3
	}
	public enum FormatType {
		delimited = 0
	}
	public enum Justification {
		left = 0,
		right = 1
	}
	public enum PositionBase {
		zero = 0,
		one = 1
	}
	public enum Product {
		CDE = 0,
		CDEFactory = 1,
		FormatFactory = 2
	}
	public enum ReadResult {
		OK = 0,
		EMPTY = 1,
		BAD = 2,
		EOF = 3
	}
	public enum RepPreset {
		same = 0,
		SQL = 1,
		Oracle = 2,
		MySQL = 3,
		minimum = 4,
		medium = 5,
		maximum = 6
	}
}
