using System.Diagnostics.CodeAnalysis;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>   Interface for parameter base. </summary>
    public interface IParameterBase
    {
        /// <summary>   Event queue for all listeners interested in ValueChanged events. </summary>
        IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged { get; }
        /// <summary>   Gets the raw value. </summary>
        byte[] ValueRaw { get; }
        /// <summary>   Issues a request to set a raw value. </summary>
        void ValueSetRequest(byte[] value);
        /// <summary>   Gets the description. </summary>
        string Description { get; }
        /// <summary>   Event queue for all listeners interested in WriteAccessChanged events. </summary>
        IWeakEvent<System.EventArgs> WriteAccessChanged { get; }
        /// <summary>   
        /// Is the parameter in a state in which its value can be changed?
        /// E.g. If an enabled feature depends on a register, such that the register
        /// cannot be written while the feature is enabled.
        /// </summary>
        bool WriteAccess { get; }
        /// <summary>   Determines if any classes are watching this value. </summary>
        /// <value>
        /// True if this object has listeners, false if not.
        /// </value>
        bool HasValueWatchers { get; }
        /// <summary>   Refreshes the local value from the drive. </summary>
        void Refresh();
    }
}
