/*
 * Homing method choices numbered from zero, with Unknown set to minus one.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum EcHomingMethodEnum {
		Unknown = -1,
		HomeSensor = 0,
		HardStop = 1,
		LimitSwitch = 2,
		ShaftAngle = 3,
		CurrentPosition = 4,
	}
}
