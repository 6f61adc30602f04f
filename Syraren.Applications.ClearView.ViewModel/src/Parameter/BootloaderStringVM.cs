/*
 * Shows the bootloader version as a read-only text parameter. The text is settled once, in the
 * constructor, from the node's bootloader info parameter and is never worked out again. Refresh
 * therefore does nothing, and the two events exist only to meet the interface: they are never
 * raised, only disposed. Setters and the members that have no meaning for fixed text throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    public class BootloaderStringVM : ObservableObject, IParameterVM
    {
        private const string BOOT_VERSION_FALLBACK = "?.?.?";

        private static readonly IReadOnlyCollection<IFieldVM> EmptyFields = new List<IFieldVM>();

        private readonly string m_value;

        private bool m_disposed;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();

        internal BootloaderStringVM(INode node, string label)
        {
            Label = label;
            // No node gives "N/A". A node without the bootloader info parameter, or whose
            // parameter is not a firmware version parameter, gives the "?.?.?" fallback instead.
            if (node is null)
            {
                m_value = "N/A";
            }
            else
            {
                if (node.TryGetParamBase(sFndCLIWrapper.ParameterKeys.BldrVersionString, out IParameterBase fwParam)
                    && fwParam is IFirmwareVersionParam fwVersionParam)
                {
                    // The parameter's text is copied once and not tracked, so a later change on
                    // the device shows only in a new instance.
                    m_value = fwVersionParam.Value;
                }
                else
                {
                    m_value = BOOT_VERSION_FALLBACK;
                }
            }
        }

        #region IParameterVM Members 
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged { get { return m_valueChanged; } }
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged { get { return m_writeAccessChanged; } }
        public string Value { get { return m_value; } set { throw new NotImplementedException(); } } // For bootloader version, this is an info / readonly field.
        public string Label { get; }
        public ParamViewMode ParamViewMode { get { return ParamViewMode.Application; } set { throw new NotImplementedException(); } }
        public bool CanModify { get { return false; } } // For bootloader version, this is an info / readonly field.
        /// <summary>
        /// This format text describes the full firmware line, while the value here is only the
        /// bootloader parameter's own text.
        /// </summary>
        public string FormatString { get { return "FirmwareName Major.Minor.Build RomSum"; } set { throw new NotImplementedException(); } }
        public string Units { get { return string.Empty; } }
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            // One shared empty list is handed out, so no list is created per call.
            return EmptyFields;
        }
        public string MaxValue => throw new NotImplementedException();

        public void Refresh()
        {
        }


        /// <summary>
        /// Clears any WeakEvents held and indicates the object has been disposed. 
        /// </summary>
        /// <param name="disposing">
        /// Whether this was called from Dispose() or the Deconstructor
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the events. The flag then makes any further calls
            // do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_valueChanged.Dispose();
                    m_writeAccessChanged.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Disposes the instance, so that WeakEvents are unregistered.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(disposing As Boolean)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion


        #region IStreamable Members
        public bool IsStreaming => false;
        #endregion


        #region ISearch Members
        public string ParentLabel => "N/A";
        #endregion


        #region IDisplayableVM Members
        public string ValueRaw
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public string DriveValue => throw new NotImplementedException();


        #endregion
    }
}
