/*
 * Stands in, through the field and shadow parameter interfaces, for a parameter that has no value
 * to show. Value, State and LocationInfo all read N/A, the label is the name passed in,
 * modification is refused and the numeric metadata holds zero, empty or negative markers. Setters
 * only raise PropertyChanged, so a binding that writes to it sees its edit replaced by the fixed
 * value. The two weak events exist to satisfy the interfaces; no member here invokes them, and
 * they are released on dispose.
 */
#nullable enable

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Represents a parameter that does not have a valid, displayable value.
    /// </summary>
    internal class ParamEmptyVM : ObservableObject, IFieldShadowVM, IParamShadowVM
    {
        /// <summary>
        /// Shared display text for Value, State and LocationInfo.
        /// </summary>
        private const string EMPTY_VALUE = "N/A";

        private readonly uint m_valueUInt;
        private readonly string m_value;
        private readonly ParamViewModeEnum m_paramViewMode;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<System.EventArgs> m_writeAccessChanged = new WeakEvent<System.EventArgs>();


        /// <summary>
        /// The name is kept as the label unchanged, with no units appended.
        /// </summary>
        public ParamEmptyVM(string paramName)
        {
            this.m_value = EMPTY_VALUE;
            this.Label = paramName;
            this.m_paramViewMode = ParamViewModeEnum.Application;
            this.m_valueUInt = 0x00;
            this.FormatString = null;
            this.State = EMPTY_VALUE;
            this.LocationInfo = EMPTY_VALUE;
        }

        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => this.m_valueChanged;

        public string Value
        {
            get => this.m_value;

            // The assigned value is discarded; raising the notification makes a bound control
            // reread N/A.
            set => this.OnPropertyChanged(nameof(this.Value));
        }

        public string Label { get; }

        /// <summary>
        /// Zero cast to the enum, marking no group.
        /// </summary>
        public sFndCLIWrapper.ParamGroups ParamGroup => 0;

        public string State { get; }

        public string LocationInfo { get; }

        IWeakEvent<System.EventArgs> IParameterVM.WriteAccessChanged => this.m_writeAccessChanged;

        public ParamViewModeEnum ParamViewMode
        {
            get => this.m_paramViewMode;
            set => this.OnPropertyChanged(nameof(this.ParamViewMode));
        }


        /// <summary>
        /// Always false, so bound edit controls stay read-only.
        /// </summary>
        public bool CanModify => false;

        public sFndCLIWrapper.cliNodeAccessLevel AccessLevel => 0;

        public bool NonVolatile => false;

        public string? FormatString { get; set; } = null;

        public uint ValueUInt
        {
            get => this.m_valueUInt;
            set => this.OnPropertyChanged(nameof(this.ValueUInt));
        }

        public bool ValueBool
        {
            get => false;

            set => this.OnPropertyChanged(nameof(this.ValueBool));
        }

        public string Units => string.Empty;

        /// <summary>
        /// Not Supported
        /// </summary>
        public IReadOnlyCollection<IFieldVM> GetAllFields() => new List<IFieldVM>();

        /// <summary>
        /// 0xffff marks that there is no drive parameter index.
        /// </summary>
        public ushort DriveParamIndex => 0xffff;

        public sFndCLIWrapper.ParameterKeys ParameterKey => 0;

        public string Key => string.Empty;

        /// <summary>
        /// Width and LeastSignificantBit of -1 mark that no bit field applies.
        /// </summary>
        public int Width => -1;

        public int LeastSignificantBit => -1;

        public bool Visible => false;

        /// <summary>
        /// Not Supported
        /// </summary>
        public void CommitValue()
        {
        }


        /// <summary>
        /// Returns the input unchanged, since there is no parameter to check it against.
        /// </summary>
        public string ValueValidate(string value)
        {
            return value;
        }

        public string MaxValue => string.Empty;


        #region IDisposable Support
        // This code added to correctly implement the disposable pattern.
        protected override void Dispose(bool disposing)
        {
            // Both weak events are owned here and are disposed only on the managed path.
            base.Dispose(disposing);
            if (disposing)
            {
                this.m_valueChanged.Dispose();
                this.m_writeAccessChanged.Dispose();
            }
        }
        #endregion
    }
}
