/*
 * Builds view models for register bit fields through one shared instance. It makes either a
 * FieldVM that shows and writes the live value, or a FieldShadowVM that holds edits until they are
 * committed. The node overloads look up the field by parameter key and field key. When the field
 * is missing they return a ParamEmptyVM labelled with the given name, or else the field key, so
 * callers always get an object. The Try variants return that same object together with a flag that
 * says whether the field was found.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public class FieldVMFactory : IFieldVMFactory
    {
        private FieldVMFactory() { }

        public IFieldVM Create(IParamField field, string? fieldName = null)
        {
            // If no FieldName was specified, use the field's enum key name as is
            fieldName ??= field.Key;

            // With no name given, the label is the field's key exactly as it is.
            return new FieldVM(field, fieldName);
        }

        public IFieldShadowVM CreateShadow(IParamField field, string? fieldName = null)
        {
            // If no FieldName was specified, use the field's enum key name as is
            fieldName ??= field.Key;

            return new FieldShadowVM(field, fieldName);
        }

        public IFieldVM Create(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string? fieldName = null)
        {
            if (node.TryGetField(key, fieldKey, out IParamField param))
            {
                return Create(param, fieldName);
            }
            else
            {
                // The placeholder takes the caller's display name when one is given; otherwise it
                // shows the raw field key.
                return new ParamEmptyVM(fieldName ?? fieldKey);
            }
        }

        /// <summary>
        /// The constructor is private, so this property holds the only instance.
        /// </summary>
        public static IFieldVMFactory Instance { get; } = new FieldVMFactory();

        public (bool, IFieldVM) TryCreate(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string? fieldName = null)
        {
            if (node.TryGetField(key, fieldKey, out IParamField param))
            {
                return (true, Create(param, fieldName));
            }

            return (false, new ParamEmptyVM(fieldName ?? fieldKey));
        }

        public IFieldShadowVM CreateShadow(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string? fieldName = null)
        {
            if (node.TryGetField(key, fieldKey, out IParamField param))
            {
                return CreateShadow(param, fieldName);
            }

            return new ParamEmptyVM(fieldName ?? fieldKey);
        }

        public (bool, IFieldShadowVM) TryCreateShadow(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string? fieldName = null)
        {
            if (node.TryGetField(key, fieldKey, out IParamField param))
            {
                return (true, CreateShadow(param, fieldName));
            }

            // ParamEmptyVM is returned here as an IFieldShadowVM, so a caller that commits on a
            // missing field is working with the placeholder.
            return (false, new ParamEmptyVM(fieldName ?? fieldKey));
        }
    }
}
