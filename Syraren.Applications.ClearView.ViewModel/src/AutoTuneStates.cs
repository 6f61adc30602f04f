/*
 * Named stages of the auto-tune sequence, numbered 0 (EnabledWarning) to 13 (Shutdown) in
 * declaration order.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum AutoTuneStates
{
	EnabledWarning,
	SafetyWarning,
	TorqueLimit,
	VelocityLimit,
	MechanicalLimits,
	AreaSetup,
	ManualAreaSetup,
    PoweredAreaSetup,
	Summary,
	AboutToBegin,
	Progress,
	Disable,
	Finish,
	Shutdown
}
