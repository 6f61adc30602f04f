/*
 * Operating modes with fixed numeric codes, so the values are not consecutive.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum EcOperatingModes {
		InternalMotionGen = 0,
		Homing = 6,
		CSP = 8,
		CSV = 9,
		CST = 10
	}
}
