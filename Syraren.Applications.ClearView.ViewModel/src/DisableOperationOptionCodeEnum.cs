/*
 * Disable-operation behaviours with fixed codes; abrupt and dynamic brake use the negative values.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum DisableOperationOptionCodeEnum {
		Abrupt = -2,
		DynamicBrake = -1,
		CoastToStop = 0,
		RampAtQuickStop = 1
	}
}
