/*
 * AC source choices; ThreePhase is 0, the default value, and SinglePhase is 1.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node.ACSourceType;

public enum ACSourceTypes
{
    ThreePhase,
    SinglePhase
}
