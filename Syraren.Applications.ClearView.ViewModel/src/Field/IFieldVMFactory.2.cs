/*
 * Builds field view models, in plain or shadow form. Each can be built either straight from a
 * parameter field or by looking it up from a node, a parameter key and a field key. The lookup
 * overloads come in two shapes: Create and CreateShadow return a nullable result, while TryCreate
 * and TryCreateShadow return a success flag with the view model.
 */
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Field {
    public interface IFieldVMFactory {
        // Direct creation methods
        public IFieldVM Create(IParamField field, string? fieldName = null);

        // Shadow creation methods
        public IFieldShadowVM CreateShadow(IParamField field, string? fieldName = null);


        // TryCreate wrapper methods

        public IFieldVM? Create([NotNullWhen(true)] INode? node, ParameterKeys key,
            string fieldKey, string? fieldName = null);

        /// <summary>
        /// Returns a tuple instead of a nullable result, so check successful before using
        /// viewModel.
        /// </summary>
        public (bool successful, IFieldVM viewModel)
            TryCreate(INode? node, ParameterKeys key,
            string fieldKey, string? fieldName = null);

        public IFieldShadowVM? CreateShadow([NotNullWhen(true)] INode? node,
            ParameterKeys key, string fieldKey, string? fieldName = null);

        public (bool successful, IFieldShadowVM viewModel)
            TryCreateShadow(INode? node, ParameterKeys key,
            string fieldKey, string? fieldName = null);
    }
}
