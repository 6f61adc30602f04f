/*
 * Declares advanced port controls: group move triggering, one-at-a-time network change reads, a
 * background polling switch and attention access.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIPortAdv : IDisposable 
    {
        #region Methods
        void TriggerMovesInGroup(uint groupNumber);
        bool GetNextNetChange(ref ushort pNetChange);
        void SetBackgroundPolling(bool enable);
        #endregion
        #region  Properties
        cliIAttnPort Attn { get; }
        #endregion
    }
}
