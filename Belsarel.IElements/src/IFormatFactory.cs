/*
 * Builds a format either from saved XML or from a FormatType.
 */
namespace Belsarel.IElements {
	public interface IFormatFactory {
		IFormat make(string formatXml);
		IFormat make(FormatType formatType);
	}
}
