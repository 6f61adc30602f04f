/*
 * Names all 32 bits of a motor warning history register, one single-bit On/Off field per bit. Bits
 * 3, 4, 8, 26, 27, 30 and 31 are unnamed entries. Each entry carries ShowIfNonZero, so only
 * warnings whose history bit is set appear. Bits 16 to 25 each record a different reason a move
 * was cancelled. The bit-0 section is passed by ref through all later calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpMotorWarnHistoryFields : IRegisterFields
	{
		/// <summary>
		/// Creates the predicate anew on each call. With one-bit fields it passes only the value 1,
		/// so a cleared bit is hidden.
		/// </summary>
		private static Predicate<uint> ShowIfNonZero()
		{
			return (uint value) => value != 0;
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// The list holds exactly one entry per bit, 32 in all, which fits one BitVector32, so
			// a single chain suffices. For example, a history value of 0x00030000 sets bits 16 and
			// 17. MoveCancelledPosLimitSwitch and MoveCancelledNegLimitSwitch are then shown,
			// while the other 30 fields, the unnamed ones included, stay hidden. AcWiringError and
			// AcLoss sit at bits 28 and 29, the same positions the error history register uses for
			// its AC fields.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "TorqueSat",  0, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "VoltageSat",  1, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "Overspeed",   2, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                 3, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection, null,                 4, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "TempIsHigh",  5, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "RMSIsHigh",   6, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "BusVoltageLow", 7, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection, null,                 8, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "ClearViewHasFullAccess", 9, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "HubWarningPresent", 10, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "WriteParamError", 11, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "ReadParamError", 12, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MotorLinkErrorsDetected", 13, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MotorLinkTimeout", 14, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MotorIOConfigBad", 15, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledPosLimitSwitch", 16, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledNegLimitSwitch", 17, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledPosSoftLimit", 18, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledNegSoftLimit", 19, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledDisabled", 20, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledStopSensor", 21, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledFollowingAxisBlocked", 22, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledMotorLink", 23, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledStopAllMotion", 24, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "MoveCancelledEtherNetIPConnection", 25, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         26, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         27, 1, ShowIfNonZero(), FieldState.OnOff),

				IRegisterFields.CreateField(ref currentSection,        "AcWiringError",       28, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection,        "AcLoss",              29, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         30, 1, ShowIfNonZero(), FieldState.OnOff),
				IRegisterFields.CreateField(ref currentSection, null,                         31, 1, ShowIfNonZero(), FieldState.OnOff),
			};
		}
	}
}
