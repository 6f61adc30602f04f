/*
 * Quick stop behaviours with fixed codes; here the ramp code is two, not one.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum QuickStopOptionCodeEnum {
		Abrupt = -2,
		DynamicBrake = -1,
		CoastToStop = 0,
		RampAtQuickStop = 2
	}
}
