/*
 * Carries two flags between auto-tune states through the ref Outputs parameter; both start false.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    /// <summary>
    /// This data structure represents the output data required by some states.
    /// </summary>
    internal class Outputs
    {
        public bool EnabledAtStart { get; set; }
        public bool SoftLimAtStart { get; set; }
    }
}
