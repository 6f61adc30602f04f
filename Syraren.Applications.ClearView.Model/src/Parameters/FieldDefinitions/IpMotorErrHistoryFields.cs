/*
 * Names all 32 bits of a motor error history register, one single-bit On/Off field per bit. Bits
 * 3, 13, 18, 19, 23 to 27, 30 and 31 are unnamed entries. Every field, named or not, carries the
 * ShowIfNonZero predicate, so only bits that are set get shown. The bit-0 section is created once
 * and then passed by ref through all 31 later calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpMotorErrHistoryFields : IRegisterFields
	{
		/// <summary>
		/// Builds a new predicate on each call. A one-bit field reads only 0 or 1, so the field
		/// appears exactly when its history bit is set.
		/// </summary>
		private static Predicate<uint> ShowIfNonZero()
		{
			return (uint value) => value != 0;
		}

		/// <summary>
		/// Returns a new list on each call, so changes made by one caller to the fields it received
		/// do not reach the next caller's list.
		/// </summary>
		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// All 32 entries fit one BitVector32, so no second chain is needed, and the null-named
			// entries keep the list at one entry per bit. For example, a history value of
			// 0x00008400 sets bits 10 and 15. RMSOverload and BusVoltageTooLow then pass
			// ShowIfNonZero and are shown, while the other 30 fields, the unnamed ones included,
			// read 0 and stay hidden.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "UnitRequiresRepair",  0, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "FwProblemNeedsReset",  1, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "FwProblemNeedsClear",  2, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                          3, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "StartupIssue",         4, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "ConfigLoadRequired",   5, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "EncoderNoise",         6, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "RASChangeRejected",    7, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "SpeedTooHighForRAS",   8, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "PhaseOverload",        9, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "RMSOverload",         10, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "TrackingError",       11, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "EscKeyPressed",       12, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         13, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "TempTooHigh",         14, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "BusVoltageTooLow",    15, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "BusVoltageTooHigh",   16, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "BusCurrentTooHigh",   17, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         18, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         19, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "OverspeedTimeout",    20, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MotorResetUnexpectedly", 21, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "NoSyncPulseError",    22, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         23, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection, null,                         24, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         25, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         26, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         27, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "ACWiringError",       28, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "ACLoss",              29, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         30, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         31, 1, ShowIfNonZero(), FieldState.OnOff),
			};
		}
	}
}
