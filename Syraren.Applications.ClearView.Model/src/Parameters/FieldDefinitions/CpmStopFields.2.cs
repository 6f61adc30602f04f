/*
 * Declares the stop register's fields as a list of definitions built in order through a shared
 * BitVector32.Section, with the number pairs (0,3), (3,1), (4,1), (5,2) and (7,1) tiling positions
 * 0 through 7 without gaps or overlaps.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class CpmStopFields : IRegisterFields
    {
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The first call assigns this through out, and each later call takes it by ref, so
            // every entry receives the section as the entry before it left it.
            BitVector32.Section section;
            var fields = new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out section, "Stop Style", 0, 3,
                    null, FieldStatesEnum.StopStyle),
                IRegisterFields.CreateField(ref section, null, 3, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Move Lock", 4, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 5, 2, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Disable", 7, 1,
                    null, FieldStatesEnum.OnOff)
            };
            return fields;
        }
    }
}
