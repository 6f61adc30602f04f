/*
 * Homing methods with fixed codes. The hard stop variants use negative values, NoMethod is zero,
 * and the others use positive codes from seventeen up.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	internal enum SupportedEcHomingMethods {
		NegHardStop = -2,
		PosHardStop = -1,
		NoMethod = 0,
		NegLimitSwitch = 17,
		PosLimitSwitch = 18,
		PosHighHomeSensor = 19,
		NegLowHomeSensor = 20,
		NegHighHomeSensor = 21,
		PosLowHomeSensor = 22,
		NegShaftAngle = 33,
		PosShaftAngle = 34,
		CurrentPosition = 37,
		LimitSwitch = 38,
		HomeSensorAndLimit_2 = 39,
		HomeSensorAndLimit_4 = 40,
		HomeSensorAndLimit_6 = 41
	}
}
