/*
 * Picks between the resistive attenuation and graceful stop features, with display names; RAS is 0
 * and GStop is 1.
 */
using System.ComponentModel;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS
{
    public enum RasGStopType
    {
        [Description("Resistive\nAttenuation")]
        RAS,

        [Description("Graceful Stop")]
        GStop
    }
}
