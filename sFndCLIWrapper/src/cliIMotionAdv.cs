/*
 * Declares disposable advanced motion: get-only distance, decel and head/tail velocity settings;
 * duration estimates and start calls for plain, head/tail and asymmetric position moves and for
 * velocity moves; and calls that fire triggers.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIMotionAdv : System.IDisposable
    {
        cliIValue<UInt32> AAfterStartDistance { get; }
        cliIValue<UInt32> BeforeEndDistance { get; }
        cliIValue<double> DecelLimit { get; }
        cliIValue<double> HeadTailVelLimit { get; }
        cliIValue<UInt32> HeadDistance { get; }
        cliIValue<UInt32> TailDistance { get; }
        cliINode Node { get; }

        /// <summary>
        /// Position targets here are Int32, and velocity targets are named in counts per second.
        /// </summary>
        double MovePosnDurationMsec(Int32 targetPosn, bool targetIsAbsolute);
        double MovePosnHeadTailDurationMsec(Int32 targetPosn, bool targetIsAbsolute, bool hasHead, bool hasTail);
        double MovePosnAsymDurationMsec(Int32 targetPosn, bool targetIsAbsolute);
        double MoveVelDurationMsec(double targetCountsPerSec);

        /// <summary>
        /// Every start call takes isTriggered, while the trigger methods at the end take no move
        /// arguments.
        /// </summary>
        UInt32 MovePosnStart(Int32 targetPosn, bool targetIsAbsolute,
                                        bool isTriggered, bool hasDwell);
        UInt32 MovePosnHeadTailStart(Int32 targetPosn, bool targetIsAbsolute,
                                        bool isTriggered, bool hasHead, bool hasTail, bool hasDwell);
        UInt32 MovePosnAsymStart(Int32 targetPosn, bool targetIsAbsolute,
                                        bool isTriggered, bool hasDwell);
        UInt32 MoveVelStart(double targetCountsPerSec, bool isTriggered);
        void TriggerMove();
        void TriggerMovesInMyGroup();
        /// <summary>
        /// The overload that takes a group number returns nothing, and the parameterless one
        /// returns a UInt32.
        /// </summary>
        void TriggerGroup(UInt32 groupNumber);
        UInt32 TriggerGroup();
    }
}
