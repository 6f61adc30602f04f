/*
 * Names the steps of an auto-tune sequence, from warnings and limit setup through progress to
 * finish or shutdown.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum AutoTuneStates {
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
		Shutdown,
	}
}
