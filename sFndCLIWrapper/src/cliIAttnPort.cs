/*
 * Declares a disposable port attention contract: an enable switch, a wait that returns a state
 * code, and a settable callback handler.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIAttnPort: System.IDisposable
    {
        enum _attnState
        {
            /// <summary>
            /// Only HAS_ATTN has an explicit value, so TIMEOUT, DISABLED and TERMINATING follow as
            /// 1, 2 and 3.
            /// </summary>
            HAS_ATTN = 0,
            TIMEOUT,
            DISABLED,
            TERMINATING
        };
        void Enable(bool newState);
        bool Enabled();
        _attnState WaitForAttn(cliMNAttnReqReg attnRecvd);
        bool HasAttnHandler();
        void AttnHandler(cliMNAttnCallback theNewHandler);
    }
}
