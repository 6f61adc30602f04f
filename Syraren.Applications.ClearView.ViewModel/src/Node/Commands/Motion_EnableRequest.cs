/*
 * Value of a node's enable-request field when no enable is requested.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    /// <summary>
    /// Enable request state.
    /// </summary>
    public enum Motion_EnableRequest : uint
    {
        Disabled = 0,
    }
}
