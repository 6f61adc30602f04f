/*
 * The two homing directions, with counter-clockwise at zero and clockwise at one.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum HomingDirectionEnum {
		CCW,
		CW
	}
}
