/*
 * Internal stages of a shutdown: idle, delay, ramp, then stopped.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	internal enum ShutDownStates {
		IDLE,
		DELAY,
		RAMP,
		STOPPED
	}
}
