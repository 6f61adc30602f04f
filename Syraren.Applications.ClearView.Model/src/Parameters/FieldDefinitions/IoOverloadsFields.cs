/*
 * Maps an overload register to one Yes/No flag per bit. I/O 0 to 12 take bits 0 to 12, and the
 * LED, motors 0 to 3, COM 0 and 1 and USB take bits 13 to 20. Every field is one bit wide and
 * shown with FieldState.NoYes. The section created for bit 0 is passed by ref through every later
 * call, so the list order follows the bit order.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IoOverloadsFields : IRegisterFields
	{
		/// <summary>
		/// The empty internal constructor limits construction to this assembly. The class holds no
		/// state, so every GetFields call builds the same list afresh.
		/// </summary>
		internal IoOverloadsFields()
		{
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// Bit index equals list index here, so a register value of 0x4000 (bit 14) marks only
			// Motor 0 Overloaded as Yes. Bits 21 to 31 have no entry.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "I/O 0 Overloaded",  0, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 1 Overloaded",  1, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 2 Overloaded",  2, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 3 Overloaded",  3, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 4 Overloaded",  4, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 5 Overloaded",  5, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 6 Overloaded",  6, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 7 Overloaded",  7, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 8 Overloaded",  8, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 9 Overloaded",  9, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 10 Overloaded", 10, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 11 Overloaded", 11, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 12 Overloaded", 12, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "LED Overloaded", 13, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "Motor 0 Overloaded", 14, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "Motor 1 Overloaded", 15, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "Motor 2 Overloaded", 16, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "Motor 3 Overloaded", 17, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "COM 0 Overloaded", 18, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "COM 1 Overloaded", 19, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "USB Overloaded", 20, 1, state: FieldState.NoYes),
			};
		}
	}
}
