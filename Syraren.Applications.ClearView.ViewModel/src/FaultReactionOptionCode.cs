/*
 * Fault reaction codes; Invalid is Int32.MinValue, which lies far outside the range of the real
 * codes -1 and 0.
 */
using System;

namespace Syraren.Applications.ClearView.ViewModel
{
    public enum FaultReactionOptionCode
    {
        Invalid = Int32.MinValue,

        // ReSharper disable InconsistentNaming
        DynamicBrake = -1, // Disable bridge. Brake must be installed on motor. The Enable signal must be de-asserted.
        CoastToStop = 0 // Disable the bridge. No brake.
        // ReSharper restore InconsistentNaming
    }
}
