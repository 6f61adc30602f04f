/*
 * Describes a 72-bit block of hub communication error counters as nine 8-bit fields. Each field is
 * shown with FieldState.BitValue and hidden while zero through the ShowIfNonZero predicate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpHubCommunicationErrorFields : IRegisterFields
	{
		/// <summary>
		/// Returns a fresh predicate that is true for any non-zero field value, so a counter of 0
		/// stays hidden and any count from 1 to 255 is shown.
		/// </summary>
		private static Predicate<uint> ShowIfNonZero()
		{
			return (uint value) => value != 0;
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// A BitVector32 spans 32 bits, so the section chain restarts with CreateInitialField
			// at offsets 0x20 and 0x40. Four 8-bit counters fill each 32-bit word, and the last
			// word holds only MiscErrorRegister.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "StartupErrorCount", 0x0, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "LostConnectionErrorCount", 0x8, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "PacketIntegrityErrorCount", 0x10, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "LostStreamingPacket", 0x18, 8, ShowIfNonZero(), FieldState.BitValue),

				IRegisterFields.CreateInitialField(out currentSection, "BadResponseErrorCount", 0x20, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "ConnectionTimeoutErrorCount", 0x28, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "BadStreamingDataErrorCount", 0x30, 8, ShowIfNonZero(), FieldState.BitValue),
				IRegisterFields.CreateField       (ref currentSection, "TxBufferFullErrorCount", 0x38, 8, ShowIfNonZero(), FieldState.BitValue),

				IRegisterFields.CreateInitialField(out currentSection, "MiscErrorRegister", 0x40, 8, ShowIfNonZero(), FieldState.BitValue),
			};
		}
	}
}
