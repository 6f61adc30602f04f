/*
 * Touch probe capture choices whose implicit values 0 to 6 equal the three-bit patterns in the
 * comments read as binary. For example, EveryPositiveEdgeTransition is 4, matching 100. Pattern
 * 111, which would be 7, has no member, so casting 7 gives an unnamed value.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum TouchProbeCaptureMethods
    {
        NoEdgeTransitionSelected,       //000-All capture inputs are disabled
        FirstPositiveEdgeTransition,    //001-An immediate single capture of the next occurring external touch probe input positive edge transition
        FirstNegativeEdgeTransition,    //010-An immediate single capture of the next occurring external touch probe input negative edge transition
        FirstEdgeTransition,            //011-An immediate single capture of the next occurring external touch probe input transition
        EveryPositiveEdgeTransition,    //100-A continuous capture of every external touch probe input positive edge transition
        EveryNegativeEdgeTransition,    //101-A continuous capture of every external touch probe input negative edge transition
        EveryEdgeTransition             //110-A continuous capture of every external touch probe input transition
    }
}
