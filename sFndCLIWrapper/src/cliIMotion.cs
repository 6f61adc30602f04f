/*
 * Declares disposable motion for one node: settable acceleration, velocity, jerk and dwell limits;
 * get-only measured and commanded position, velocity and torque; advanced and homing sub-views;
 * and calls to time, start, poll, stop and adjust moves.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIMotion : System.IDisposable
    {
        /// <summary>
        /// These properties have setters, so a caller can replace the cliIValue object itself and
        /// not only its value; the measured and commanded ones below are get-only.
        /// </summary>
        cliIValue<Double> AccLimit { get; set; }
        cliIValue<Double> VelLimit { get; set; }
        cliIValue<UInt32> JrkLimit { get; set; }
        cliIValue<Double> JrkLimitDelay { get; set; }
        cliIValue<UInt32> DwellMs { get; set; }
        cliIValue<Double> NodeStopDecelLim { get; set; }
        cliIValue<Double> PosnMeasured { get; }
        cliIValue<Double> PosnCommanded { get; }
        cliIValue<Double> PosnTracking { get; }
        cliIValue<Double> VelMeasured { get; }
        cliIValue<Double> VelCommanded { get; }
        cliIValue<Double> TrqMeasured { get; }
        cliIValue<Double> TrqCommanded { get; }
        cliIMotionAdv Adv { get; }
        cliIHoming Homing { get; }
        cliINode Node { get; }

        double MovePosnDurationMsec(int target, bool targetIsAbsolute);
        double MoveVelDurationMsec(double target);

        /// <summary>
        /// The shorter overload leaves out repeat and reciprocate, and both return a UInt32 from
        /// the start call.
        /// </summary>
        UInt32 MovePosnStart(int target, bool targetIsAbsolute, bool addPostMoveDwell, bool repeat, bool reciprocate);
        UInt32 MovePosnStart(int target, bool targetIsAbsolute, bool addPostMoveDwell);
        UInt32 MoveVelStart(double target);
        cliStimModes GetStimMode();
        void SetStimulus(cliStimModes mode, double amplitude, double period);

        bool MoveWentDone();
        bool MoveIsDone();
        bool VelocityReachedTarget();
        bool VelocityAtTarget();
        bool WentNotReady();
        bool IsReady();
        void NodeStop(cliNodeStopCodes howToStop);
        void GroupNodeStop(cliNodeStopCodes howToStop);
        void NodeStopClear();

        void AddToPosition(double adjAmount);
        void SyncPosition();
    }
}
