/*
 * Shows a bit-field parameter as a single hex string of its raw bytes and exposes its individual
 * bit fields as field view-models. Hex edits are parsed into bytes and sent straight to the
 * parameter. The display refreshes when the parameter reports a change, and write access is
 * followed through its event. Members that have no meaning here, such as units, streaming, maximum
 * value and drive value, return fixed values or throw. After Dispose, CanModify is false, and
 * edits and access to the write-access event are refused.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    ///     Combines an <see cref="IParameter{T}" /> with a <see cref="BitFieldParamVM{T}" />.
    ///     This class is generally agnostic to the data structure of the parameter's value
    ///     and simply displays it's raw value. It is enhanced with a knowledge of its
    ///     <see cref="IParameter{T}" />'s bit fields (including the unnamed bits).
    /// </summary>
    internal class NodeBitFieldParamVM : ObservableObject, IParameterVM
    {
        #region Reference Fields

        /// <summary>
        /// Shared with subclasses; the parameter is not owned here and is not disposed.
        /// </summary>
        protected readonly INodeBitFieldParam m_parameter;

        #endregion Reference Fields

        #region Common Fields

        private readonly string m_formatString;
        private ParamViewMode m_paramViewMode;

        #endregion Common Fields

        private bool m_disposed;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();

        public NodeBitFieldParamVM(INodeBitFieldParam parameter, string name)
        {
            m_parameter = parameter;

            // The parameter needs a specific name
           Label = name;

            // A zero pattern sized to the parameter, with two hex digits per byte; for example, a
            // Size of 2 gives 0x0000.
            m_formatString = $"0x{new string('0', (int)m_parameter.Size * 2)}";
            // Stored only; nothing here reads the mode to change what is shown.
            m_paramViewMode = ParamViewMode.Application;

            // Subscribe to parameter events
            m_parameter.ValueChanged.AddHandler(Param_ValueChanged);
            // Both handlers are removed again in Dispose.
            m_parameter.WriteAccessChanged.AddHandler(Param_WriteAccessChanged);
        }

        #region IParameterVM Explicit Implementations

        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged => m_valueChanged;

        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged 
        {
            get
            {
                // After Dispose, the parameter's event is no longer handed out.
                if (m_disposed)
                {
                    throw new ObjectDisposedException($"{nameof(NodeBitFieldParamVM)}");
                }
                return m_parameter.WriteAccessChanged;
            }
        }

        #endregion IParameterVM Explicit Implementations

        #region Value

        public virtual string Value
        {
            // Read from the parameter buffer on every get; nothing is cached.
            get { return HexHelper.BufferToString(m_parameter.ValueRaw, true, "0x"); }
            set
            {
                try
                {
                    // Being disposed is handled like bad hex, because the exception is caught
                    // below.
                    if (m_disposed)
                    {
                        throw new ObjectDisposedException($"{nameof(NodeBitFieldParamVM)}");
                    }
                    m_parameter.ValueSetRequest(HexHelper.HexToByteArray(value));
                }
                catch
                {
                    // Any failure, including unparsable hex, only raises a Value notification, so
                    // the view re-reads the unchanged buffer text.
                    OnPropertyChanged("Value");
                }
            }
        }

        #endregion Value

        #region Name

        /// <summary>
        /// The display name of this parameter.
        /// </summary>
        public string Label { get; }

        #endregion Name

        #region Param View Mode (IParameterVM)

        public ParamViewMode ParamViewMode
        {
            get { return m_paramViewMode; }
            set
            {
                // Raises PropertyChanged when the mode changes, but Value and Units do not depend
                // on it.
                SetProperty(ref m_paramViewMode, value);
            }
        }

        #endregion Param View Mode (IParameterVM)

        #region CanWrite (IParameterVM)

        public bool CanModify => !m_disposed && m_parameter.WriteAccess;

        #endregion CanWrite (IParameterVM)

        #region FormatString (IParameterVM)

        /// <summary>
        /// Gets this parameter's format string. Setting it is not supported.
        /// </summary>
        public string FormatString
        {
            get { return m_formatString; }
            // Always throws, because the format is fixed by the parameter size.
            set { throw new InvalidOperationException($"Cannot set {nameof(FormatString)} for a {nameof(NodeBitFieldParamVM)}."); }
        }

        #endregion FormatString (IParameterVM)

        #region Units (IParameterVM)

        /// <summary>
        /// Always empty, so no units appear.
        /// </summary>
        public string Units => string.Empty;

        #endregion Units (IParameterVM)

        #region Parameter Events

        private void Param_ValueChanged(object sender, EventArgs e)
        {
            // The event is raised with the parameter's sender and the freshly read hex text.
            OnPropertyChanged("Value");
            m_valueChanged.Invoke(sender, new ValueChangedEventArgs<string>(Value));
        }

        private void Param_WriteAccessChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("CanModify");
        }

        #endregion Parameter Events

        #region IParameterVM.GetAllFields Implementation

        /// <inheritdoc />
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            // Each call creates new field view-models through the factory; none are cached here.
            var allBitFields = m_parameter.GetAllFields();

            // Create a series of FieldVMs (even the unnamed ones) that wrap the bitfields of this parameter
            var factory = FieldVMFactory.Instance;
            var fields = new List<IFieldVM>();
            foreach (var field in allBitFields)
            {
                fields.Add(factory.Create(field));
            }

            return (IReadOnlyCollection<IFieldVM>)fields;
        }

        #endregion IParameterVM.GetAllFields Implementation

        #region MaxValue

        /// <summary>
        /// Always throws NotSupportedException, so callers must not read it for this type.
        /// </summary>
        public string MaxValue => throw new NotSupportedException();

        #endregion MaxValue

        #region Refresh (IParameterVM)

        /// <summary>
        /// Forces a read of the parameter now.
        /// </summary>
        public void Refresh()
        {
            m_parameter.Refresh();
        }

        #endregion Refresh (IParameterVM)

        #region IsStreaming

        /// <summary>
        /// A fixed value: this type never reports streaming.
        /// </summary>
        public bool IsStreaming => false;

        #endregion IsStreaming

        #region ParentLabel

        /// <summary>
        /// A fixed placeholder rather than a parent description.
        /// </summary>
        public string ParentLabel => "N/A";

        #endregion ParentLabel

        #region IDisposable Implementation

        protected virtual void Dispose(bool disposing)
        {
            // Runs once. Afterwards CanModify returns false, and Value writes and the explicit
            // WriteAccessChanged are refused.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe to whatever events that we subscribed to
                    m_parameter.ValueChanged.RemoveHandler(Param_ValueChanged);
                    m_parameter.WriteAccessChanged.RemoveHandler(Param_WriteAccessChanged);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Implementation

        #region IParameterVM Properties Not Currently Implemented

        /// <inheritdoc />
        /// <remarks>
        /// Bit Field Params are always read in the Drive,
        /// so DriveValue should never be called
        /// </remarks>
        public string DriveValue => throw new NotSupportedException();

        /// <inheritdoc />
        /// <remarks>
        /// Set always sets both the RawValue and Value, and
        /// get always gets both the RawValue and Value.
        /// </remarks>
        public string ValueRaw 
        { 
            // Both accessors always throw; the hex text is served by Value instead.
            get => throw new NotSupportedException(); 
            set => throw new NotSupportedException(); 
        }

        #endregion
    }
}
