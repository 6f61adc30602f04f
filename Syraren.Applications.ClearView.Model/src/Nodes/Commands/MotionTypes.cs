/*
 * Lists the motion kinds a node can be asked to run, with display texts in Description attributes.
 */
using System.ComponentModel;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public enum MotionTypes
    {
        [Description("Velocity")]
        Velocity,

        [Description("Position")]
        Position,

        [Description("Torque")]
        Torque,

        /// <summary>
        /// Values are numbered implicitly from 0 in declaration order, so inserting or reordering
        /// members changes the numbers of all the members that follow.
        /// </summary>
        [Description("Single Move")]
        SingleProfiled,

        [Description("Back and Forth")]
        BackAndForthProfiled,

        [Description("Continuous Move")]
        RepeatingProfiled,

        [Description("Constant Velocity Move")]
        ConstantVelocityProfiled
    }
}
