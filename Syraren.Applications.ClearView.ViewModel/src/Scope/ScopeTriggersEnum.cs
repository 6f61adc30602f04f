/*
 * Scope data acquisition triggers: move start, end or done for either or both directions, drive
 * exception or limit, mode assert and deassert, value rise or fall, and inputs A and B on or off.
 * Unknown is last.
 */
namespace Syraren.Applications.ClearView.ViewModel.Scope {
	public enum ScopeTriggersEnum {
		DACQ_TRIG_POS_MV_START,
		DACQ_TRIG_NEG_MV_START,
		DACQ_TRIG_MV_START,
		DACQ_TRIG_POS_MV_END,
		DACQ_TRIG_NEG_MV_END,
		DACQ_TRIG_MV_END,
		DACQ_TRIG_POS_MV_DONE,
		DACQ_TRIG_NEG_MV_DONE,
		DACQ_TRIG_MV_DONE,
		DACQ_TRIG_DRV_EXCEPTION,
		DACQ_TRIG_DRV_LIMITED,
		DACQ_TRIG_MODE_ASSERT,
		DACQ_TRIG_MODE_DEASSERT,
		DACQ_TRIG_RISE_VALUE,
		DACQ_TRIG_FALL_VALUE,
		DACQ_TRIG_INA_ON,
		DACQ_TRIG_INA_OFF,
		DACQ_TRIG_INB_ON,
		DACQ_TRIG_INB_OFF,
		DACQ_TRIG_UNKNOWN,
	}
}
