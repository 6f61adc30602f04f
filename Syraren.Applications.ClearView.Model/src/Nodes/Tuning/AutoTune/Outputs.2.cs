/*
 * Two plain settable flags with no change notification, unlike the observable Inputs.
 */
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    class Outputs
    {
        public bool EnabledAtStart { get; set; }
        public bool SoftLimAtStart { get; set; }
    }
}
