/*
 * Command input modes that carry fixed numeric codes rather than their positions.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum OperatingMode {
		STEP_AND_DIRECTION = 11,
		QUADRATURE_A_B = 13,
		SOFTWARE_COMMAND = 20
	}
}
