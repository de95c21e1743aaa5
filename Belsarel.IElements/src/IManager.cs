/*
 * Single-method contract for components that expose an initialize step.
 */
namespace Belsarel.IElements {
	public interface IManager {
		void initialize();
	}
}
