/*
 * Names the motion modes, numbered one after another from Velocity at 0 to
 * ConstantVelocityProfiled at 6.
 */
namespace Syraren.Applications.ClearView.Model.MotionGen
{
    public enum MotionTypes
    {
        Velocity = 0,
        Position,
        Torque,
        SingleProfiled,
        BackAndForthProfiled,
        RepeatingProfiled,
        ConstantVelocityProfiled
    };
}
