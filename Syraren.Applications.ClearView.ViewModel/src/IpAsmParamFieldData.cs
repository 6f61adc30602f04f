/*
 * Represents one bit of a bit-field parameter as a checkbox row. It applies the same override and
 * access-level rules as IpAsmParamData, but takes edit permission from the field itself. The
 * constructor subscribes to access-level, field-value and optional override events. Dispose
 * removes all three.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Used by the display to show information about the IpAssemblyVM's children
    /// </summary>
    public class IpAsmParamFieldData : ObservableObject, IDisposable
    {
        private readonly IParamField? m_override;
        private readonly IParamField m_field;
        private readonly INodeAccessLevel m_access;
        private bool m_disposed;

        public IpAsmParamFieldData(IParamField paramFld, IParamField? overrideFld, INodeAccessLevel access)
        {
            m_override = overrideFld;
            m_access = access;
            m_field = paramFld;

            Label = paramFld.Key;
            // For example, a field whose LeastSignificantBit is 3 shows "Bit 3:".
            BitNumber = "Bit " + paramFld.LeastSignificantBit.ToString() + ":";

            m_access.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            // Raising Value on field changes keeps the checkbox in step with values that change
            // outside the UI.
            m_field.ValueChanged.AddHandler(Field_ValueChanged);

            if (m_override != null)
            {
                m_override.ValueChanged.AddHandler(Override_ValueChanged);
            }
        }

        #region Event handlers

        private void Node_AccessLevelChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("IsInTuneMode");
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("OverrideEnabled");
        }

        private void Override_ValueChanged(object? sender, EventArgs args)
        {
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("OverrideEnabled");
        }

        private void Field_ValueChanged(object? sender, EventArgs args)
        {
            OnPropertyChanged("Value");
        }

        #endregion

        public string Label { get; set; }

        /// <summary>
        /// Any non-zero field value reads as true; the setter only requests 1 or 0, and the
        /// displayed state follows when ValueChanged fires.
        /// </summary>
        public bool Value
        {
            get => m_field.Value != 0;
            set => m_field.ValueSetRequest(value ? 1u : 0u);
        }

        public string BitNumber { get; }

        public bool IsReadOnly => m_override == null;

        /// <summary>
        /// A value of 1 means the HUB is allowed to feed the data into the dynamic assembly
        /// </summary>
        public bool OverrideEnabled
        {
            // With no override field, or with ReadWrite access, the result is false. Tuning mode
            // needs an override value of 1. Any other level yields true.
            get
            {
                if (m_override == null)
                {
                    return false;
                }
                else if (m_access.Current == cliNodeAccessLevel.FULL)
                {
                    return false;
                }

                return !IsInTuneMode || (m_override.Value == 1);
            }
            set
            {
                m_override?.ValueSetRequest(value ? 1u : 0u);
            }
        }
        /// <summary>
        /// Whether the node is in tune mode
        /// </summary>
        public bool IsInTuneMode => m_access.Current == cliNodeAccessLevel.TUNE;
        /// <summary>
        /// Whether the UI is enabled for the IP address assembly parameter for viewing/overriding
        /// </summary>
        public bool IsEnabled => OverrideEnabled || (!IsInTuneMode && m_field.WriteAccess);

        #region IDisposable

        /// <summary>
        /// The guard makes repeated Dispose calls harmless and keeps each handler from being
        /// removed twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                m_access.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                m_field.ValueChanged.RemoveHandler(Field_ValueChanged);

                if (m_override != null)
                {
                    m_override.ValueChanged.RemoveHandler(Override_ValueChanged);
                }
            }

            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
