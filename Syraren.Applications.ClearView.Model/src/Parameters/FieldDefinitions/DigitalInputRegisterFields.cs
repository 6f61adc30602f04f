/*
 * Lays out the digital input register: limit, home and interlock flags at bits 0 to 3, unnamed
 * spans at bits 4 to 15, then input, brake, master-connection and no-override flags at bits 16 to
 * 21. The layout is the same for every node, and bits 22 to 31 get no field.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for reading bit registers
    /// </summary>
    internal class DigitalInputRegisterFields : IRegisterFields
    {
        internal DigitalInputRegisterFields()
        {
        }


        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The unnamed 8-bit and 4-bit spans fill bits 4 to 15, keeping the chain of start bits
            // unbroken so Input A starts at bit 16.
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "NegLimSwitchReached", 0, 1, null, FieldState.OnOff),
                CreateField(ref temp, "PosLimSwitchReached", 1, 1, null, FieldState.OnOff),
                CreateField(ref temp, "HomeSensorReached", 2, 1, null, FieldState.OnOff),
                CreateField(ref temp, "InterlockActive", 3, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 4, 8, null, FieldState.OnOff),
                CreateField(ref temp, null, 12, 4, null, FieldState.OnOff),
                CreateField(ref temp, "Input A", 16, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Input B", 17, 1, null, FieldState.OnOff),
                CreateField(ref temp, "IsBrakeDisabled", 18, 1, null, FieldState.OnOff),
                CreateField(ref temp, "IsMasterConnected", 19, 1, null, FieldState.OnOff),
                CreateField(ref temp, "InputANoOverride", 20, 1, null, FieldState.OnOff),
                CreateField(ref temp, "InputBNoOverride", 21, 1, null, FieldState.OnOff)
            };
        }
    }
}
