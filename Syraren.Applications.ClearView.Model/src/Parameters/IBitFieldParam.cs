using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>   Values indicating the reason the parameter value was changed. </summary>
    public enum ChangeReason { ReadValue, ReloadDefault, Setter, ChangeFlag, WriteResponse }

    /// <summary>   Interface for bit field parameter. </summary>
    public interface IBitFieldParam : IParameterBase
    {
        /// <summary>   
        /// Reads and return the bit field represented by the index and section bit vector.
        /// </summary>
        /// <param name="wordIndex">    Index of the word. </param>
        /// <param name="section">      The section. </param>
        /// <returns>   An uint. </returns>
        uint ReadField(ushort wordIndex, BitVector32.Section section);
        /// <summary>   Refreshes the our local parameter value from drive. </summary>
        void Refresh();
        /// <summary>   Attempts to get a field from the given key. </summary>
        /// <param name="key">      Key string identifying the field. </param>
        /// <param name="field">    [out] Fields. </param>
        /// <returns>   True if it succeeds, false if it fails. </returns>
        bool TryGetField(string key, [NotNullWhen(true)] out IParamField field);
        /// <summary>   
        /// Writes the given field value to the drive. Will attempt to read back from drive, returning
        /// true on success and false on failure. Unless instructed  to do otherwise with the noWriteback
        /// flag, will read the value back from the drive before returning. The given value will be shifted
        /// according to the given section. Section mask will be verified and an IndexOutOfRangeException
        /// will be thrown if the section mask is out of bounds for the full register.
        /// </summary>
        /// <param name="wordIndex">    Index of the word. </param>
        /// <param name="section">      The section. </param>
        /// <param name="value">        The value. </param>
        void WriteField(ushort wordIndex, BitVector32.Section section, uint value);
        /// <summary>   Gets all fields in this parameter. </summary>
        /// <returns>   all fields. </returns>
        IReadOnlyCollection<IParamField> GetAllFields();
    }
}
