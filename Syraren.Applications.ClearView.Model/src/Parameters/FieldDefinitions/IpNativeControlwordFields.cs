/*
 * Names the seventeen single-bit flags of the control word, at bits 0 to 16, each shown through
 * the default on/off state set; bits 17 to 31 are not declared. The same list is reached through
 * the interface method and through a static method, so the override register can reuse these names
 * by index.
 */
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class IpNativeControlwordFields : IRegisterFields
    {
        internal IpNativeControlwordFields()
        {
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            return GetAllFields();
        }

        /// <summary>
        /// Static, so other field sets can read it without an instance. A new list is built on each
        /// call, and entry order equals bit order, which the override register's keys rely on.
        /// </summary>
        public static IReadOnlyList<FieldDefinition> GetAllFields()
        {
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "Enable Request", 0),
                CreateField(ref section, "Clear Errors", 1),
                CreateField(ref section, "GPOA", 2),
                CreateField(ref section, "GPOB", 3),
                CreateField(ref section, "External Pos Lim", 4),
                CreateField(ref section, "External Neg Lim", 5),
                CreateField(ref section, "Halt Request", 6),
                CreateField(ref section, "PP Profile Move Type", 7),
                CreateField(ref section, "PP Relative Move Style", 8),
                CreateField(ref section, "PP Immediate Move", 9),
                CreateField(ref section, "PP New Set Point", 10),
                CreateField(ref section, "Start Homing", 11),
                CreateField(ref section, "Write Parameter", 12),
                CreateField(ref section, "Enable Touch Probe", 13),
                CreateField(ref section, "Pause Parameter Reading", 14),
                CreateField(ref section, "Clear Warning History", 15),
                CreateField(ref section, "Clear Error History", 16),
            };
        }
    }
}
