/*
 * Lays out eight 8-bit receive queue error counters over 64 bits. Low-queue counters sit at
 * offsets 0x0 to 0x18 and high-queue counters at 0x20 to 0x38, all shown with FieldState.OnOff and
 * no visibility predicate.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpHubRecvQueueInfoFields : IRegisterFields
	{
		public IReadOnlyList<FieldDefinition> GetFields()
		{
			// Each 32-bit half gets its own section chain. CreateInitialField starts one at 0x0
			// and again at 0x20, and the three fields after each start take that section by ref.
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "LowRemoveWhenEmptyErrorCount", 0x0,  8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                       "LowTooManyArgsErrorCount",     0x8,  8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                       "LowQueueOverrunErrorCount",    0x10, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                       "LowStrayResponse",             0x18, 8, state: FieldState.OnOff),

				IRegisterFields.CreateInitialField(out currentSection,                       "HighRemoveWhenEmptyErrorCount", 0x20, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                       "HighTooManyArgsErrorCount",     0x28, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                       "HighQueueOverrunErrorCount",    0x30, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection,                       "HighStrayResponse",             0x38, 8, state: FieldState.OnOff),
			};
		}
	}
}
