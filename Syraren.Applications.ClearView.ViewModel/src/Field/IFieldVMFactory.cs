/*
 * Creates field view models, plain or shadow, either from an existing IParamField or from a node,
 * a parameter key and a field key. The Try variants return a tuple whose bool reports whether
 * creation succeeded. Every overload takes an optional fieldName that defaults to null.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using ValueTuple = System.ValueTuple;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public interface IFieldVMFactory
    {
        IFieldVM Create(IParamField field, string? fieldName = null);
        IFieldShadowVM CreateShadow(IParamField field, string? fieldName = null);
        IFieldVM Create(INode node, ParameterKeys key, string fieldKey, string? fieldName = null);
        ValueTuple<bool, IFieldVM> TryCreate(INode node, ParameterKeys key, string fieldKey, string? fieldName = null);
        IFieldShadowVM CreateShadow(INode node, ParameterKeys key, string fieldKey, string? fieldName = null);
        ValueTuple<bool, IFieldShadowVM> TryCreateShadow(INode node, ParameterKeys key, string fieldKey, string? fieldName = null);
    }
}
