/*
 * Describes one register field: the 32-bit word that holds it, its BitVector32 section inside that
 * word, a visibility predicate and the labels for its values. When no name is given, the
 * constructor builds one from the absolute bit position.
 */
using System;
using System.Collections.Specialized;
using System.Numerics;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    public class FieldDefinition
    {
        public FieldDefinition(string name, int wordIndex, BitVector32.Section section, Predicate<uint> visibility, IFieldStates fieldStates)
        {
            States = fieldStates;
            Visibility = visibility;
            WordIndex = wordIndex;
            Section = section;

            if (string.IsNullOrEmpty(name))
            {
                // The absolute position is the word index times 32 plus the section offset. For
                // example, word 1 with offset 20 gives 52, and a one-bit section there is named
                // "Bit #52".
                var lowerIndex = section.Offset + wordIndex * 32;
                if (section.Mask > 1)
                {
                    // The mask of an n-bit section is 2^n - 1, so the number of bits is Log2(Mask + 1).
                    var numberOfBits = BitOperations.Log2((uint)(section.Mask + 1));
                    Name = $"Bits #{lowerIndex}-{lowerIndex + numberOfBits - 1}";
                }
                else
                {
                    Name = $"Bit #{lowerIndex}";
                }
            }
            else
            {
                Name = name;
            }
        }

        public int WordIndex { get; private set; }
        public BitVector32.Section Section { get; private set; }
        public string Name { get; private set; }
        public Predicate<uint> Visibility { get; private set; }
        public IFieldStates States { get; }
    }
}
