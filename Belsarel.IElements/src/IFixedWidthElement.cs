/*
 * Placement of one CDE in a fixed-width line: position, width, padding and justification.
 */
namespace Belsarel.IElements {
	public interface IFixedWidthElement {
		int Position { get; set; }
		int Width { get; set; }
		char PaddingChar { get; set; }
		Justification Justification { get; set; }
		ICDE cde { get; set; }
	}
}
