/*
 * Builds one On/Off bit field per I/O point for a run of points whose labels start at a given
 * number.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
	internal class IoPointFields : IRegisterFields
	{
		private readonly int m_start;
		private readonly int m_length;

		public IoPointFields(int start, int length)
		{
			m_start = start;
			m_length = length;
		}

		public IReadOnlyList<FieldDefinition> GetFields()
		{
			var fields = new List<FieldDefinition>
			{
				IRegisterFields.CreateInitialField(out BitVector32.Section currentSection, $"I/O {m_start}", 0, 1, state: FieldState.OnOff)
			};

			// Bit i is labelled I/O start+i, so start 8 and length 4 give I/O 8 to I/O 11 in bits
			// 0 to 3. A length of 0 or 1 yields only the bit-0 field.
			for (int i = 1; i < m_length; i++)
			{
				fields.Add(IRegisterFields.CreateField(ref currentSection, $"I/O {m_start + i}", i, 1, state: FieldState.OnOff));
			}

			return fields;
		}
	}
}
