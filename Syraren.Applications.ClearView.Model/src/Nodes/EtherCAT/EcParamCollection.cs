/*
 * Stores EtherCAT parameters keyed by their index/subindex pair and answers lookups by that pair.
 * A lookup returns either the base type or the parameter cast to a typed form. The pair-keyed
 * dictionary, filled once in the constructor, is the only state.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT {

	/// <inheritdoc />
	internal class EcParamCollection : IEcParamCollection {

		/// <summary>
		/// Dictionary key; as a struct with two uint fields it compares by value, so two instances
		/// with equal Index and SubIndex find the same entry.
		/// </summary>
		private struct Indices {
			public uint Index;
			public uint SubIndex;
		}

		private readonly Dictionary<Indices, IEcParameterBase> m_parameterDict;

		internal EcParamCollection(IReadOnlyCollection<IEcParameterBase> parameters) {
			m_parameterDict = new Dictionary<Indices, IEcParameterBase>();
			foreach (var param in parameters) {
				var key = new Indices {
					Index = param.Index,
					SubIndex = param.SubIndex
				};
				// Dictionary.Add throws if two parameters share an index/subindex pair.
				m_parameterDict.Add(key, param);
			}
		}

		/// <inheritdoc />
		public IEnumerable<IEcParameterBase> EcParameters => m_parameterDict.Values;

		/// <inheritdoc />
		public bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IEcParameter<T> parameter) where T : System.IConvertible, System.IComparable {
			parameter = null;

			if (TryGetParamBase(index, subindex, out var parameterBase)) {
				// A parameter that exists but is not IEcParameter<T> gives false with a null out
				// value, as when asking for string on a double parameter.
				parameter = parameterBase as IEcParameter<T>;
				if (parameter != null)
					return true;
			}

			return false;
		}

		/// <inheritdoc />
		public bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IEcParameterBase parameterBase) {
			var key = new Indices {
				Index = index,
				SubIndex = subindex
			};

			return m_parameterDict.TryGetValue(key, out parameterBase);
		}
	}
}
