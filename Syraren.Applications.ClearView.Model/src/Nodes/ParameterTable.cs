/*
 * Builds a dictionary of the drive's parameters, keyed by parameter key, and answers typed lookups
 * against it. The constructor goes through the collection once. Kp and Ki are each wrapped in a
 * TrackGainsParameter together with KpZero or KiZero and the TrackGains field. UNKNOWN entries are
 * dropped, and every other parameter is stored unchanged.
 * All TryGet methods end in TryGetParamBase and then narrow by a type test. They return false
 * rather than throwing when the key is absent or the stored object has another type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    internal class ParameterTable : IParameterTable
    {
        #region Members
        /// <summary>
        /// One entry per key: Dictionary.Add throws ArgumentException on a repeated key, both in
        /// the constructor and in Add.
        /// </summary>
        private readonly Dictionary<ParameterKeys, INodeParameterBase> m_parameterTable;
        #endregion

        #region Constructors
        internal ParameterTable(IReadOnlyCollection<INodeParameterBase> parameters)
        {
            // Init member.
            m_parameterTable = new Dictionary<ParameterKeys, INodeParameterBase>();

            // Add each parameter to the table.
            foreach (INodeParameterBase parameter in parameters)
            {
                switch (parameter.ParamKey)
                {
                    case ParameterKeys.Kp:
                        // KpZero is searched for across the whole collection, so its
                        // order relative to this parameter does not matter. A missing one is
                        // passed as null. Either cast throws InvalidCastException if the object
                        // has a different type.
                        m_parameterTable.Add(parameter.ParamKey, new TrackGainsParameter(
                            (INodeParameter<int>)parameter, 
                            (IParameter<int>)parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.KpZero),
                            GetTrackGainsField(parameters)));
                        break;
                    case ParameterKeys.Ki:
                        m_parameterTable.Add(parameter.ParamKey, new TrackGainsParameter(
                            (INodeParameter<int>)parameter, 
                            (IParameter<int>)parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.KiZero),
                            GetTrackGainsField(parameters)));
                        break;
                    // Skips to the next parameter, so UNKNOWN entries never reach the table.
                    case ParameterKeys.Null: continue;
                    default:
                        m_parameterTable.Add(parameter.ParamKey, parameter);
                        break;
                }
            }
        }
        #endregion

        #region Internal Methods
        public void Add(INodeParameterBase parameter)
        {
            m_parameterTable.Add(parameter.ParamKey, parameter);
        }
        #endregion

        /// <summary>
        /// Returns null when ConfigTune is absent, is not an IBitFieldParam (the as
        /// cast gives null), or has no field keyed "TrackGains". Both wrapped speeds run the same
        /// search, so they get the same field.
        /// </summary>
        private static IParamField? GetTrackGainsField(IReadOnlyCollection<INodeParameterBase> parameters)
        {
            var trackGainsParam = parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.ConfigTune) as IBitFieldParam;
            return trackGainsParam?.GetAllFields().FirstOrDefault(x => x.Key == "TrackGains");
        }

        #region PUBLIC Methods
        /// <summary>
        /// Throws KeyNotFoundException for an absent key; TryGetParamBase is the non-throwing
        /// probe.
        /// </summary>
        public INodeParameterBase this[ParameterKeys key] => m_parameterTable[key];
        /// <summary>
        /// Kp and Ki appear here as their TrackGainsParameter wrappers, not as the
        /// objects that were passed in.
        /// </summary>
        public IEnumerable<INodeParameterBase> NodeParameters => m_parameterTable.Values;

        public bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out IParameter<T>? parameter)
            where T : IConvertible, IComparable
        {
            // The declared type of the out variable selects the INodeParameter<T> overload, so the
            // lookup logic exists only once.
            if (TryGetParam(key, out INodeParameter<T>? _p))
            {
                parameter = _p;
                return true;
            }

            parameter = null;
            return false;
        }

        public bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out INodeParameter<T>? parameter)
            where T : IConvertible, IComparable
        {
            if (TryGetParamBase(key, out INodeParameterBase? _p))
            {
                // A type test, not a cast, so asking with T as double for an int parameter returns
                // false instead of throwing.
                if(_p is INodeParameter<T> nParam)
                {
                    parameter = nParam;
                    return true;
                }
            }

            parameter = null;
            return false;
        }

        public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out IParameterBase? parameter)
        {
            // Selects the INodeParameterBase overload, which returns the stored object; the result
            // is handed out only as its IParameterBase view.
            if (TryGetParamBase(key, out INodeParameterBase? _p))
            {
                parameter = _p;
                return true;
            }

            parameter = null;
            return false;
        }

        public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out INodeParameterBase? parameter)
        {
            return m_parameterTable.TryGetValue(key, out parameter);
        }

        public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out IBitFieldParam? bitField)
        {
            if (TryGetBitFieldParam(key, out INodeBitFieldParam? _bf))
            {
                bitField = _bf;
                return true;
            }

            bitField = null;
            return false;
        }

        public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out INodeBitFieldParam? bitField)
        {
            if (TryGetParamBase(key, out INodeParameterBase? _p))
            {
                // A parameter stored under the key that is not a bit field gives false, as a
                // missing key does.
                if (_p is INodeBitFieldParam nBit)
                {
                    bitField = nBit;
                    return true;
                }
            }

            bitField = null;
            return false;
        }

        public bool TryGetField(ParameterKeys key, string fieldKey, [NotNullWhen(true)] out IParamField? field)
        {
            // Any exception, including one from the bit field's own TryGetField, is caught and
            // reported as false with a null field.
            try
            {
                // Get the parameter
                if (TryGetParamBase(key, out INodeParameterBase? _p))
                {
                    if (_p is IBitFieldParam nBit)
                    {
                        // Search for the field.
                        return nBit.TryGetField(fieldKey, out field);
                    }
                }

                // Default.
                field = null;
                return false;
            }
            catch (Exception)
            {
                field = null;
                return false;
            }
        }
        #endregion
    }
}
