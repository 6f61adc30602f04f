/*
 * Lists the layout of two I/O mode registers as 4-bit fields, one per I/O point, each shown with
 * FieldState.IoMode. LowerFields covers I/O 0 to 5 and UpperFields covers I/O 6 to 12. Each list
 * starts a section chain at bit 0 with CreateInitialField, then hands that section by ref to every
 * following CreateField call, so each call builds on the section the call before it returned.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IoModesFields
	{
		/// <summary>
		/// Six nibbles fill bits 0 to 23, with I/O n at bits 4n to 4n+3. A register value of
		/// 0x00003000 therefore gives I/O 3 Mode a value of 3, and bits 24 to 31 belong to no
		/// field.
		/// </summary>
		internal class LowerFields : IRegisterFields
		{
			public IReadOnlyList<FieldDefinition> GetFields()
			{
				return new List<FieldDefinition>
				{
					IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "I/O 0 Mode",  0,  4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 1 Mode",  4,  4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 2 Mode",  8,  4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 3 Mode", 12,  4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 4 Mode", 16,  4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 5 Mode", 20,  4, state: FieldState.IoMode),
				};
			}
		}

		/// <summary>
		/// Bit numbering restarts at 0 here, so I/O k sits at bit 4(k-6): I/O 6 takes bits 0 to 3
		/// and I/O 12 takes bits 24 to 27, leaving bits 28 to 31 without a field.
		/// </summary>
		internal class UpperFields : IRegisterFields
		{
			public IReadOnlyList<FieldDefinition> GetFields()
			{
				return new List<FieldDefinition>
				{
					IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "I/O 6 Mode",  0, 4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 7 Mode",  4, 4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 8 Mode",  8, 4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 9 Mode", 12, 4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 10 Mode", 16, 4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 11 Mode", 20, 4, state: FieldState.IoMode),
					IRegisterFields.CreateField(ref currentSection, "I/O 12 Mode", 24, 4, state: FieldState.IoMode),
				};
			}
		}
	}
}
