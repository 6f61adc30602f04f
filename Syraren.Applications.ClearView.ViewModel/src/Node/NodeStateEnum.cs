/*
 * Node states, including e-stop combined with enabled or with disabled.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node {
	public enum NodeStateEnum {
		Enabled,
		Disabled,
		ShutDown,
		EStopAndEnabled,
		EStopAndDisabled,
	}
}
