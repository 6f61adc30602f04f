/*
 * Lays out six packed fields in bits 0 to 18. Every field receives an always-false visOverride, so
 * each gets a false predicate despite having a name, because an explicit predicate replaces the
 * name-based default.
 */
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    class RASConFields : IRegisterFields
    {
        private Predicate<uint> AlwaysFalse()
        {
            return new Predicate<uint>(value => false);
        }
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The widths set each start position. ClassicFilter, at 4 bits, reaches 4. RASType and
            // GStopSubSamp, at 3 bits each, reach 7 and 10. ClassicSubSamp reaches 13 and
            // GStopDeep reaches 14. GStopFilter, with mask 31, ends at 19. No entry passes
            // fieldStatesEnum, so all fields use the OnOff table.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var runningSection,
                    name: "ClassicFilter",
                    lsb:0,
                    width: 4,
                    visOverride: AlwaysFalse()),
                IRegisterFields.CreateField(ref runningSection,
                    name: "RASType",
                    lsb:4,
                    width: 3,
                    visOverride: AlwaysFalse()),
                IRegisterFields.CreateField(ref runningSection,
                    name: "GStopSubSamp",
                    lsb:7,
                    width: 3,
                    visOverride: AlwaysFalse()),
                IRegisterFields.CreateField(ref runningSection,
                    name: "ClassicSubSamp",
                    lsb:10,
                    width: 3,
                    visOverride: AlwaysFalse()),
                IRegisterFields.CreateField(ref runningSection,
                    name: "GStopDeep",
                    lsb:13,
                    visOverride: AlwaysFalse()),
                IRegisterFields.CreateField(ref runningSection,
                    name: "GStopFilter",
                    lsb:14,
                    width: 5,
                    visOverride: AlwaysFalse())
            };
        }
    }
}
