/*
 * Describes all 32 bits of a test-point I/O register as a fixed sequence of fields. Only Input A,
 * Input B and PWBA are named on every hardware platform. The motor temperature, AC phase, logic
 * supply and phase PWBA fields are named only on the closed-loop platform, and every other bit is
 * listed with a null name. Because every bit is listed, the offsets never shift between platforms,
 * and the same chain of sections covers the whole register.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class TestPointIoFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal TestPointIoFields(cliINode node) => m_node = node;
       
        /// <summary>
        /// Builds a new list on each call from the node's current hardware platform.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields() 
        {
            // Section state for the single chain: set through out by the first entry and passed by
            // ref to every later one.
            BitVector32.Section bits;

            // Unlike the TPIO1 layout, which compares node IDs, this check uses the hardware
            // platform reported in the node's info.
            var isClosedLoop = (m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN);
             
            // One chain from bit 0 to 31 with no gaps. The multi-bit fields are PWBA at 6–7, AC
            // Phases at 20–22 and Phase PWBA at 26–27. AC Phases is shown as a BitValue, so its
            // three bits give a value from 0 to 7, and the next entry starts at 23. Adding or
            // resizing a field means adjusting the neighbouring null entries so the total stays at
            // 32 bits.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out bits, null,                              0, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Input A",                         1, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "Input B",                         2, bitSize: 1, state: FieldState.OnOff),
              
                IRegisterFields.CreateField(ref bits,        null,                              3, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              4, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              5, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        "PWBA",                            6, bitSize: 2, state: FieldState.TpioPwba),
              
                IRegisterFields.CreateField(ref bits,        null,                              8, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              9, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              10, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              11, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              12, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        isClosedLoop ? "Motor Hot"  : null,    13, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        null,                              14, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              15, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              16, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              17, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              18, bitSize: 1, state: FieldState.OnOff),

                IRegisterFields.CreateField(ref bits,        isClosedLoop ? "Motor Cold" : null,    19, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        isClosedLoop ? "AC Phases" : null,     20, bitSize: 3, state: FieldState.BitValue),

                IRegisterFields.CreateField(ref bits,        null,                              23, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        isClosedLoop ? "24V Logic Detected" : null, 24, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              25, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        isClosedLoop ? "Phase PWBA" : null,  26, bitSize: 2, state: FieldState.TpioPhasePwba),

                IRegisterFields.CreateField(ref bits,        null,                              28, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              29, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              30, bitSize: 1, state: FieldState.OnOff),
                IRegisterFields.CreateField(ref bits,        null,                              31, bitSize: 1, state: FieldState.OnOff),
            };
        }
    }
}
