/*
 * View model for a tech-support window tied to one node and its network. The constructor rejects
 * nodes that are not EC hardware unless the settings report a software developer. It then wires a
 * command-line tool whose responses land in CommandToolResponse, and builds two status parameter
 * view models (real-time and accumulated) with their field collections. UseStatusAccum picks which
 * pair StatusViewModel and StatusFields return. Dispose detaches the response handler and disposes
 * what the constructor created.
 */
using System;
using System.Collections.ObjectModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Network;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.Model.Networks;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class TechSupportVM: ObservableObject, IRebindToActiveNode
    {
        public NetworkTreeVM NetworkTreeVM
        {
            get { return ClearView.Instance.NetworkTreeVM; }
        }

        /// <summary>
        /// Pulls the active node, active network, factory singleton and settings from
        /// ClearView.Instance, and hands them to the internal constructor, which takes them
        /// directly.
        /// </summary>
        public TechSupportVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.NetworkTree.ActiveNetwork,
                   ParamVMFactory.Instance, ClearView.Instance.Settings)
        {
        }

        internal TechSupportVM(INode node, INetwork network, IParamVMFactory parameterViewModelFactory, PersistentAppSettings settings)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (network == null)
                throw new ArgumentNullException(nameof(network));
            // This check runs before any handler is attached or object is built, so a rejected
            // node leaves nothing that needs disposing.
            if (node.HardwarePlatform != cliMNOptionReg._hwPlatforms.HWP_EC && !settings.SoftwareDeveloper())
                throw new Exception("Window not supported for non-EC motors.");

            NetworkPollingStatistics = new NetworkPollingStatistics(network.Poller);

            m_comName = network.Name;
            m_settings = settings;
            m_useStatusAccum = m_settings.TechSupportUseStatusAccum;
            CommandToolCommand = m_settings.TechSupportLastCommandToolCmd;
            ResetNode = new ResetNode(EventCollection.Instance, node);

            // TryGetCommand may give null, so m_cmdTool is null-checked when the handler is
            // attached and again when it is removed. CommandTool is built either way.
            m_cmdTool = node.CommandShepherd.TryGetCommand<string, string>(CommandKeysEnum.eTCRunCommandLine);
            CommandTool = new NodeCommand<string>(EventCollection.Instance, node, CommandKeysEnum.eTCRunCommandLine);

            m_cmdTool?.Response.AddHandler(CommandToolResponseChanged);

            m_commandResponse = string.Empty;

            // TryCreate returns a tuple, and only Item2, the parameter view model, is kept.
            var result = parameterViewModelFactory.TryCreate(node, ParameterKeys.kParm_StatusRT, ParamNameFormatEnum.Long);
            m_statusRTViewModel = result.Item2;
            result = parameterViewModelFactory.TryCreate(node, ParameterKeys.kParm_StatusSystemAccum, ParamNameFormatEnum.Long);
            m_statusSwAccumViewModel = result.Item2;

            // Each field list is captured once here. Switching modes swaps which collection is
            // returned rather than rebuilding one.
            m_statusRtFields = new ObservableCollection<IFieldVM>(m_statusRTViewModel.GetAllFields());
            m_statusAccumFields = new ObservableCollection<IFieldVM>(m_statusSwAccumViewModel.GetAllFields());

            ClearAccumulatedStatus = new RelayCommand(() => { ClearSwStatusAccum(); });

        }

        public IParameterVM StatusViewModel
        {
            get { return m_useStatusAccum ? m_statusSwAccumViewModel : m_statusRTViewModel; }
        }

        public IRelayCommand ResetNode { get; }

        public string ComName
        {
            // The network name gets an underscore prefix, so a network named X yields "_X".
            get { return "_" + m_comName; }
        }

        public ObservableCollection<IFieldVM> StatusFields
        {
            get { return m_useStatusAccum ? m_statusAccumFields : m_statusRtFields; }
        }

        public bool UseStatusAccum
        {
            get { return m_useStatusAccum; }
            set
            {
                // SetProperty returns true only on an actual change, so assigning the current
                // value does nothing. On a change, the choice is saved, the accumulator is zeroed,
                // and both dependent properties are notified, because their getters read
                // m_useStatusAccum.
                if (SetProperty(ref m_useStatusAccum, value))
                {
                    m_settings.TechSupportUseStatusAccum = m_useStatusAccum;
                    ClearSwStatusAccum();
                    OnPropertyChanged("StatusViewModel");
                    OnPropertyChanged("StatusFields");
                }
            }
        }

        public IRelayCommand ClearAccumulatedStatus { get; }

        private void ClearSwStatusAccum()
        {
            // Writing "0" to the accumulated status parameter resets it. This runs from the
            // ClearAccumulatedStatus command and on every mode switch.
            m_statusSwAccumViewModel.Value = "0";
        }

        public NodeCommand<string> CommandTool { get; }

        public string CommandToolCommand { get; set; }

        public string CommandToolResponse
        {
            get { return m_commandResponse; }
            private set { SetProperty(ref m_commandResponse, value); }
        }

        public NetworkPollingStatistics NetworkPollingStatistics { get; }

        private void CommandToolResponseChanged(object sender, string args)
        {
            // The current command is saved only when a response arrives, so a command that never
            // gets an answer is not remembered.
            m_settings.TechSupportLastCommandToolCmd = CommandToolCommand;
            CommandToolResponse = args;
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard turns repeated calls into no-ops. Base disposal runs before the
            // owned members are released.
            if (IsDisposed)
                return;

            base.Dispose(disposing);

            if (disposing)
            {
                m_cmdTool?.Response.RemoveHandler(CommandToolResponseChanged);
                m_statusRTViewModel.Dispose();
                m_statusSwAccumViewModel.Dispose();

                // Each field view model is disposed before its collection is emptied, and the same
                // is then done for the accumulated fields.
                foreach (var field in m_statusRtFields)
                    field.Dispose();
                m_statusRtFields.Clear();

                foreach (var field in m_statusAccumFields)
                    field.Dispose();
                m_statusAccumFields.Clear();

                ((IDisposable)ClearAccumulatedStatus).Dispose();
                CommandTool.Dispose();
                NetworkPollingStatistics.Dispose();
                ((IDisposable)ResetNode).Dispose();
            }
        }

        #region Fields

        private readonly PersistentAppSettings m_settings;
        private readonly IParameterVM m_statusRTViewModel;
        private readonly IParameterVM m_statusSwAccumViewModel;
        /// <summary>
        /// Starts from the saved setting and chooses between the accumulated and real-time status
        /// pairs.
        /// </summary>
        private bool m_useStatusAccum;
        readonly ObservableCollection<IFieldVM> m_statusRtFields;
        readonly ObservableCollection<IFieldVM> m_statusAccumFields;
        private readonly ICommand<string, string> m_cmdTool;
        private string m_commandResponse;
        private readonly string m_comName;
        #endregion
    }
}
