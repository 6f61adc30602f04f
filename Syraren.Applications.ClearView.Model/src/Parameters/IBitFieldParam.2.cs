/*
 * Describes a parameter made of named bit fields, shown as a string value. Fields are found by key
 * or listed, and raw bits are read or written by word index and BitVector32 section.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public interface IBitFieldParam : IParameterBase
    {
        string Value { get; }
        IWeakEvent<ValueChangedEventArgs<string>> ValueChanged { get; }
        bool TryGetField(string key, [NotNullWhen(true)] out IParamField? field);
        /// <summary>
        /// A BitVector32.Section holds a mask and an offset within a 32-bit vector, and the word
        /// index picks which word of the parameter it is applied to.
        /// </summary>
        uint ReadField(ushort m_wordIndex, BitVector32.Section m_section);
        void WriteField(ushort m_wordIndex, BitVector32.Section m_section, uint value);
        void ValueSetRequest(string value);
        IReadOnlyCollection<IParamField> GetAllFields();
    }
}
