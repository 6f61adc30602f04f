/*
 * The node-specific view of a drive parameter: the general parameter contract plus the
 * descriptive values taken from the drive's parameter info (key, group, type, size, access level,
 * units), non-volatile handling, and reloading of the stored default.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Interface for a parameter held by a node and keyed by <see cref="ParameterKeys"/>.
    /// </summary>
    public interface INodeParameterBase : IParameterBase
    {
        /// <summary>   Gets the parameter key. </summary>
        ParameterKeys ParamKey { get; }
        /// <summary>   Gets the parameter group. </summary>
        ParamGroups ParamGroup { get; }
        /// <summary>   Gets the type of the parameter. </summary>
        ParamTypes ParamType { get; }
        /// <summary>   Number of bytes in the parameter. </summary>
        uint Size { get; }
        /// <summary>   Access level required to modify the parameter. </summary>
        cliNodeAccessLevel AccessLevel { get; }
        /// <summary>   True if the register is stored in non-volatile memory. </summary>
        bool NonVolatile { get; }
        /// <summary>   If true the next write also goes to non-volatile memory. </summary>
        bool WriteNonVolatile { get; set; }
        /// <summary>   Unit type of the parameter. </summary>
        cliUnitTypes CliUnitTypes { get; }
        /// <summary>   Validates a raw value before it is written. </summary>
        byte[] ValueValidate(byte[] value);
        /// <summary>   The drive parameter index (index and register offset combined). </summary>
        ushort DriveParamIndex();
        /// <summary>   Load the default stored parameter setting. </summary>
        void ReloadDefault();
        /// <summary>   Loads the parameter with the saved NVM value. </summary>
        void RestoreNvmValue();
    }
}
