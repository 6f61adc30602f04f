/*
 * Splits an error register into three 8-bit counters, at bits 0 to 7, 8 to 15 and 16 to 23, each
 * shown as its numeric BitValue. All three carry ShowIfNonZero, so a counter is hidden when its
 * predicate gets zero. Bits 24 to 31 get no field.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class EthernetErrorFields : IRegisterFields
    {
        private static Predicate<uint> ShowIfNonZero()
        {
            return value => value != 0;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "FgStarvedCount", 0, 8, ShowIfNonZero(), FieldState.BitValue),
                CreateField(ref temp, "UdpOverflowCount", 8, 8, ShowIfNonZero(), FieldState.BitValue),
                CreateField(ref temp, "IoOverflowCount", 16, 8, ShowIfNonZero(), FieldState.BitValue)
            };
        }
    }
}
