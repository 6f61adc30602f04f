/*
 * Declares six packed fields in bits 0 to 18 of the register, all of which stay hidden.
 */
using System;
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class RASConFields : IRegisterFields
    {
        /// <summary>
        /// Passed explicitly, so these named fields do not get the default always-visible
        /// predicate. Widths 4, 3, 3, 3, 1 and 5 keep the chain unbroken from bit 0 to bit 18.
        /// </summary>
        private static Predicate<uint> AlwaysFalse() => value => false;

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "ClassicFilter", 0, 4, AlwaysFalse()),
                CreateField(ref section, "RASType", 4, 3, AlwaysFalse()),
                CreateField(ref section, "GStopSubSamp", 7, 3, AlwaysFalse()),
                CreateField(ref section, "ClassicSubSamp", 10, 3, AlwaysFalse()),
                CreateField(ref section, "GStopDeep", 13, 1, AlwaysFalse()),
                CreateField(ref section, "GStopFilter", 14, 5, AlwaysFalse()),
            };
        }
    }
}
