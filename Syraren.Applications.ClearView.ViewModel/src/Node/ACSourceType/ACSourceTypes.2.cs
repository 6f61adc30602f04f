/*
 * AC source type, with three phase at zero and single phase at one.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node.ACSourceType {

    public enum ACSourceTypes {
        THREE_PHASE = 0,
        SINGLE_PHASE,
    }
}
