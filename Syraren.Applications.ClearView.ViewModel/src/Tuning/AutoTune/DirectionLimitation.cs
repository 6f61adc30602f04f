/*
 * Direction setting: bidirectional, clockwise or counter-clockwise.
 */
namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune {
    public enum DirectionLimitation {
        Bidirectional,
        Clockwise,
        CounterClockwise
    }
}
