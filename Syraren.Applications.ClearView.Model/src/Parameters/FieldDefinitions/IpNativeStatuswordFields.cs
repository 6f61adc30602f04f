/*
 * Declares the status word's single-bit flags for bits 0 to 19, each shown through the default
 * on/off state set. Every flag is named, and so visible by default, except bit 12.
 */
using System.Collections.Generic;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class IpNativeStatuswordFields : IRegisterFields
    {
        internal IpNativeStatuswordFields()
        {
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Bit 12 gets a null name rather than being left out. Each CreateField call requires
            // its lsb to be the bit just after the previous section, so leaving it out would make
            // bit 13 fail that check. With a null name and no predicate, the field gets the
            // always-false predicate and stays hidden.
            return new List<FieldDefinition>
            {
                CreateInitialField(out var section, "Enabled", 0),
                CreateField(ref section, "Fault", 1),
                CreateField(ref section, "EXT AutoBrake Control", 2),
                CreateField(ref section, "Input A", 3),
                CreateField(ref section, "Input B", 4),
                CreateField(ref section, "Has Homed", 5),
                CreateField(ref section, "Set Point Acknowledge", 6),
                CreateField(ref section, "Target Reached", 7),
                CreateField(ref section, "Move Settled", 8),
                CreateField(ref section, "In-Range", 9),
                CreateField(ref section, "In Pos Lim", 10),
                CreateField(ref section, "In Neg Lim", 11),
                CreateField(ref section, null, 12),
                CreateField(ref section, "Homing", 13),
                CreateField(ref section, "CMD In Motion", 14),
                CreateField(ref section, "At Velocity", 15),
                CreateField(ref section, "Ready for Command", 16),
                CreateField(ref section, "Stopping", 17),
                CreateField(ref section, "Write Parameter Acknowledge", 18),
                CreateField(ref section, "Get/Set Parameter Error", 19),
            };
        }
    }
}
