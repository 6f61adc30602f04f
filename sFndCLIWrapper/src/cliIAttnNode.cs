/*
 * Declares a disposable node-attention contract: mask and status values wrapped in cliIValue, a
 * link back to its node, and calls to wait for, clear or raise attention bits.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIAttnNode : System.IDisposable
    {
        cliIValue<cliMNStatusReg> Mask { get; }
        cliIValue<cliAlertReg> WarnMask { get; }
        cliIValue<cliAlertReg> AlertMask { get; }
        cliIValue<cliMNStatusReg> StatusMask { get; }
        cliINode Node { get; }
        cliMNStatusReg WaitForAttn(cliMNStatusReg theAttn, int timeoutMsec, bool autoClear);
        void ClearAttn(cliMNStatusReg attnClr);
        void SignalAttn(cliMNStatusReg theAttn);
    }
}
