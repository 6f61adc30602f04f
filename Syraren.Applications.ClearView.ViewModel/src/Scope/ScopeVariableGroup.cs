/*
 * Scope variable groups, numbered from Standard at 0 to Firmware2R0 at 4.
 */
namespace Syraren.Applications.ClearView.ViewModel.Scope;

public enum ScopeVariableGroup
{
    Standard,
    Expert,
    Internal,
    Firmware1R0,
    Firmware2R0
}
