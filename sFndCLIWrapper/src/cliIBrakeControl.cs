/*
 * Declares disposable brake control by brake number: two BrakeSetting overloads read or set the
 * mode, and a query reports engagement.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIBrakeControl : System.IDisposable
    {
        /// <summary>
        /// No member has an explicit value, so they run from 0 for BRAKE_AUTOCONTROL to 5 for
        /// Undefined.
        /// </summary>
        enum _BrakeControls
        {
            BRAKE_AUTOCONTROL,
            BRAKE_PREVENT_MOTION,
            BRAKE_ALLOW_MOTION,
            GPO_ON,
            GPO_OFF,
            Undefined,
        };
        _BrakeControls BrakeSetting(uint brakeNum);
        void BrakeSetting(uint brakeNum, _BrakeControls brakeMode);
        bool BrakeEngaged(uint brakeNum);
    }
}
