/*
 * Field-level view model contract that extends IParameterVM with typed value access, validation,
 * bit position and state text. Its Value and FormatString redeclare the base members and hide
 * them.
 */
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public interface IFieldVM : IParameterVM
    {
        uint ValueUInt { get; set; }
        
        bool ValueBool { get; set; }

        string Value { get; set; }

        string FormatString { get; set; }
        
        string ValueValidate(string value);

        int LeastSignificantBit { get; }
        
        string State { get; }
        
        string LocationInfo { get; }
        
        bool Visible { get; }
    }
}
