/*
 * Describes a register holding one overvoltage flag per I/O point: I/O 0 to 12 in bits 0 to 12,
 * each a single bit shown as FieldState.NoYes. The bit-0 section is created first and then passed
 * by ref through the remaining twelve calls.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IoOvervoltageFields : IRegisterFields
	{
		/// <summary>
		/// The constructor is internal, takes no parameters and the class is stateless, so any
		/// instance yields the same 13 fields.
		/// </summary>
		internal IoOvervoltageFields()
		{
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// A value of 0x1001 sets bits 0 and 12, giving Yes for I/O 0 and I/O 12. Bits 13 to 31
			// map to no field.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "I/O 0 Overvoltage",  0, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 1 Overvoltage",  1, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 2 Overvoltage",  2, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 3 Overvoltage",  3, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 4 Overvoltage",  4, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 5 Overvoltage",  5, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 6 Overvoltage",  6, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 7 Overvoltage",  7, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 8 Overvoltage",  8, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 9 Overvoltage",  9, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 10 Overvoltage", 10, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 11 Overvoltage", 11, 1, state: FieldState.NoYes),
				IRegisterFields.CreateField(ref currentSection, "I/O 12 Overvoltage", 12, 1, state: FieldState.NoYes),
			};
		}
	}
}
