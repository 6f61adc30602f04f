/*
 * A checkable entry in the AC source type menu for one fixed source type. It creates a field view
 * model for the node's control source field and keeps IsChecked in step with that field's value.
 * It also offers a command that writes the field when the access level is Modifier or higher.
 * Disposing it unhooks the value-changed handler and disposes the field view model.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.ACSourceType
{
    public class ACSourceTypeMenuItem : ObservableObject, IDisposable
    {
        private readonly ACSourceTypes m_sourceType;
        private readonly IFieldVM m_sourceTypeViewModel;
        private readonly INodeAccessLevel m_accessLevel;

        /// <summary>
        /// Constructs an AC Source Type Menu Item.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="sourceType"></param>
        /// <exception cref="ArgumentException"></exception>
        public ACSourceTypeMenuItem(INode node, ACSourceTypes sourceType)
        {
            m_sourceType = sourceType;
            m_accessLevel = node.NodeAccessLevel;

            var vmFactory = FieldVMFactory.Instance;
            // Each item creates its own view model for the same node and key, so the items observe
            // and write the same field.
            m_sourceTypeViewModel = vmFactory.Create(node, sFndCLIWrapper.ParameterKeys.ConfigHardware, "AC Source Type");

            switch (m_sourceType)
            {
                case ACSourceTypes.ThreePhase:
                    Display = "Three Phase";
                    break;
                case ACSourceTypes.SinglePhase:
                    Display = "Single Phase";
                    break;
                // Any other source type throws before the command or the handler is set up.
                default:
                    throw new ArgumentException("A valid ACSourceTypes was not specified.", nameof(sourceType));
            }

            SetACSourceTypeCommand = new RelayCommandWrapper(SetACSourceType, CanSetACSourceType);

            m_sourceTypeViewModel.ValueChanged.AddHandler(SourceType_ValueChanged);

            // Runs the handler once, so IsChecked reflects the current value before any change
            // event.
            SourceType_ValueChanged(this, EventArgs.Empty);
        }

        public string Display { get; }

        private bool m_isChecked;
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                SetProperty(ref m_isChecked, value, nameof(IsChecked));
            }
        }

        /// <summary>
        /// Checked when the enum value cast to uint equals the field's unsigned value, so the check
        /// is a numeric match, not a comparison with the bool written in SetACSourceType.
        /// </summary>
        private void SourceType_ValueChanged(object sender, EventArgs e)
        {
            IsChecked = (uint)m_sourceType == m_sourceTypeViewModel.ValueUInt;
        }

        /// <summary>
        /// Relay command to set the AC Source Type.
        /// </summary>
        public IRelayCommand SetACSourceTypeCommand { get; }

        /// <summary>
        /// Writes the field as a boolean, false for three phase and true for single phase; the
        /// field's change event then updates IsChecked.
        /// </summary>
        private void SetACSourceType()
        {
            switch (m_sourceType)
            {
                case ACSourceTypes.ThreePhase:
                    m_sourceTypeViewModel.ValueBool = false;
                    break;
                case ACSourceTypes.SinglePhase:
                    m_sourceTypeViewModel.ValueBool = true;
                    break;
            }
        }

        /// <summary>
        /// Reads the access level each time it is asked; the menu rebuilds its items on
        /// access-level changes, which gives fresh commands.
        /// </summary>
        private bool CanSetACSourceType()
        {
            return (m_accessLevel.Current) >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
        }

        #region IDisposable Support
        private bool m_disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_sourceTypeViewModel.ValueChanged.RemoveHandler(SourceType_ValueChanged);
                    m_sourceTypeViewModel.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
