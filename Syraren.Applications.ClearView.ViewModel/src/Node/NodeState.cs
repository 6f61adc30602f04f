/*
 * Node states with implicit values from 0 (Enabled) to 4 (EStopAndDisabled).
 */
namespace Syraren.Applications.ClearView.ViewModel.Node
{
    public enum NodeState
    {
        Enabled,
        Disabled,
        Shutdown,
        EStopAndEnabled,
        EStopAndDisabled
    }
}
