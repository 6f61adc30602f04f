/*
 * Two halt behaviours with fixed codes: minus one for abrupt and two for ramp.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum HaltOptionCodeEnum {
		Abrupt = -1,
		RampAtQuickStop = 2
	}
}
