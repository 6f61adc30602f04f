/*
 * One selectable AC source type entry, bound to the node's AC source type parameter through a
 * field view model. It shows a fixed label and keeps IsChecked in step with the parameter by
 * handling ValueChanged. Its command writes the choice and is allowed only at ReadWrite access or
 * above. Dispose releases the command, the subscription and the field view model.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.ACSourceType
{
    public class ACSourceTypeMenuItem : ObservableObject
    {
        private readonly ACSourceTypes m_sourceType;
        private readonly IFieldVM m_sourceTypeViewModel;
        private readonly INodeAccessLevel m_accessLevel;

        public ACSourceTypeMenuItem(INode node, ACSourceTypes sourceType)
        {
            m_sourceType = sourceType;
            m_accessLevel = node.NodeAccessLevel;

            IFieldVMFactory vmFactory = FieldVMFactory.Instance;
            // Each item makes and owns its own field view model for the same parameter.
            m_sourceTypeViewModel = vmFactory.Create(node, sFndCLIWrapper.ParameterKeys.kECP_ACSourceType, "AC Source Type");

            switch (m_sourceType)
            {
                case ACSourceTypes.THREE_PHASE:
                    Display = "Three Phase";
                    break;
                case ACSourceTypes.SINGLE_PHASE:
                    Display = "Single Phase";
                    break;
                default:
                    // Only the two listed source types are accepted; any other value throws before
                    // the command or the subscription is set up.
                    throw new ArgumentException();
            }

            SetACSourceTypeCommand = new RelayCommand(SetACSourceType, CanSetACSourceType);
            m_sourceTypeViewModel.ValueChanged.AddHandler(UpdateProperties);
            // Runs the handler once so IsChecked reflects the parameter's value at construction
            // instead of waiting for the first change.
            UpdateProperties(this, EventArgs.Empty);
        }

        public string Display { get; }

        private bool m_isChecked;
        public bool IsChecked
        {
            get => m_isChecked;
            set => SetProperty(ref m_isChecked, value);
        }

        private void UpdateProperties(object sender, EventArgs e)
        {
            IsChecked = (uint)m_sourceType == m_sourceTypeViewModel.ValueUInt;
        }

        public IRelayCommand SetACSourceTypeCommand { get; }
        /// <summary>
        /// Three phase writes false and single phase writes true; any other type writes nothing.
        /// </summary>
        private void SetACSourceType()
        {
            switch (m_sourceType)
            {
                case ACSourceTypes.THREE_PHASE:
                    m_sourceTypeViewModel.ValueBool = false;
                    break;
                case ACSourceTypes.SINGLE_PHASE:
                    m_sourceTypeViewModel.ValueBool = true;
                    break;
            }
        }

        private bool CanSetACSourceType()
        {
            // The access level is read on every query, so the result follows the current level.
            return m_accessLevel.Current >= AccessLevel.ReadWrite;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            if (disposing)
            {
                SetACSourceTypeCommand.Dispose();
                m_sourceTypeViewModel.ValueChanged.RemoveHandler(UpdateProperties);
                m_sourceTypeViewModel.Dispose();
            }
        }
    }
}
