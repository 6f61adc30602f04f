/*
 * Defines the stop codes a node accepts and the internal motion contract that uses them. The stop
 * codes are explicit and not consecutive, and most are marked Obsolete, so using them in code
 * raises compiler warnings. ISimpleMotion groups the stop, e-stop, velocity, position and stimulus
 * requests.
 */
using System.ComponentModel;
using sFndCLIWrapper;
using System;
namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{

    /// <summary>
    /// Values must stay as written because they are explicit codes. Each EStop member equals its
    /// base stop plus 16 (Abrupt 0 to 16, Ramp 1 to 17, RampAtDecel 4 to 20), each Disable member
    /// equals its base stop plus 128, and EStopDisableRamp, 145, is Ramp plus both 16 and 128.
    /// </summary>
    public enum NodeStopTypeEnum
    {
        [Description("Abrupt Stop")]
        Abrupt = 0,

        [Description("Ramped Stop")]
        Ramp = 1,

        [Description("After Cycle Stop")]
        [Obsolete]
        AfterCycle = 2,

        [Description("Ignore Node Stop")]
        [Obsolete]
        Ignore = 3,

        [Description("Quiet Stop")]
        [Obsolete]
        Quiet = 64,

        /// <summary>
        /// Not obsolete, so it is one of the three current choices along with Abrupt and Ramp, even
        /// though it is declared after the obsolete members.
        /// </summary>
        [Description("Ramped at Decel\nLimit Stop")]
        RampAtDecel = 4,

        [Description("EStop - Abrupt")]
        [Obsolete]
        EStopAbrupt = 16,

        [Description("EStop - Ramp")]
        [Obsolete]
        EStopRamp = 17,

        [Description("EStop - Ramped at\nDecel Limit")]
        [Obsolete]
        EStopRampAtDecel = 20,

        [Description("Disable - Abrupt")]
        [Obsolete]
        DisableAbrupt = 128,

        [Description("Disable - Ramp")]
        [Obsolete]
        DisableRamp = 129,

        [Description("Disable - Ramped at\nDecel Limit")]
        [Obsolete]
        DisableRampAtDecel = 132,

        [Description("EStop - Disable Ramp")]
        [Obsolete]
        EStopDisableRamp = 145
    }


    namespace SimpleMotions
    {
        using sFndCLIWrapper;

        internal interface ISimpleMotion
        {
            /// <summary>
            /// Takes EStopTypeEnum rather than NodeStopTypeEnum; the values of that enum match the
            /// EStop members here.
            /// </summary>
            void EStop(EStopTypeEnum eStopType);

            void StopRequest(NodeStopTypeEnum nodeStopCode);

            void VelocityMoveRequest(double velocity);

            void AddToPosition(double value);

            void SyncPosition();

            /// <summary>
            /// reciprocate and repeat are optional and false unless passed, so a bare call asks for
            /// a single relative move.
            /// </summary>
            void RelativePositionMoveRequest(int distance, bool dwell, bool reciprocate= false, bool repeat= false);

            void AbsolutePositionMoveRequest(int position);

            void SetStimulus(cliStimModes mode, double amplitude, double period);

            cliStimModes GetStimMode();
        }

    }
}
