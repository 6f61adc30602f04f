/*
 * One entry of an I/O hub EtherNet/IP assembly layout: its size in bytes, its label, whether the
 * value is signed or hidden, whether it is half of a byte shared with its neighbour (and which
 * half), which assembly variants hold it, and the bit fields it is made of, if any. Entries are
 * read in array order; an entry has no offset of its own.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Describes one entry of an I/O hub assembly.
    /// </summary>
    public class AssemblyEntry
    {
        /// <summary>   Size of the entry in bytes. </summary>
        public int Size { get; init; }
        /// <summary>   Display label of the entry. </summary>
        public string Label { get; init; }
        /// <summary>   True if the value is a signed number. </summary>
        public bool IsSigned { get; init; }
        /// <summary>   True if the entry is padding that is not shown. </summary>
        public bool Hidden { get; init; }
        /// <summary>   True if the entry is one nibble of a byte shared with its neighbour. </summary>
        public bool Nibble { get; init; }
        /// <summary>   For a nibble entry, true if it is the most significant nibble. </summary>
        public bool NibbleUseMsb { get; init; }
        /// <summary>   True if the entry is part of the R assembly variant. </summary>
        public bool IsInR { get; init; } = true;
        /// <summary>   True if the entry is part of the second assembly variant. </summary>
        public bool IsIn2 { get; init; } = true;
        /// <summary>   Bit fields of the entry, or null when it is a plain value. </summary>
        public IReadOnlyList<FieldDefinition> Fields { get; init; }
        /// <summary>   The entry's value as last parsed from the hub's assembly data. </summary>
        public ulong FieldVal { get; set; }
    }
}
