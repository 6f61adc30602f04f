/*
 * Tuning choices, with Cancel at minus one and the rest counting up from zero.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum TuningOptions {
		Cancel = -1,
		AutoTune,
		RunCurrentTuning,
		LoadConfiguration,
		LoadDefaultTuning
	}
}
