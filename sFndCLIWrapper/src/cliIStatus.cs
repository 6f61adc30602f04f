/*
 * Declares a node's status section as cached values: status registers, warnings and alerts, RMS
 * level, temperature and power, along with alert clearing, readiness and torque saturation checks,
 * and captured positions under Adv.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// A ClearPath status section holds current status, capture image register and attention registers.
    /// </summary>
    public interface cliIStatus : IDisposable
    {
         void AlertsClear();
        bool IsReady();
        bool HadTorqueSaturation();
        /// <summary>
        /// RT, Rise, Fall and Accum share the cliMNStatusReg type, so one bit layout is read four
        /// ways; call Refresh on each before reading it unless AutoRefresh is on.
        /// </summary>
        cliIValue<cliMNStatusReg> RT { get; }
        cliIValue<cliMNStatusReg> Rise { get; }
        cliIValue<cliMNStatusReg> Fall { get; }
        cliIValue<cliMNStatusReg> Accum { get; }
        cliIValue<cliAlertReg> Warnings { get; }
        cliIValue<cliAlertReg> Alerts { get; }
        cliIValue<double> RMSLevel { get; }
        cliIValue<double> Temperature { get; }
        cliIValue<cliMNPowerReg> Power { get; }
        cliIStatusAdv Adv { get; }
        cliINode Node { get; }
    }
    //-------------------------------------------------------------------------------
    public interface cliIStatusAdv : IDisposable
    {
        cliIValue<int> CapturedHiResPosn { get; }
        cliIValue<int> CapturedPos { get; }
        cliINode Node { get; }
    }
}
