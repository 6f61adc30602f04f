using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes
{

    public interface IParamCollection
    {

        /// <summary>
        /// Gets the <see cref="IParameterBase"/> for a specified key
        /// </summary>
        /// <param name="key">The <see cref="ParameterKeys"/> to access</param>
        /// <returns>The requested <see cref="IParameterBase"/></returns>
        public IParameterBase this[ParameterKeys key] { get; }

        /// <summary>
        /// An <see cref="IEnumerable{IParamBase}"/> of all tracked parameters
        /// </summary>
        IEnumerable<IParameterBase> Parameters { get; }

        /// <summary>
        /// Try to get a parameter
        /// </summary>
        /// <param name="key">The <see cref="ParameterKeys"/> to get</param>
        /// <param name="parameter">The <see cref="IParameter{T}"/> object in question</param>
        /// <returns>If successful, true, else false</returns>
        bool TryGetParam<T>(ParameterKeys key, [NotNullWhen(true)] out IParameter<T>? parameter) where T : System.IConvertible, System.IComparable;
        /// <summary>
        /// Try to get a parameter
        /// </summary>
        /// <param name="key">The <see cref="ParameterKeys"/> to get</param>
        /// <param name="parameter">The <see cref="IBitFieldParam"/> object in question</param>
        /// <returns>If successful, true, else false</returns>
        public bool TryGetBitFieldParam(ParameterKeys key, [NotNullWhen(true)] out IBitFieldParam? parameter);
        /// <summary>
        /// Try to get a parameter
        /// </summary>
        /// <param name="key">The <see cref="ParameterKeys"/> to get</param>
        /// <param name="parameterBase">The <see cref="IParameterBase"/> object in question</param>
        /// <returns>If successful, true, else false</returns>
        public bool TryGetParamBase(ParameterKeys key, [NotNullWhen(true)] out IParameterBase? parameterBase);
        /// <summary>
        /// Try to get a <see cref="IParamField"/>
        /// </summary>
        public bool TryGetField(ParameterKeys key, string fieldKey, [NotNullWhen(true)] out IParamField? field);
    }
}
