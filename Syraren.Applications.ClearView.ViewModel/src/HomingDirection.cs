/*
 * Two homing directions with implicit values Ccw 0 and Cw 1.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
	public enum HomingDirection
	{
		Ccw, // Step and CCW Step
		Cw // Direction and CW Step
	}
}
