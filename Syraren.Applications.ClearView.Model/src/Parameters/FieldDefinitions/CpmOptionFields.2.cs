/*
 * Describes the bit layout of the option register as a fixed list: no node is consulted and no
 * field has a predicate, so every call returns the same result.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Has no constructor or fields, so the implicit parameterless constructor applies.
    /// </summary>
    internal class CpmOptionFields : IRegisterFields
    {
        /// <summary>
        /// Offsets run contiguously from bit 0 within one section, each entry starting where the
        /// previous one ends. Product at 4 spans 2 bits, so Advanced starts at 6; HwPlatform at 12
        /// spans 4, so RASGroup starts at 16; Vendor at 21 spans 4, so Debug starts at 25.
        /// Multi-bit entries name their own FieldStatesEnum sets, while IndexTolerance and Debug
        /// use BitValue.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, "VoltMode", 0, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "RuntimeCal", 1, 1, null, FieldStatesEnum.DisableEnable),
                IRegisterFields.CreateField(ref section, "ClockCal", 2, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "DirCwPositive", 3, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Product", 4, 2, null, FieldStatesEnum.Product),
                IRegisterFields.CreateField(ref section, "Advanced", 6, 1, null, FieldStatesEnum.BasicAdvanced),
                IRegisterFields.CreateField(ref section, "VectorLock", 7, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "IndexTolerance", 8, 2, null, FieldStatesEnum.BitValue),
                IRegisterFields.CreateField(ref section, "IgnoreIndx", 10, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "NoVectUpdate", 11, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "HwPlatform", 12, 4, null, FieldStatesEnum.HwPlatform),
                IRegisterFields.CreateField(ref section, "RASGroup", 16, 3, null, FieldStatesEnum.DelaySeed),
                IRegisterFields.CreateField(ref section, "FWverMask", 19, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ShipVerSet", 20, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vendor", 21, 4, null, FieldStatesEnum.Vendor),
                IRegisterFields.CreateField(ref section, "Debug", 25, 3, null, FieldStatesEnum.BitValue),
                IRegisterFields.CreateField(ref section, "SensorlessDelaySeed", 28, 3, null, FieldStatesEnum.DelaySeed),
            };
        }
    }
}
