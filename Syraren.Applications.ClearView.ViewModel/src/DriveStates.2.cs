/*
 * Lists the states a drive can be shown in. No values are given, so each member's number is its
 * position, starting at zero with UNKNOWN_STATE.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum DriveStates {
		UNKNOWN_STATE,
		OFFLINE,
		DISABLED,
		ENABLED,
		SHUTDOWN,
		NEEDS_FIRMWARE,
		RESETTING,
		IS_DEMO,
		SENDING_STATE,
		FORCED_DISABLE,
		ESTOPPED,
		MOTION_BLOCKED,
		MOTION_POS,
		MOTION_NEG,
		DISABLED_MOTION_POS,
		DISABLED_MOTION_NEG,
		DISABLED_MOTION_BOTH,
		MOTION_BOTH,
		CONTROLLED,
		ESTOP_CONTROLLED,
		FORCED_ENABLED,
		HW_FAILURE,
		UNCONNECTED,
		SPINNING,
		LOCKDOWN,
		DYNAMIC_BREAK,
		ESTOP_DYNAMIC_BREAK,
		ENABLING
	};
}
