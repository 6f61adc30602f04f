/*
 * Builds field view models for a parameter field, either plain (FieldVM) or shadow
 * (FieldShadowVM), through one shared instance. The node-based overloads look the field up with
 * TryGetField and, when it is not found, return a ParamEmptyVM labelled with the given name or the
 * field key instead of null. The Try variants also report whether the lookup succeeded. When no
 * name is passed, the label defaults to the field's Key.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel.Field
{
    public class FieldVMFactory : IFieldVMFactory
    {
        /// <summary>
        /// Private so that the only instance is the one exposed by Instance.
        /// </summary>
        private FieldVMFactory()
        {

        }

        public static IFieldVMFactory Instance { get; } = new FieldVMFactory();

        /// <inheritdoc/>
        public IFieldVM Create(IParamField field, string fieldName = null)
        {
            fieldName = fieldName ?? field.Key;
            return new FieldVM(field, fieldName);
        }

        /// <inheritdoc/>
        public IFieldShadowVM CreateShadow(IParamField field, string fieldName = null)
        {
            fieldName = fieldName ?? field.Key;
            return new FieldShadowVM(field, fieldName);
        }

        /// <inheritdoc/>
        public IFieldVM Create(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string fieldName = null)
        {
            // A missing field still yields a usable view model, so callers need no null check; the
            // label falls back to fieldKey because there is no field to read a Key from.
            return node.TryGetField(key, fieldKey, out IParamField field) ? Create(field, fieldName) : new ParamEmptyVM(fieldName ?? fieldKey);
        }

        /// <inheritdoc/>
        public (bool success, IFieldVM fieldVM) TryCreate(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string fieldName = null)
        {
            return node.TryGetField(key, fieldKey, out IParamField field) ? (true, Create(field, fieldName)) : (false, new ParamEmptyVM(fieldName ?? fieldKey));
        }

        /// <inheritdoc/>
        public IFieldShadowVM CreateShadow(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string fieldName = null)
        {
            // ParamEmptyVM is returned here as IFieldShadowVM, so it has to implement that
            // interface as well as IFieldVM.
            return node.TryGetField(key, fieldKey, out IParamField field) ? CreateShadow(field, fieldName) : new ParamEmptyVM(fieldName ?? fieldKey);
        }

        /// <inheritdoc/>
        public (bool success, IFieldShadowVM fieldVM) TryCreateShadow(INode node, sFndCLIWrapper.ParameterKeys key, string fieldKey, string fieldName = null)
        {
            return node.TryGetField(key, fieldKey, out IParamField field) ? (true, CreateShadow(field, fieldName)) : (false, new ParamEmptyVM(fieldName ?? fieldKey));
        }
    }
}
