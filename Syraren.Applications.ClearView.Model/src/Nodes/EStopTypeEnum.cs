/*
 * Lists the emergency-stop styles. The values 16, 17, 20 and 145 are the same numbers as
 * NodeStopTypeEnum's EStopAbrupt, EStopRamp, EStopRampAtDecel and EStopDisableRamp, so an integer
 * cast between the two enums maps each value to the matching member.
 */
using sFndCLIWrapper;
using System;
using System.ComponentModel;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    public enum EStopTypeEnum
    {
        [Description("Abrupt Stop")]
        Abrupt = 16,

        [Description("Ramped Stop")]
        Ramp = 17,

        [Description("Ramped at Decel\nLimit Stop")]
        RampAtDecel = 20,

        [Description("Disable Ramp")]
        [Obsolete]
        DisableRamp = 145
    }
}
