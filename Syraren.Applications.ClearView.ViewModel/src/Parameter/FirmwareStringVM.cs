/*
 * Builds a single read-only line that describes the device firmware, taken from three sources on
 * the node: the firmware name, the version parameter and the ROM checksum parameter, separated by
 * spaces. The line is put together once, in the constructor. Nothing is subscribed, Refresh does
 * nothing, and the events are never raised, only disposed. Members that have no meaning for fixed
 * text throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    public class FirmwareStringVM : ObservableObject, IParameterVM
    {
        private const string FW_VERSION_FALLBACK = "?.?.?";
        private const string ROM_SUM_FALLBACK = "0x0000";

        private static readonly IReadOnlyCollection<IFieldVM> EmptyFields = new List<IFieldVM>();

        private readonly string m_value;

        private bool m_disposed;
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_valueChanged = new WeakEvent<ValueChangedEventArgs<string>>();
        private readonly WeakEvent<EventArgs> m_writeAccessChanged = new WeakEvent<EventArgs>();
        internal FirmwareStringVM(INode node, IParamVMFactory paramVmFactory, string label = "Firmware")
        {
            Label = label;
            if (node is null)
            {
                // With no node the whole line is "N/A" rather than a partial line.
                m_value = "N/A";
            }
            else
            {
                StringBuilder value = new StringBuilder();

                value.Append(node.GetFirmwareNameString());
                value.Append(' ');
                // A missing version parameter and one of another type both fall back to "?.?.?",
                // so the line always has three parts. With neither the version nor the checksum
                // present it reads as the name followed by "?.?.? 0x0000".
                if (node.TryGetParamBase(sFndCLIWrapper.ParameterKeys.FirmwareVersion, out IParameterBase fwParam))
                {
                    if (fwParam is IFirmwareVersionParam fwVersionParam)
                    {
                        value.Append(fwVersionParam.Value);
                    }
                    else
                    {
                        value.Append(FW_VERSION_FALLBACK);
                    }
                }
                else
                {
                    value.Append(FW_VERSION_FALLBACK);
                }

                value.Append(' ');

                // The checksum text comes from a parameter view model made by the factory, so it
                // appears in that model's display format rather than as a raw number. When the
                // factory cannot find the parameter, "0x0000" is used instead.
                var (found, romSumParameter) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.RomSum, ParamNameFormat.DisplayLong);

                if (found)
                {
                    value.Append(romSumParameter.Value);
                }
                else
                {
                    value.Append(ROM_SUM_FALLBACK);
                }

                // The finished text is fixed for the object's lifetime, and Value returns it
                // unchanged on every call.
                m_value = value.ToString();
            }
        }

        #region IParameterVM Members 
        IWeakEvent<ValueChangedEventArgs<string>> IParameterVM.ValueChanged { get { return m_valueChanged; } }
        IWeakEvent<EventArgs> IParameterVM.WriteAccessChanged { get { return m_writeAccessChanged; } }
        public string Value { get { return m_value; } set { throw new NotImplementedException(); } } // For firmware version, this is an info / readonly field.
        public string Label { get; }
        public ParamViewMode ParamViewMode { get { return ParamViewMode.Application; } set { throw new NotImplementedException(); } }
        public bool CanModify { get { return false; } } // For firmware version, this is an info / readonly field.
        /// <summary>
        /// The format text names the layout of the composed value: the name, the dotted version,
        /// then the checksum.
        /// </summary>
        public string FormatString { get { return "FirmwareName Major.Minor.Build RomSum"; } set { throw new NotImplementedException(); } }
        public string Units { get { return string.Empty; } }
        public IReadOnlyCollection<IFieldVM> GetAllFields()
        {
            // One shared empty list is handed out, because this line has no sub-fields.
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
