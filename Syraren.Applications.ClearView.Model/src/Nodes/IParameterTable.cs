/*
 * Lookup contract for a node's parameters, keyed by ParameterKeys, with an indexer and the full
 * list. The Try methods come in pairs that differ only in the out type: a general parameter
 * interface or its node-specific counterpart. The caller picks the overload through the variable
 * it passes. Each returns a bool, and by NotNullWhen its out value is non-null when that bool is
 * true.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    public interface IParameterTable
    {
        INodeParameterBase this[ParameterKeys key] { get; }
        IEnumerable<INodeParameterBase> NodeParameters { get; }
        bool TryGetParam<T> (ParameterKeys key, [NotNullWhen(true)]out IParameter<T> parameter) where T : IConvertible, IComparable;
        bool TryGetParam<T> (ParameterKeys key, [NotNullWhen(true)]out INodeParameter<T> parameter) where T : IConvertible, IComparable;
        bool TryGetParamBase (ParameterKeys key, [NotNullWhen(true)]out IParameterBase parameter);
        bool TryGetParamBase (ParameterKeys key, [NotNullWhen(true)]out INodeParameterBase parameter);
        bool TryGetBitFieldParam (ParameterKeys key, [NotNullWhen(true)]out IBitFieldParam bitField);
        bool TryGetBitFieldParam (ParameterKeys key, [NotNullWhen(true)]out INodeBitFieldParam bitField);
        bool TryGetField(ParameterKeys key, string fieldKey, [NotNullWhen(true)]out IParamField field);
        void Add(INodeParameterBase parameter);
    }
}
