/*
 * Wraps one parameter view model as a display row and works out whether the row can be edited or
 * overridden. That depends on the node's access level and an optional override field. The private
 * constructor builds the label and subscribes to access-level changes. The public constructors
 * then attach either one override field or a list of visible child bit fields wrapped as
 * IpAsmParamFieldData. Event handlers re-raise the derived flags, and Dispose removes every
 * subscription and disposes the children.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Used by the display to show information about the IpAssemblyVM
    /// </summary>
    public class IpAsmParamData : ObservableObject, IDisposable
    {
        private readonly IParamField? m_override;
        private readonly INodeAccessLevel m_access;
        private bool m_disposed;

        private IpAsmParamData(IParameterVM param, string? label, INodeAccessLevel access)
        {
            // Units are appended only when an explicit label is given and the units are non-empty.
            // For example, label "Speed" with units "RPM" becomes "Speed (RPM)". A null label uses
            // param.Label unchanged.
            Label = label ?? param.Label;

            if ((label != null) && (param.Units != ""))
            {
                Label += $" ({param.Units})";
            }

            Parameter = param;
            m_access = access;
            m_override = null;

            // This subscription is removed in Dispose; the override and child-field subscriptions
            // are removed there as well.
            m_access.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
        }

        /// <summary>
        /// This overload leaves Fields null, which is why Dispose checks Fields before iterating
        /// it.
        /// </summary>
        public IpAsmParamData(IParameterVM param, string? label, INodeAccessLevel access, IParamField? overrideFld = null) : this(param, label, access)
        {
            m_override = overrideFld;

            if (m_override != null)
            {
                m_override.ValueChanged.AddHandler(Override_ValueChanged);
            }
        }

        public IpAsmParamData(IParameterVM param, string? label, INodeAccessLevel access, IList<(IParamField field, IParamField? childOverride)> fields) : this(param, label, access)
        {
            Fields = new List<IpAsmParamFieldData>();

            foreach (var item in fields)
            {
                var (field, childOverride) = item;

                // Fields that are not visible get no row and no event subscriptions.
                if (field.Visible)
                {
                    Fields.Add(new IpAsmParamFieldData(field, childOverride, access));
                }
            }
        }

        #region Event handlers

        /// <summary>
        /// IsInTuneMode, IsEnabled and OverrideEnabled all read m_access.Current, so bindings must
        /// re-query all three.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("IsInTuneMode");
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("OverrideEnabled");
        }

        private void Override_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("OverrideEnabled");
        }

        #endregion

        public IParameterVM Parameter { get; internal set; }
        public string Label { get; set; }
        public IList<IpAsmParamFieldData> Fields { get; }

        /// <summary>
        /// A value of 1 means the HUB is allowed to feed the data into the dynamic assembly
        /// </summary>
        public bool OverrideEnabled
        {
            // With no override field, or with ReadWrite access, the result is false. In tuning
            // mode it is true only when the override value is 1. At any other access level it is
            // true whatever the value.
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
                // Only a set request of 1 or 0 is sent; the getter reads m_override.Value, so the
                // new state shows once the field raises ValueChanged.
                m_override?.ValueSetRequest(value ? 1u : 0u);
            }
        }

        /// <summary>
        /// Whether the parameter is available for override or read only
        /// </summary>
        public bool IsReadOnly => m_override == null;
        /// <summary>
        /// Whether the node is in tune mode
        /// </summary>
        public bool IsInTuneMode => m_access.Current == cliNodeAccessLevel.TUNE;
        /// <summary>
        /// Whether the UI is enabled for the IP address assembly parameter for viewing/overriding
        /// </summary>
        public bool IsEnabled => OverrideEnabled || (!IsInTuneMode && Parameter.CanModify);

        #region IDisposable

        /// <summary>
        /// The dispose pattern is guarded, so repeated calls unsubscribe and dispose children only
        /// once.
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

                if (m_override != null)
                {
                    m_override.ValueChanged.RemoveHandler(Override_ValueChanged);
                }

                if (Fields != null)
                {
                    foreach (var field in Fields)
                    {
                        field.Dispose();
                    }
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
