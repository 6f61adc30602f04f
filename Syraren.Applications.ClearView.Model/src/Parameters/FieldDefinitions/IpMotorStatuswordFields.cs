/*
 * Names the bits of a 32-bit motor status word as On/Off fields: single-bit flags in bits 0 to 10
 * and 15 to 31, plus an unnamed 4-bit field over bits 11 to 14. Only MotorFeedbackTypeVariant at
 * bit 30 carries a predicate. That predicate is AlwaysFalse, so the field stays hidden whatever
 * its bit holds, while the other entries pass none. The bit-0 section is threaded by ref through
 * every later call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpMotorStatuswordFields : IRegisterFields
	{
		/// <summary>
		/// Returns a predicate that ignores its value and always yields false, so bit 30 gets the
		/// same answer whether it reads 0 or 1.
		/// </summary>
		private static Predicate<uint> AlwaysFalse()
		{
			return (uint value) => false;
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// The 4-bit null field takes bits 11 to 14, which puts AtTargetPosition at bit 15.
			// MotorConnected closes the word at bit 31 with no bits left over. For example, a
			// status word of 0x80000003 sets bits 0, 1 and 31, so Enabled, ReadyForCommand and
			// MotorConnected read On and every other field reads Off.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "Enabled",  0, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "ReadyForCommand",  1, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "MotorShutdownPresent",  2, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "MotorWarningPresent",  3, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "InRange",  4, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "CommandComplete",  5, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "Settled",  6, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "AtSpeed",  7, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "Homing",  8, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "HasHomed",  9, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "BrakeReleased",  10, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     null,  11, 4, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "AtTargetPosition",  15, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "FollowingConfigured",  16, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "ActivelyFollowing",  17, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "IsFollowed",  18, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "MoveCanceled",  19, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "ShutdownResetAck",  20, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "InHomeSensor",  21, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "AllMotionBlocked",  22, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "InPositiveLimitSwitch",  23, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "InNegativeLimitSwitch",  24, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "InPositiveSoftwareLimit",  25, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "InNegativeSoftwareLimit",  26, 1, state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "WriteParameterAck",  27, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "PositionCaptureSensorState",  28, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "MotorModelType",  29, 1, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                     "MotorFeedbackTypeVariant",  30, 1, AlwaysFalse(), state: FieldState.OnOff),

				IRegisterFields.CreateField       (ref currentSection,                     "MotorConnected",   31, 1, state: FieldState.OnOff),
			};
		}
	}
}
