/*
 * Keeps the drive's EtherCAT parameters in a dictionary keyed by index and subindex and offers
 * typed lookups over it. Every lookup ends in the one TryGetParamBase overload that queries the
 * dictionary. The other overloads narrow that result with a type test or widen it to a base
 * interface, and they return false with a null out value when the key is absent or the type does
 * not match. TryGetField goes one level deeper and asks a bit-field parameter for a named field.
 * The table is filled once in the constructor and is not changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
	internal class EcParameterTable : IEcParameterTable
	{
		/// <summary>
		/// Keyed by the Indices struct, whose default value equality compares both fields, so two
		/// keys with the same index and subindex find the same entry.
		/// </summary>
		private readonly Dictionary<Indices, IEcParameterBase> m_parameterTable;

		/// <summary>
		/// Adds each parameter under its own index and subindex. Dictionary.Add throws
		/// ArgumentException if two parameters share both, so the collection must hold each
		/// index/subindex pair at most once. An empty collection gives an empty table in which
		/// every lookup returns false.
		/// </summary>
		internal EcParameterTable(IReadOnlyCollection<IEcParameterBase> parameters)
		{
			m_parameterTable = new();
			foreach (var parameter in parameters)
			{
				m_parameterTable.Add(new() {Index = parameter.Index,SubIndex = parameter.SubIndex,},parameter);
			}
		}

		/// <summary>
		/// Gets the parameters in the table.
		/// </summary>
		public IEnumerable<IEcParameterBase> EcParameters => m_parameterTable.Values;

		/// <summary>
		/// Try to get a specific parameter from the table.
		/// </summary>
		/// <typeparam name="T">The underlying Type of the parameter to get.</typeparam>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="parameter">IEcParameter&lt;T&gt; reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found and is of <typeparamref name="T"/>, otherwise <code>false</code></returns>
		public bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IParameter<T>? parameter)
			where T : IConvertible, IComparable
		{
			// Reuses the IEcParameter<T> overload and only widens its result to IParameter<T>, so
			// a parameter stored with a different T fails here just as it does there.
			if (TryGetParam(index, subindex, out IEcParameter<T>? ecParameter))
			{
				parameter = ecParameter;
				return true;
			}
			parameter = default;
			return false;
		}

		/// <summary>
		/// Try to get a specific parameter from the table.
		/// </summary>
		/// <typeparam name="T">The underlying Type of the parameter to get.</typeparam>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="parameter">IEcParameter&lt;T&gt; reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found and is of <typeparamref name="T"/>, otherwise <code>false</code></returns>
		public bool TryGetParam<T>(uint index, uint subindex, [NotNullWhen(true)] out IEcParameter<T>? parameter)
			where T : IConvertible, IComparable
		{
			if (TryGetParamBase(index, subindex, out IEcParameterBase? baseParameter))
			{
				// A parameter whose value type differs is treated as not found rather than
				// converted; for example, an entry built as IEcParameter<double> and requested
				// with T = string returns false.
				if (baseParameter is IEcParameter<T> ecParameter)
				{
					parameter = ecParameter;
					return true;
				}
			}
			parameter = default;
			return false;
		}

		/// <summary>
		/// Try to get a specific parameter from the table.
		/// </summary>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="parameter">IParameterBase reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found, otherwise <code>false</code></returns>
		public bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IParameterBase? parameter)
		{
			// The declared type of the out variable selects the IEcParameterBase overload, so this
			// is a delegation and not a recursive call.
			if (TryGetParamBase(index, subindex, out IEcParameterBase? ecParameter))
			{
				parameter = ecParameter;
				return true;
			}
			parameter = default;
			return false;
		}

		/// <summary>
		/// Try to get a specific parameter from the table.
		/// </summary>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="parameter">IEcParameterBase reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found, otherwise <code>false</code></returns>
		public bool TryGetParamBase(uint index, uint subindex, [NotNullWhen(true)] out IEcParameterBase? parameter)
		{
			// Builds a fresh key struct for each lookup; no state other than the dictionary is
			// read.
			return m_parameterTable.TryGetValue(new () {Index = index, SubIndex = subindex}, out parameter);
		}

		/// <summary>
		/// Try to get a specific bit field parameter from the table.
		/// </summary>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="bitField">IBitFieldParam reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found, otherwise <code>false</code></returns>
		public bool TryGetBitFieldParam(uint index, uint subindex, [NotNullWhen(true)] out IBitFieldParam? bitField)
		{
			if (TryGetBitFieldParam(index, subindex, out IEcBitFieldParam? ecBitField))
			{
				bitField = ecBitField;
				return true;
			}
			bitField = default;
			return false;
		}

		/// <summary>
		/// Try to get a specific bit field parameter from the table.
		/// </summary>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="bitField">IEcBitFieldParam reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found, otherwise <code>false</code></returns>
		public bool TryGetBitFieldParam(uint index, uint subindex, [NotNullWhen(true)] out IEcBitFieldParam? bitField)
		{
			if (TryGetParamBase(index, subindex, out IEcParameterBase? parameter))
			{
				// An entry that exists but is not a bit-field register yields false, the same as a
				// missing key.
				if (parameter is IEcBitFieldParam bitFieldParam)
				{
					bitField = bitFieldParam;
					return true;
				}
			}
			bitField = default;
			return false;
		}

		/// <summary>
		/// Try to get a field parameter from within a bit field parameter from the table.
		/// </summary>
		/// <param name="index">The Index of the parameter</param>
		/// <param name="subindex">The SubIndex of the parameter</param>
		/// <param name="name">The name of the field to retrieve.</param>
		/// <param name="parameterField">IParamField reference that will contain the retrieved parameter.</param>
		/// <returns><code>True</code> if the parameter was found, otherwise <code>false</code></returns>
		public bool TryGetField(uint index, uint subindex, string name, [NotNullWhen(true)] out IParamField? parameterField)
		{
			// Cleared first, so every false path leaves it null, including a bit-field that lacks
			// the named field.
			parameterField = default;
			if (TryGetParamBase(index, subindex, out IEcParameterBase? param))
			{
				if (param is IEcBitFieldParam bitField)
				{
					// Both the field found and the true or false result come from the bit-field
					// parameter's own lookup.
					return bitField.TryGetField(name, out parameterField);
				}
			}
			return false;
		}

		/// <summary>
		/// Plain value pair used only as the dictionary key; it relies on default struct equality
		/// and hashing, which cover both fields.
		/// </summary>
		private struct Indices
		{
			public uint Index;
			public uint SubIndex;
		}
	}
}
