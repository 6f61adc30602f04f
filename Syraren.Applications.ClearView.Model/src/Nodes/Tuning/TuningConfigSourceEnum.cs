/*
 * Records where a node's tuning came from; the explicit values 0 to 3 must stay as written because
 * they are stored codes.
 */
using System.ComponentModel;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    public enum TuningConfigSourceEnum
    {
        [Description("Factory Default\nTuning")]
        FactoryTuned = 0,

        [Description("AutoTuned")]
        AutoTuned = 1,

        [Description("Manually Tuned")]
        ManualTuned = 2,

        [Description("Legacy Tuned")]
        LegacyTuned = 3
    }
}
