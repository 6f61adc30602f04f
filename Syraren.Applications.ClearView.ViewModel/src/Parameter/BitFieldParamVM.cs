/*
 * Wraps a bit-field parameter for the UI, passing its string value through unchanged and turning
 * its value and write-access events into property notifications. Edits from the UI go straight to
 * the parameter's ValueSetRequest. If that throws, a Value notification makes bindings reread the
 * stored value. Its fields are exposed on demand as new FieldVM objects built by FieldVMFactory.
 * The handlers attached in the constructor are removed again in Dispose.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    internal class BitFieldParamVM : ObservableObject, IParameterVM
    {
        private readonly IBitFieldParam m_parameter;
        private readonly string m_name;
        private readonly string m_formatString;
        private ParamViewModeEnum m_paramViewMode;

        public BitFieldParamVM(IBitFieldParam parameter, string name)
        {
            this.m_parameter = parameter;
            this.m_name = name;
            // Two zeros per unit of Size after "0x"; for example, Size 4 gives "0x00000000".
            this.m_formatString = "0x" + new string('0', (int) this.m_parameter.Size * 2);
            this.m_paramViewMode = ParamViewModeEnum.Application;

            // Attach callback methods.
            this.m_parameter.ValueChanged.AddHandler(this.ParamValueChanged);
            this.m_parameter.WriteAccessChanged.AddHandler(this.ParamWriteAccessChanged);
        }

        #region IParameterVM

        /// <inheritdoc/>
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => this.m_parameter.ValueChanged;

        /// <inheritdoc/>
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged => this.m_parameter.WriteAccessChanged;

        #endregion

        /// <inheritdoc/>
        public string Value
        {
            get
            {
                return this.m_parameter.Value;
            }
            set
            {
                // Setting the Value notifies us that the UI value box was edited.
                try
                {
                    // Any exception from the parameter is swallowed; nothing is stored here, and
                    // raising Value makes a bound text box show the parameter's current value
                    // instead of the rejected text.
                    this.m_parameter.ValueSetRequest(value);
                }
                catch
                {
                    // Revert to existing UI value since the XAML-based value is potentially invalid.
                    this.OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <inheritdoc/>
        public string Label
        {
            get { return this.m_name; }
        }

        /// <inheritdoc/>
        public sFndCLIWrapper.ParamGroups ParamGroup => this.m_parameter.ParamGroup;

        /// <inheritdoc/>
        public ParamViewModeEnum ParamViewMode
        {
            get { return this.m_paramViewMode; }
            set
            {
                this.SetProperty(ref this.m_paramViewMode, value);
            }
        }

        /// <inheritdoc/>
        public bool CanModify => this.m_parameter.WriteAccess;

        /// <inheritdoc/>
        public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => this.m_parameter.AccessLevel;

        /// <inheritdoc/>
        public bool NonVolatile => this.m_parameter.NonVolatile;

        /// <inheritdoc/>
        public string FormatString
        {
            get
            {
                return this.m_formatString;
            }
            set
            {
                // The format is fixed at construction from Size, so assigning it throws.
                throw new System.InvalidOperationException();
            }
        }

        /// <inheritdoc/>
        public string Units => string.Empty;

        private void ParamValueChanged(object sender, EventArgs e)
        {
            // Value is not cached in this class, so a notification is enough: the getter reads the
            // parameter again.
            this.OnPropertyChanged(nameof(this.Value));
        }

        private void ParamWriteAccessChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.CanModify));
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            // Each call builds new FieldVM objects, and each of them attaches handlers to its
            // field in its constructor; this class keeps no reference to them and never disposes
            // them.
            IReadOnlyCollection<IParamField> paramFields = this.m_parameter.GetAllFields();
            IFieldVMFactory factory = FieldVMFactory.Instance;
            IList<IFieldVM> output = new List<IFieldVM>();

            foreach (IParamField field in paramFields)
            {
                output.Add(factory.Create(field));
            }

            // The cast succeeds because List implements IReadOnlyCollection.
            return (IReadOnlyCollection<IFieldVM>) output;
        }

        /// <inheritdoc/>
        public ushort DriveParamIndex => this.m_parameter.DriveParamIndex();

        /// <inheritdoc/>
        public sFndCLIWrapper.ParameterKeys ParameterKey => this.m_parameter.ParameterKey;

        /// <inheritdoc/>
        public string Key => this.m_parameter.Key;

        /// <inheritdoc/>
        public string ValueValidate(string value)
        {
            // No validation is done here; the input is returned unchanged.
            return value;
        }

        /// <inheritdoc/>
        public string MaxValue => throw new NotImplementedException();

        /// <summary>
        /// Removes the handlers added in the constructor, so the parameter's events no longer call
        /// into this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Clean up events.
                this.m_parameter.ValueChanged.RemoveHandler(this.ParamValueChanged);
                this.m_parameter.WriteAccessChanged.RemoveHandler(this.ParamWriteAccessChanged);
            }
        }
    }
}
