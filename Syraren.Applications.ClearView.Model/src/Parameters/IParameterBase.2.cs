using System;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public interface IParameterBase
    {
        /// <summary>
        /// Event that signals changes to Write Access
        /// </summary>
        IWeakEvent<EventArgs> WriteAccessChanged { get; }
        /// <summary>
        /// String corresponding to <see cref="ParameterKey" />
        /// </summary>
        string Key { get; }
        /// <summary>
        /// Key in <see cref="ParameterKeys" /> of the <see cref="cliIValue{T}" /> Object
        /// </summary>
        ParameterKeys ParameterKey { get; }
        /// <summary>
        /// <see cref="ParamGroups"/> Group of this <see cref="cliIValue{T}" />
        /// </summary>
        ParamGroups ParamGroup { get; }
        /// <summary>
        /// <see cref="ParamTypes"/> Parameter Type of this <see cref="cliIValue{T}" />
        /// </summary>
        public ParamTypes ParamType { get; }
        /// <summary>
        /// Size of this <see cref="cliIValue{T}" />, in bytes
        /// </summary>
        /// <remarks>
        /// Due to boolean parameters being parsed as bits each of which are 1 byte in size, 
        /// boolean parameters will have weird sizes larger than 1 (default for <see cref="System.Boolean"/>).
        /// For UI check for boolean prior to applying sizing if needed.
        /// </remarks>
        public uint Size { get; }

        /// <summary>
        /// Whether write access <see cref="cliIValue{T}"/> 
        /// </summary>
        public bool WriteAccess { get; }

        /// <summary>
        /// <see cref="cliNodeAccessLevel"/> of this <see cref="cliIValue{T}"/>
        /// </summary>
        public cliNodeAccessLevel AccessLevel { get; }

        /// <summary>
        /// Whether the <see cref="cliIValue{T}" /> should be stored in Non Volatile Memory when saved to a Node
        /// </summary>
        bool NonVolatile { get; }
        /// <summary>
        /// Whether the <see cref="cliIValue{T}" /> should be stored in Non Volatile Memory when saved to a Node
        /// </summary>
        bool WriteNonVolatile { get; set; }

        cliUnitTypes CliUnitTypes { get; }
        bool HasValueWatchers { get; }

        void Refresh();
        ushort DriveParamIndex();

        /// <summary>
        /// Reloads the parameter from the nodes definition.
        /// </summary>
        void ReloadDefault();

        void RestoreNvmValue();
    }
}
