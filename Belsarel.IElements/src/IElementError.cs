/*
 * Tallies errors by ErrorType, adding one at a time and reporting per-type counts.
 */
namespace Belsarel.IElements {
	public interface IElementError {
		void addError(ErrorType type);
		long getErrorCount(ErrorType type);
	}
}
