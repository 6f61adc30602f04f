/*
 * Three progress bar colours: red, yellow and green.
 */
namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune {
    public enum ProgressBarColor {
        Red,
        Yellow,
        Green
    }
}
