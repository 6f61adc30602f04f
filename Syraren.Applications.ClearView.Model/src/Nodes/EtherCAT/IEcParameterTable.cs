/*
 * Lookup contract for EtherCAT parameters addressed by index and subindex, matching
 * IParameterTable, which uses ParameterKeys instead. Each Try method comes in a pair: one overload
 * gives the general parameter interface and the other gives the EtherCAT-specific one. NotNullWhen
 * marks the out value as non-null whenever the call returns true.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
    public interface IEcParameterTable
    {
        IEnumerable<IEcParameterBase> EcParameters { get; }
        bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)]out IParameter<T> parameter) where T : IConvertible, IComparable;
        bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)]out IEcParameter<T> parameter) where T : IConvertible, IComparable;
        bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)]out IParameterBase parameter);
        bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)]out IEcParameterBase parameter);
        bool TryGetBitFieldParam(uint index, uint subindex, [NotNullWhen(true)]out IBitFieldParam bitField);
        bool TryGetBitFieldParam(uint index, uint subindex, [NotNullWhen(true)]out IEcBitFieldParam bitField);
        bool TryGetField(uint index, uint subindex, string name, [NotNullWhen(true)]out IParamField parameterField);
    }
}
