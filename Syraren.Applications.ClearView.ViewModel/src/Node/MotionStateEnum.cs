/*
 * Which motion directions apply: none, positive, negative or both.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node {
    public enum MotionStateEnum {
        None,
        Positve,
        Negative,
        Both
    }
}
