/*
 * Holds one register field's word index, BitVector32 section, visibility predicate and state set.
 * When no name is given, it builds a label from the field's position.
 */
using System;
using System.Collections.Specialized;
using System.Numerics;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    public class FieldDefinition
    {
        public FieldDefinition(string name, int wordIndex, BitVector32.Section section,
            Predicate<uint> visibility, IFieldStates fieldStates)
        {
            States = fieldStates;
            Visibility = visibility;
            WordIndex = wordIndex;
            Section = section;

            // A null or empty name produces a label that counts positions across words. For
            // example, section offset 4 at word index 1 gives position 36. A mask of 7 gives
            // Log2(8) = 3 bits, so the label is Bits #36-38, while a mask of 1 gives Bit #36.
            if (string.IsNullOrEmpty(name))
            {
                var bitOffset = section.Offset + wordIndex * 32;

                if (section.Mask > 1)
                {
                    // BitVector32 section masks are always one less than a power of two, so Log2
                    // of mask plus one is exactly the field's width.
                    var bitLength = BitOperations.Log2((uint) (section.Mask + 1));
                    Name = $"Bits #{bitOffset}-{bitOffset + bitLength - 1}";
                }
                else
                    Name = $"Bit #{bitOffset}";
            }
            else
                Name = name;
        }

        public int WordIndex { get; private set; }
        public BitVector32.Section Section { get; private set; }
        public string Name { get; private set; }
        public Predicate<uint> Visibility { get; private set; }

        public IFieldStates States { get; }
    }
}
