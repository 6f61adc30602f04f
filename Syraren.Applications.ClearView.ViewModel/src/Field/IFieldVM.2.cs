/*
 * Field view model over a parameter. It exposes the value as text, as an unsigned integer or as a
 * boolean, along with its width, least significant bit, state and visibility.
 */
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel.Field {
	public interface IFieldVM : IParameterVM {
		
		uint ValueUInt { get; set; }

		bool ValueBool { get; set; }

		string Value { get; set; }

		string FormatString { get; set; }

		string ValueValidate(string value);

		int Width { get; }

		int LeastSignificantBit { get; }

		string State { get; }

		string LocationInfo { get; }
        
		bool Visible { get; }

	}
}
