/*
 * Holds the helpers that every register layout uses to build FieldDefinitions as a chain of
 * BitVector32 sections. A layout calls CreateInitialField once at the start of each 32-bit word,
 * then CreateField for each following field in ascending bit order. The same section variable is
 * passed along, so each new section starts where the previous one ended.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using static System.Math;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal interface IRegisterFields
    {
        private const int BITS_PER_WORD = 32;

        IReadOnlyList<FieldDefinition> GetFields();

        internal static FieldDefinition CreateInitialField(out BitVector32.Section section,
            string name, int lsb, int bitSize = 1,
            Predicate<uint> visOverride = null,
            FieldState state = FieldState.OnOff)
        {

            if (visOverride == null)
            {
                // With no explicit predicate, an unnamed field is always hidden and a named one
                // always shown. An explicit predicate is kept as given, even when the name is
                // null.
                visOverride = string.IsNullOrEmpty(name) ? (value) => false : new Predicate<uint>((value) => true);
            }
            IFieldStates fieldStates = FieldStatesMapping.FieldStatesDictionary[state];
            // The first field of a word must start at bit 0 of that word, for example lsb 0 or 32.
            ValidateBitPosition(0, lsb);
            // Width 3 gives mask 7. CreateSection sets the section's position; lsb is used only
            // for the check and for the word index.
            short mask = (short)((1 << bitSize) - 1);
            section = BitVector32.CreateSection(mask);
            // lsb / 32 selects the word, so lsb 35 gives word 1.
            return new FieldDefinition(name, lsb / BITS_PER_WORD, section, visOverride, fieldStates);
        }
        internal static FieldDefinition CreateField(ref BitVector32.Section section,
            string name, int lsb, int bitSize = 1,
            Predicate<uint> visOverride = null,
            FieldState state = FieldState.OnOff)
        {
            // Keeps the mask at most 0x7FFF, a positive short. Width 16 would cast 65535 to -1.
            if (bitSize > 15)
            {
                throw new ArgumentException($"Field definition too wide, expected at most 15, got {bitSize}", nameof(bitSize));
            }
            if (visOverride == null)
            {
                visOverride = string.IsNullOrEmpty(name) ? (value) => false : new Predicate<uint>((value) => true);
            }
            IFieldStates fieldStates = FieldStatesMapping.FieldStatesDictionary[state];
            // Finds the bit after the previous section. Offset 4 with mask 7 gives 4 + log2(8) =
            // 7, so lsb must be 7, 39, 71 and so on.
            ValidateBitPosition(section.Offset + (int)Log2(section.Mask + 1), lsb);
            short mask = (short)((1 << bitSize) - 1);
            section = BitVector32.CreateSection(mask, section);
            return new FieldDefinition(name, lsb / BITS_PER_WORD, section, visOverride, fieldStates);
        }

        private static void ValidateBitPosition(int currentBitPosition, int lsb)
        {
            // Masking with 31 reduces lsb to its position within its own word.
            int lsbOffset = lsb & (BITS_PER_WORD - 1);
            if (lsbOffset != currentBitPosition)
            {
                throw new ArgumentException($"Field definition misalignment, expected: {lsbOffset}, actual: {currentBitPosition}", nameof(lsb));
            }
        }
    }
}
