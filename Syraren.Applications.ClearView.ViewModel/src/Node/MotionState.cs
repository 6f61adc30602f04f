/*
 * Motion directions, with implicit values None 0, Positve 1, Negative 2 and Both 3.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node
{
    public enum MotionState
    {
        None,
        Positve,
        Negative,
        Both
    }
}
