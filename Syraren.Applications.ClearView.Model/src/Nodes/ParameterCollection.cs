using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using sFndCLIWrapper;
using System.Linq;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Collection of Parameters, read-only. 
    /// </summary>
    internal class ParameterCollection : IParamCollection
    {
        internal ParameterCollection(IReadOnlyCollection<IParameterBase> parameters)
        {
            m_parameterDict = new Dictionary<ParameterKeys, IParameterBase>();

            foreach (var param in parameters)
            {
                if (param.ParameterKey != ParameterKeys.cpmParamIllegal)
                    m_parameterDict.Add(param.ParameterKey, param);
            }
        }

        /// <summary>
        /// Returns a reference to the parameter specified by the key. <br />
        /// key: ParameterKeys enum value<br />
        /// return: A constant interface referring to the param.
        /// </summary>
        public IParameterBase this[ParameterKeys key] => m_parameterDict[key];
        /// <summary>
        /// Enumerator of the parameters
        /// </summary>
        /// <returns>Enumerator of parameters</returns>
        public IEnumerable<IParameterBase> Parameters => m_parameterDict.Values;

        /// <summary>
        /// Attempts to retrieve a parameter corresponding to the specified key.<br />
        /// key: ParameterKeys enum <br />
        /// return: true if found, false if not.
        /// </summary>
        public bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out IParameter<T> parameter)
            where T : IConvertible, IComparable
        {
            parameter = null;
            if (TryGetParamBase(key, out IParameterBase parameterBase)){
                if (parameterBase is IParameter<T> result) { 
                    parameter = result; 
                    return true; }
            }
            return false;
        }

        /// <summary>
        /// Attempts to retrieve a parameter corresponding to the specified key.<br />
        /// key: ParameterKeys enum<br />
        /// return: true if found, false if not.
        /// </summary>
        public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out IBitFieldParam parameter)
        {
            parameter = null;
            if (TryGetParamBase(key, out IParameterBase parameterBase)){
                if (parameterBase is IBitFieldParam result) {
                    parameter = result; 
                    return true; }
            }
            return false;
        }

        /// <summary>
        /// Attempts to retrieve a parameter type corresponding to the specified key.<br />
        /// key: ParameterKeys enum<br />
        /// return: true if found, false if not.
        /// </summary>
        public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out IParameterBase parameterBase)
        {
            return m_parameterDict.TryGetValue(key, out parameterBase);
        }

        /// <summary>
        /// Attempts to retrieve a parameter field from the given parameter and string<br />
        /// key: ParameterKeys enum key of the parameter field to retrieve from<br />
        /// fieldKey: Name of the field that should be retrieved.<br />
        /// return: true if found, false if not.
        /// </summary>
        public bool TryGetField(ParameterKeys key, string fieldKey, [NotNullWhen(true)] out IParamField field)
        {
            try
            {
                if (TryGetParamBase(key, out IParameterBase paramBase))
                {
                    if (paramBase is IBitFieldParam param)
                    {
                        return param.TryGetField(fieldKey, out field);
                    }
                }
                field = null;
                return false;
            }
            catch (Exception)
            {
                field = null;
                return false;
            }  	
        }

        private readonly Dictionary<ParameterKeys, IParameterBase> m_parameterDict;
    }
}
