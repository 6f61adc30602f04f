/*
 * Area setup is either manual, which is the zero value, or powered.
 */
namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune {
    public enum AreaSetupType {
        Manual = 0,
        Powered
    }
}
