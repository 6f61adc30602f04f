/*
 * Lays out five 8-bit packet error counters at offsets 0x0 to 0x20. Each is shown with
 * FieldState.BitValue only while ShowIfNonZero reports a non-zero value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpHubPacketInfoFields : IRegisterFields
	{
		private static Predicate<uint> ShowIfNonZero()
		{
			return (uint value) => value != 0;
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// SequenceErrorCount at 0x20 lies past the first 32 bits, so it opens a new section
			// chain rather than extending the one started at 0x0.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "OverflowErrorCount", 0x0, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "StrayErrorCount", 0x8, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "ChecksumErrorCount", 0x10, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "FragErrorCount", 0x18, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateInitialField(out currentSection, "SequenceErrorCount", 0x20, 8, ShowIfNonZero(), FieldState.BitValue),
			};
		}
	}
}
