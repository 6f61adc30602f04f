/*
 * Tuning choices with Cancel fixed at -1, so AutoTune is 0 and LoadDefaultTuning is 3.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum TuningOptions
{
    Cancel = -1,
    AutoTune,
    RunCurrentTuning,
    LoadConfiguration,
    LoadDefaultTuning
}
