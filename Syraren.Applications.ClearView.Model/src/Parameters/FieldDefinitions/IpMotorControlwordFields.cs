/*
 * Names the bits of a 32-bit motor control word. Nine single-bit On/Off commands take bits 0 to 8,
 * followed by two unnamed fields covering bits 9 to 15 and bits 16 to 30.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpMotorControlwordFields : IRegisterFields
	{
		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// The null-named entries are passed currentSection by ref like the named ones, so the
			// chain continues through them. Bit 31 lies outside every field. A word of 0x101 sets
			// Enable and StopAllMotion.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "Enable", 0, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "ShutdownReset", 1, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "ClearShutdownHistory", 2, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "ClearWarningHistory", 3, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "ExtPositiveLimit", 4, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "ExtNegativeLimit", 5, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "WriteParameter", 6, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "PauseParameterReading", 7, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "StopAllMotion", 8, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, null, 9, 7, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, null, 16, 15, state: FieldState.OnOff),
			};
		}
	}
}
