/*
 * Lays out four 8-bit send queue error counters in one 32-bit word at offsets 0x0, 0x8, 0x10 and
 * 0x18. Each is shown with FieldState.OnOff, with no visibility predicate.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IpHubSendQueueInfoFields : IRegisterFields
	{
		public IReadOnlyList<FieldDefinition> GetFields()
		{
			return new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, "QueueOverrunErrorCount", 0x0, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "NullPktErrorCount", 0x8, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "TooManyArgsErrorCount", 0x10, 8, state: FieldState.OnOff),
				IRegisterFields.CreateField       (ref currentSection, "RemoveWhenEmptyErrorCount", 0x18, 8, state: FieldState.OnOff),
			};
		}
	}
}
