/*
 * Static helpers build FieldDefinitions for bit fields packed into 32-bit register words by
 * chaining BitVector32 sections. CreateInitialField starts a chain at bit 0. Each CreateField
 * takes the previous section by ref, appends the next field directly after it and returns the new
 * section through the ref, so fields must be created in ascending bit order. When no visOverride
 * is passed, a null or empty name gets an always-false predicate and any other name gets an
 * always-true one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    interface IRegisterFields
    {
        private const int BITS_PER_WORD = 32;

        IReadOnlyList<FieldDefinition> GetFields();

        internal static FieldDefinition CreateInitialField(out BitVector32.Section section,
            string name,
            int lsb,
            int width = 1,
            Predicate<uint> visOverride = null,
           FieldStatesEnum fieldStatesEnum = FieldStatesEnum.OnOff)
        {
            if (visOverride == null)
            {
                visOverride = string.IsNullOrEmpty(name)
                    ? value => false
                    : new Predicate<uint>(value => true);
            }
            var states = FieldStatesMapping.FieldStatesDictionary[fieldStatesEnum];

            ValidateBitPosition(0, lsb);

            // Widths 1 to 15 give masks 1 to 32767. Any other width yields a short below 1, which
            // CreateSection rejects.
            short mask = (short)((1 << width) - 1);
            section = BitVector32.CreateSection(mask);
            return new FieldDefinition(name, lsb / BITS_PER_WORD, section, visOverride, states);
        }

        internal static FieldDefinition CreateField(ref BitVector32.Section section,
            string name,
            int lsb,
            int width = 1,
            Predicate<uint> visOverride = null,
            FieldStatesEnum fieldStatesEnum = FieldStatesEnum.OnOff)
        {
            if (visOverride == null)
            {
                visOverride = string.IsNullOrEmpty(name)
                    ? value => false
                    : new Predicate<uint>(value => true);
            }
            var states = FieldStatesMapping.FieldStatesDictionary[fieldStatesEnum];

            // The chain's end is the section offset plus the bit count of its mask. For example,
            // offset 3 with mask 3 gives 3 + 2 = 5, so lsb must be 5. A chain never ends at 0, so
            // a field at lsb 32 needs a new CreateInitialField.
            ValidateBitPosition(section.Offset + (int)Math.Log2(section.Mask + 1), lsb);

            short mask = (short)((1 << width) - 1);
            section = BitVector32.CreateSection(mask, section);
            return new FieldDefinition(name, lsb / BITS_PER_WORD, section, visOverride, states);
        }

        private static void ValidateBitPosition(int currentBitPosition, int lsb)
        {
            int wordAdjustedBitPosition = lsb & (BITS_PER_WORD - 1);
            if (wordAdjustedBitPosition != currentBitPosition)
            {
                throw new ArgumentException(
                    $"Field definition misalignment, expected: {wordAdjustedBitPosition}, actual: {currentBitPosition}",
                    nameof(lsb));
            }
        }
    }

}
