using System.Diagnostics.CodeAnalysis;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>   Interface for parameter base. </summary>
    public interface IParameterBase
    {
        /// <summary>   Gets the value. </summary>
        /// <value> is a string. </value>
        string Value { get; }
        /// <summary>   Event queue for all listeners interested in ValueChanged events. </summary>
        IWeakEvent<ValueChangedEventArgs<string>> ValueChanged { get; }
        /// <summary>   Event queue for all listeners interested in WriteAccessChanged events. </summary>
        IWeakEvent<System.EventArgs> WriteAccessChanged { get; }
        /// <summary>   Gets the parameter key. </summary>
        /// <value> The parameter key. </value>
        string Key { get; }
        /// <summary>   Gets the parameter key. </summary>
        /// <value> The parameter key. </value>
        ParameterKeys ParameterKey { get; }
        /// <summary>   Gets the parameter group. </summary>
        /// <value> The parameter group. </value>
        ParamGroups ParamGroup { get; }
        /// <summary>   Gets type of the parameter. </summary>
        /// <value> The type of the parameter. </value>
        ParamTypes ParamType { get; }
        /// <summary>   Number of bytes in the parameter. </summary>
        /// <value> The size. </value>
        uint Size { get; }
        /// <summary>   
        /// Is the parameter in a state in which its value can be changed?
        /// E.g. If an enabled feature depends on a register, such that the register
        /// cannot be written while the feature is enabled.
        /// </summary>
        bool WriteAccess { get; }
        /// <summary>   Access level required to modify a parameter. </summary>
        /// <value> The access level. </value>
        cliNodeAccessLevel AccessLevel { get; }
        /// <summary>   
        /// Determines if the register needs to be stored in non-volatile memory. If true then
        /// WriteNonVolatile must be set when a write is issued.
        /// </summary>
        /// <value>
        /// True if non volatile, false if not.
        /// </value>
        bool NonVolatile { get; }
        /// <summary>   
        /// If true then this value should be stored in non-volatile memory upon write. Must be manually
        /// reset after issuing a write.
        /// </summary>
        /// <value>
        /// True if write non volatile, false if not.
        /// </value>
        bool WriteNonVolatile { get; set; }
        /// <summary>   Source for the cli unit type information. </summary>
        /// <value> The cli unit types. </value>
        cliUnitTypes CliUnitTypes { get; }
        /// <summary>   Determines if any classes are watching this value. </summary>
        /// <value>
        /// True if this object has listeners, false if not.
        /// </value>
        bool HasValueWatchers { get; }
        /// <summary>
        /// Write the given wordIndex and section to the drive and return the drive parameter index. This
        /// index is a combined value of an index and register offset.
        /// </summary>
        /// <returns>
        /// A ushort value representing the combined wordIndex and section to write the value to on the
        /// drive.
        /// </returns>
        ushort DriveParamIndex();
        /// <summary>   Loads the parameter with the saved NVM value. </summary>
        void RestoreNvmValue();
    }
}
