/*
 * Lays out three 8-bit serial error counters (overflow, frame and parity) in bits 0 to 23. Each is
 * shown with FieldState.BitValue only while it is non-zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpHubSerialErrorFields : IRegisterFields
	{
		/// <summary>
		/// A counter holding 0 makes this predicate return false, so the field is hidden; a count
		/// of 3 returns true and the field is shown.
		/// </summary>
		private static Predicate<uint> ShowIfNonZero()
		{
			return (uint value) => value != 0;
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "OverflowErrorCount", 0x0, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "FrameErrorCount", 8, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "ParityErrorCount", 0x10, 8, ShowIfNonZero(), FieldState.BitValue),
			};
		}
	}
}
