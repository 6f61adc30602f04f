/*
 * Lays out a motor I/O configuration word as six pairs: the positive and negative limits, home
 * switch, stop switch, position capture and brake output. Each pair is a 4-bit
 * FieldState.IoSelection field followed by a 1-bit On/Off polarity flag. A pair takes 5 bits, so
 * the pairs start at bits 0, 5, 10, 15, 20 and 25.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpMotorIoConfigFields : IRegisterFields
	{
		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// The last pair ends at bit 29, leaving bits 30 and 31 without a field. For example, a
			// word of 0x240 holds 2 in bits 5 to 8 and has bit 9 set, giving Negative Limit a
			// selection of 2 and NegLimitPolarity On.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "Positive Limit",  0, 4, state: FieldState.IoSelection),
				IRegisterFields.CreateField       (ref currentSection,                     "PosLimitPolarity",  4, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "Negative Limit",    5, 4, state: FieldState.IoSelection),
				IRegisterFields.CreateField       (ref currentSection,                     "NegLimitPolarity",  9, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "Home Switch",      10, 4, state: FieldState.IoSelection),
				IRegisterFields.CreateField       (ref currentSection,                     "HomeSwitchPolarity", 14, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "Stop Switch",      15, 4, state: FieldState.IoSelection),
				IRegisterFields.CreateField       (ref currentSection,                     "StopSwitchPolarity",   19, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "Position Capture", 20, 4, state: FieldState.IoSelection),
				IRegisterFields.CreateField       (ref currentSection,                     "PositionCapturePolarity",   24, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "Brake Output",     25, 4, state: FieldState.IoSelection),
				IRegisterFields.CreateField       (ref currentSection,                     "BrakeOutputPolarity",    29, 1, state: FieldState.OnOff),
			};
		}
	}
}
