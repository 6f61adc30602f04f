using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
    public enum EsmStatesEnum
    {
        UNKNOWN = 0,
        INIT = 1,
        PREOP = 2,
        BOOTSTRAP = 3,
        SAFEOP = 4,
        OP = 8
    }

    public interface IEcParamCollection
    {

        /// <summary>
        /// An <see cref="IEnumerable{IEcParameterBase}"/> of all tracked EtherCAT parameters
        /// </summary>
        IEnumerable<IEcParameterBase> EcParameters { get; }

        /// <summary>
        /// Try to get an EtherCAT parameter
        /// </summary>
        /// <param name="index">The EtherCAT index</param>
        /// <param name="subindex">The EtherCAT subindex</param>
        /// <param name="parameter">The <see cref="IEcParameter{T}"/> object in question</param>
        /// <returns>If successful, true, else false</returns>
        bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IEcParameter<T>? parameter) where T : System.IConvertible, System.IComparable;
        /// <summary>
        /// Try to get an EtherCAT parameter
        /// </summary>
        /// <param name="index">The EtherCAT index</param>
        /// <param name="subindex">The EtherCAT subindex</param>
        /// <param name="parameterBase">The <see cref="IEcParameterBase"/> object in question</param>
        /// <returns>If successful, true, else false</returns>
        bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IEcParameterBase? parameterBase);
    }
}
