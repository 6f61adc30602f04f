/*
 * A bit-field EtherCAT object: the EtherCAT parameter contract plus access to its named fields
 * and the raw word reads and writes behind them.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    /// <summary>
    /// Interface for an EtherCAT parameter made of bit fields.
    /// </summary>
    public interface IEcBitFieldParam : IEcParameterBase, IBitFieldParam
    {
        /// <summary>   Attempts to get a field from the given key. </summary>
        bool TryGetField(string key, [NotNullWhen(true)] out IParamField field);
        /// <summary>   Reads the bit field at the word index and section. </summary>
        uint ReadField(ushort wordIndex, BitVector32.Section section);
        /// <summary>   Writes the bit field at the word index and section. </summary>
        void WriteField(ushort wordIndex, BitVector32.Section section, uint value);
        /// <summary>   Gets all fields in this parameter. </summary>
        IReadOnlyCollection<IParamField> GetAllFields();
        /// <summary>   Gets the size of the object in bytes. </summary>
        uint Size { get; }
    }
}
