/*
 * Drives one enable/disable toggle button for a node: a node command performs the toggle, and
 * field view models for the enable request and the Disabled status feed a caption, an exception
 * flag and its tooltip. Both fields call one update method on each change, which recomputes all
 * three bindable values through SetProperty. The constructor requires a non-null node and runs
 * that update once so the starting values match the node.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EnableButtonVM : ObservableObject, IRebindToActiveNode
    {
        internal const string EnableToolTip = "Enable is requested but an exception is preventing the servo from turning on.";
        internal const string EnabledCaption = "Disable Motor";
        internal const string DisabledCaption = "Enable Motor";

        private readonly IFieldVM m_enableRequest;
        private readonly IFieldVM m_statusDisabled;
        private readonly NodeCommand m_toggleEnableCommand;
        /// <summary>
        /// Placeholder defaults; the constructor's call to UpdateEnableButton replaces them before
        /// a binding reads them.
        /// </summary>
        private string m_enableCaption = EnabledCaption;
        private bool m_exceptionPreventingEnable = true;
        private string m_exceptionPreventingEnableTooltip;

        public EnableButtonVM() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance) { }

        // Used for the default DataContext = new EnableButtonVM() in the designer on UI screens
        public EnableButtonVM(INode node, IFieldVMFactory fieldViewModelFactory)
        {
            if (node is null)
                throw new System.ArgumentNullException(nameof(node));

            m_toggleEnableCommand = new NodeCommand(Events.EventCollection.Instance, node, CommandKeysEnum.MotoEnabDisab);
            m_enableRequest = fieldViewModelFactory.Create(node, ParameterKeys.REQUEST_ENABLE, "EnableReq");
            m_statusDisabled = fieldViewModelFactory.Create(node, ParameterKeys.MOTOR_ENABLED, "Disabled");
            m_enableRequest.ValueChanged.AddHandler(UpdateEnableButton);
            m_statusDisabled.ValueChanged.AddHandler(UpdateEnableButton);
            UpdateEnableButton(m_enableRequest, System.EventArgs.Empty);
        }

        private void UpdateEnableButton(object sender, System.EventArgs e)
        {
            if ((m_enableRequest != null) && (m_statusDisabled != null))
            {
                // The caption names the action the button would take: with enable requested it
                // reads Disable Motor, otherwise Enable Motor.
                EnableCaption = m_enableRequest.ValueBool ? EnabledCaption : DisabledCaption;
                // Flags enable requested while the Disabled field still reads true; the tooltip
                // text is set only in that case and is null otherwise.
                ExceptionPreventingEnable = m_enableRequest.ValueBool && m_statusDisabled.ValueBool;
                ExceptionPreventingEnableTooltip = ExceptionPreventingEnable ? EnableToolTip : null;
            }
            else
            {
                EnableCaption = EnableCaption;
                ExceptionPreventingEnable = false;
                ExceptionPreventingEnableTooltip = EnableToolTip;
            }
        }

        public string EnableCaption
        {
            get => m_enableCaption;
            private set => SetProperty(ref m_enableCaption, value);
        }

        public bool ExceptionPreventingEnable
        {
            get => m_exceptionPreventingEnable;
            private set => SetProperty(ref m_exceptionPreventingEnable, value);
        }

        public string ExceptionPreventingEnableTooltip
        {
            get => m_exceptionPreventingEnableTooltip;
            private set => SetProperty(ref m_exceptionPreventingEnableTooltip, value);
        }

        /// <summary>
        /// Exposes the node command created in the constructor as the bound toggle command.
        /// </summary>
        public IRelayCommand ToggleEnable => m_toggleEnableCommand;

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                // Handlers come off before the field view models are disposed, so neither field
                // still holds a callback into this object.
                if (disposing)
                {
                    // Release event handler
                    m_enableRequest.ValueChanged.RemoveHandler(UpdateEnableButton);
                    m_statusDisabled.ValueChanged.RemoveHandler(UpdateEnableButton);

                    // Release disposable assets
                    m_enableRequest.Dispose();
                    m_statusDisabled.Dispose();
                    m_toggleEnableCommand.Dispose();
                }
            }
        }
    }
}
