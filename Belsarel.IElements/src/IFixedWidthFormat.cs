/*
 * Fixed-width format whose element positions count from zero or one, as positionBase sets.
 */
namespace Belsarel.IElements {
	public interface IFixedWidthFormat : IFormat {
		PositionBase positionBase { get; set; }
		char paddingChar { get; set; }
		void addElement(ICDE element, int start, int width, Justification justification, char paddingChar);
	}
}
