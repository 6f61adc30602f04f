/*
 * Declares disposable node limits: global torque, two soft limits, tracking and speed limits as
 * get-only cliIValue references, plus advanced limits.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliILimits : System.IDisposable
    {

        cliIValue<double> TrqGlobal { get; }
        cliIValue<int> SoftLimit1 { get; }
        cliIValue<int> SoftLimit2 { get; }
        cliIValue<UInt32> PosnTrackingLimit { get; }
        cliIValue<double> MotorSpeedLimit { get; }
        cliILimitsAdv Adv { get; }
        cliINode Node { get; }
    }
}
