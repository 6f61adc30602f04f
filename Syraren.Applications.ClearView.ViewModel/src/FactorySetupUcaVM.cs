/*
 * Drives a factory screen that turns the active motor node into a universal-controller unit. The
 * constructor takes the motor core from the third dash-separated piece of the node's model string
 * and reads its current HwPlatform value. It also subscribes to access-level and Enabled changes,
 * so the command's availability tracks them. When the command runs, FactorySetupUca checks the
 * core against the hardware code, applies factory-file sections in a fixed order, writes
 * HwPlatform and the part number, then resets the node. Any failure stops the sequence and is
 * reported in a message box, and Dispose detaches both event handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Holds MotorCore and HardwareCode values that the user can edit, and the command reads them
    /// when it runs. The code constants below are HwPlatform values and also choose which
    /// factory-file sections are loaded.
    /// </summary>
    public class FactorySetupUcaVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        // -------------- Constants -------------------------------------------------------

        // CPM w/o ASG as a UCA
        private const uint HW_CODE_CP = 0;

        // ACG as a UCA (aka DC Servo)
        private const uint HW_CODE_ACG = 1;

        // MicroLoop as a UCA (not legal - do it as an IB setup)
        private const uint HW_CODE_ML = 2;

        // CPM w/ ethernet ASG as a UCA
        private const uint HW_CODE_EC = 3;

        // Sealed CPM w/o ASG
        private const uint HW_CODE_SEALED_CP = 4;

        // Sealed, IP (native)
        private const uint HW_CODE_IP_NATIVE = 5;

        /// <summary>
        /// Every read and write in this class goes to this node, which is fixed for the life of the
        /// instance.
        /// </summary>
        private readonly INode m_node;
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Null when the node has no Enabled field under STEP_DIR. Every use checks for null, and
        /// IsEnabled then reports false.
        /// </summary>
        private readonly IParamField m_enabledField;

        /// <summary>
        /// Binds to whatever node is active when the screen is created. A null active node makes
        /// the other constructor throw.
        /// </summary>
        public FactorySetupUcaVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode)
        { }

        /// <summary>The dictionary is keyed by an HwPlatform field value, with each of these
        /// strings being a human friendly string description of that board type. The last letter
        /// of the Model option string is derived from these values.</summary>
        public IReadOnlyDictionary<uint, string> HardwareCodeDictionary { get; } = new Dictionary<uint, string>
        {
            { HW_CODE_CP, "ClearPath" },
            { HW_CODE_ACG, "AC Green" },
            { HW_CODE_EC, "EtherCAT" },
            { HW_CODE_SEALED_CP, "Sealed ClearPath" },
            { HW_CODE_IP_NATIVE, "EtherNet IP Native" }
        };

        internal FactorySetupUcaVM(INode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            m_node = node;
            m_accessLevel = m_node.NodeAccessLevel;
            // Paired with the RemoveHandler call in Dispose.
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            // Enabled
            m_node.TryGetField(ParameterKeys.Status1Rt, "Enabled", out m_enabledField);
            m_enabledField?.ValueChanged.AddHandler(Enabled_ValueChanged);

            // Initialize MotorCore from the motor core part of the model number
            m_node.TryGetParam(ParameterKeys.PartNumber, out IParameter<string> modelParam);
            // Example: a model of CPM-ECNA-342XF-ELxB splits into four pieces and MotorCore
            // becomes 342XF. A model with fewer than three pieces leaves MotorCore null, which
            // FactorySetupUca rejects as an invalid core.
            if (modelParam != null && modelParam.Value != null)
            {
                var split = modelParam.Value.Split("-", StringSplitOptions.None);
                if (split.Length > 2)
                    MotorCore = split[2];
            }

            // Initialize hardware code
            if (m_node.TryGetField(ParameterKeys.OptionRegister, "HwPlatform", out IParamField hardwarePlatformField))
            {
                // Seeds the selection with the node's current platform. If the field is absent,
                // HardwareCode stays 0, the CP code.
                HardwareCode = hardwarePlatformField.Value;
            }

            // The lambda reads MotorCore and HardwareCode when the command executes, not when it
            // is built. The command is enabled only with factory access and while the node is not
            // enabled, and the two handlers below re-query it when either of these changes.
            FactorySetupUcaCommand = new RelayCommandWrapper(() =>
                FactorySetupUca(MotorCore, HardwareCode), () => HasFactoryAccess && !IsEnabled);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes { get { return NodeAllowLists.AllMotors; } }

        private void Node_AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(HasFactoryAccess));
            FactorySetupUcaCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Any level at or above Factory enables the command, while FactorySetupUca itself requires
        /// the level to equal Factory exactly.
        /// </summary>
        public bool HasFactoryAccess => m_accessLevel.Current >= cliNodeAccessLevel.FACTORY;

        private void Enabled_ValueChanged(object s, EventArgs e)
        {
            OnPropertyChanged(nameof(IsEnabled));
            FactorySetupUcaCommand.NotifyCanExecuteChanged();
        }

        public bool IsEnabled
        {
            get
            {
                var @field = m_enabledField;
                if (@field == null)
                    return false;

                // Only a raw value of 1 counts as enabled. Any other value, or a missing field,
                // reports false.
                return @field.Value == 1;
            }
        }

        /// <summary>
        /// Set from the view before the command runs, and it may still carry a trailing L or Q
        /// shaft letter.
        /// </summary>
        public string MotorCore { get; set; }

        public uint HardwareCode { get; set; }

        /// <summary>
        /// Factory Setup UCA Catalog Number Command
        /// </summary>
        public IRelayCommand FactorySetupUcaCommand { get; }

        /// <summary>
        /// Factory Setup UCA Catalog Number.
        /// </summary>
        /// <param name="motorCore">The motor core name, in the format 342xFL.</param>
        /// <param name="hwCode">One of the HW_CODE constants, which is used to look up hardware configuration from the FactorySettings file.</param>
        private void FactorySetupUca(string motorCore, uint hwCode)
        {
            // errMsg is reassigned before each step so that, when a step throws, the catch block
            // can name the step that was in progress.
            string errMsg = string.Empty;
            try
            {
                // ML's are inherently sealed, and thus the ML versions cannot (should not?) be a UCA.
                // As such, warn the user and abort
                if (hwCode == HW_CODE_ML)
                    throw new InvalidOperationException($"{nameof(FactorySetupUca)}: MicroLoop can't be setup as a UCA!");

                // Make sure we're factory accessible:
                if (m_accessLevel.Current != cliNodeAccessLevel.FACTORY)
                {
                    errMsg = "Cannot set model options without factory access.";
                    throw new NotSupportedException(nameof(FactorySetupUca) + ": " + errMsg);
                }

                // validate coreName
                if (string.IsNullOrWhiteSpace(motorCore) || motorCore.Length < 5 || motorCore.Length > 7)
                    throw new FormatException($"Invalid core specification: {motorCore}. Should be in ###x<Winding><Shaft Size> (ex. 342xFL)");

                // Make sure it's upper case.
                motorCore = motorCore.ToUpper(CultureInfo.InvariantCulture);

                // extract additional modifiers on core name.  These modify the E-Stop Configuration and
                //   come at the end of the core name.  ex   342x   no shaft
                //                                           342xL  long shaft
                //                                           342xQ  quill shaft
                string coreConfig;
                // Example: 342XFL ends in L, so coreConfig becomes L and the core is trimmed to
                // 342XF. 342XF ends in F, so coreConfig is x and the core keeps all five
                // characters.
                var lastChar = motorCore.Substring(motorCore.Length - 1);
                if (lastChar == "L" || lastChar == "Q")
                {
                    coreConfig = motorCore.Substring(motorCore.Length - 1);
                    motorCore = motorCore.Substring(0, motorCore.Length - 1);
                }
                else
                {
                    coreConfig = "x";
                }

                // Check that specified core jives with the specified HW code:
                if (hwCode == HW_CODE_CP && !Regex.IsMatch(motorCore, "[0-9]{3}.[DPS]"))
                {
                    // The pattern is unanchored, so it matches three digits, any one character,
                    // then D, P or S anywhere in the core. 342XF fails here because F is not in
                    // that set.
                    errMsg = "The hwCode indicates a non-sealed CPM, but the specified core does not";
                }

                // Sealed ClearPath, EtherCAT and EtherNet IP Native all expect J, F or H after the
                // three digits and one character, so 342XF passes for codes 3, 4 and 5.
                if (hwCode == HW_CODE_SEALED_CP || hwCode == HW_CODE_EC || hwCode == HW_CODE_IP_NATIVE)
                {
                    if (!Regex.IsMatch(motorCore, "[0-9]{3}.[JFH]"))
                    {
                        errMsg = "The hwCode indicates a sealed CPM, but the specified core does not";
                    }
                }

                // These checks only record a message rather than throwing. When several fail, the
                // last message assigned is the one reported.
                if (hwCode == HW_CODE_ACG && motorCore[0] != 'D' && motorCore[0] != 'N')
                {
                    errMsg = "The hwCode indicates an ACG, but the specified core does not";
                }

                // Check that a requested ACG is being applied to an ACG board
                if (hwCode != HW_CODE_ACG)
                {
                    // The reverse check: a core starting with D or N is taken as an ACG core and
                    // requires hwCode 1.
                    if (motorCore[0] == 'D' || motorCore[0] == 'N')
                    {
                        errMsg = "The specified core indicates an ACG, but the hwCode is not a 1";
                    }
                }

                // Look up various settings from the factory settings file
                if (!string.IsNullOrEmpty(errMsg))
                    throw new InvalidOperationException(nameof(FactorySetupUca) + ": " + errMsg);

                // Each Lookup call selects a section of the factory settings file, and
                // LoadNodeFromElement applies the selected element to the node. The order is
                // HWinit, HW, motor core, then the model configuration, so each load is applied
                // after the ones before it.
                var fsSettings = new FactorySettingsDB();

                errMsg = "Can't open factory settings XML file!";
                if (!fsSettings.IsReady)
                    throw new FileLoadException(nameof(FactorySetupUca) + ": " + errMsg);

                errMsg = $"Loading HWinit {hwCode}";
                // For hwCode 3, this looks up HWinit3 and then, below, HW3.
                if (!fsSettings.LookupMotor("HWinit" + hwCode))
                    throw new FileFormatException(nameof(FactorySetupUca) + ": " + errMsg);

                fsSettings.LoadNodeFromElement(m_node, fsSettings.FactoryItemsElement);

                errMsg = $"Loading HW {hwCode}";
                if (!fsSettings.LookupMotor("HW" + hwCode))
                    throw new FileFormatException(nameof(FactorySetupUca) + ": " + errMsg);

                fsSettings.LoadNodeFromElement(m_node, fsSettings.FactoryItemsElement);

                // Model option settings vary with motor:
                errMsg = "Loading motor core " + motorCore;
                if (!fsSettings.LookupCore(motorCore))
                    throw new FileFormatException(nameof(FactorySetupUca) + ": " + errMsg);

                fsSettings.LoadNodeFromElement(m_node, fsSettings.FactoryItemsElement);

                // Hardware can vary, loaded from hwCode
                string moType = "NULL";
                string part;
                string configType;
                // Only IScNode nodes are supported. Any other node type stops here, after the
                // three earlier loads have already been applied to it.
                if (m_node is IScNode)
                {
                    // the last two characters serve no real purpose at this point.
                    switch (hwCode)
                    {
                        // Example: EtherCAT with core 342XF and config L gives
                        // CPM-ECNA-342XF-ELxB, and the model items come from the ECNA section.
                        case HW_CODE_EC:
                            moType = "ECNA";
                            part = "CPM-" + moType + "-" + motorCore + "-E" + coreConfig + "xB";
                            configType = moType;
                            break;
                        case HW_CODE_IP_NATIVE:
                            moType = "INNA";
                            part = "CPM-" + moType + "-" + motorCore + "-E" + coreConfig + "xB";
                            configType = moType;
                            break;
                        case HW_CODE_ML:
                            throw new InvalidOperationException($"{nameof(FactorySetupUca)}: MicroLoop can't be setup as a UCA!");
                        // The CP, Sealed ClearPath and ACG codes all land here. moType stays NULL
                        // unless the node is SC_IP, so core 342XF with no shaft letter on another
                        // node gives CPM-NULL-342XF-RxxB. The model items always come from the
                        // SCNULL section.
                        default: // CPM or ACG
                            if (m_node.NodeID == cliNodeIds.NODEID_IP)
                            {
                                moType = "IPNA";
                            }
                            part = "CPM-" + moType + "-" + motorCore + "-R" + coreConfig + "xB";
                            configType = "SCNULL";
                            break;
                    }
                }
                else
                {
                    errMsg = $"Don't know how to make a UCA from a {m_node.GetType()}";
                    throw new InvalidOperationException($"{nameof(FactorySetupUca)}: {errMsg}");
                }

                errMsg = $"Loading {configType} configuration {hwCode}";
                // Looks up the configType section for this hwCode. Unlike the three earlier loads,
                // it applies ModelItemsElement rather than FactoryItemsElement.
                if (!fsSettings.LookupMotorWithHW(configType, hwCode))
                    throw new FileFormatException(nameof(FactorySetupUca) + ": " + errMsg);

                fsSettings.LoadNodeFromElement(m_node, fsSettings.ModelItemsElement);

                // set the model hardware to UCA
                errMsg = "Hardware Platform field is missing from OptionReg";
                if (!m_node.TryGetField(ParameterKeys.OptionRegister, "HwPlatform", out IParamField hardwarePlatformField))
                    throw new InvalidOperationException(nameof(FactorySetupUca) + ": " + errMsg);

                errMsg = "Setting Hardware Platform field";
                // Both ClearPath codes are written as 0, so choosing Sealed ClearPath (4) stores 0
                // in HwPlatform. Every other code is written unchanged.
                hardwarePlatformField.ValueSetRequest((hwCode == HW_CODE_CP || hwCode == HW_CODE_SEALED_CP) ? 0 : hwCode);

                errMsg = "Setting Part Number: " + part;
                // Uses the part number built in the switch, for example CPM-ECNA-342XF-ELxB.
                m_node.SetPartNumber(part);

                // not correct until a reset is run.
                var resetCommand = new ResetNode(m_node);
                // The reset is the final step. WaitForExecution is given a limit of 10 * 1000, the
                // command is disposed afterwards, and any exception raised here reaches the same
                // message box.
                try
                {
                    resetCommand.Execute(this);
                    resetCommand.WaitForExecution(10 * 1000);
                }
                finally
                {
                    resetCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // When a step is named and the exception text does not already end with it, a
                // Performing line naming that step is appended. Otherwise, the exception text is
                // shown alone. Messages thrown in this method end with the step text, while
                // exceptions from the settings and node calls carry their own text.
                App.ShowMessageBox(new MessageBoxParamGroup(!string.IsNullOrEmpty(errMsg) && !e.Message.EndsWith(errMsg, StringComparison.InvariantCultureIgnoreCase) ? $"{e.Message}\nPerforming: {errMsg}" : $"{e.Message}",
                                        $"Error During Factory Setup UCA!",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error,
                                        MessageBoxResult.OK));
            }
        }

        #region IDisposable Support

        private bool m_disposed;

        /// <summary>
        /// The m_disposed flag makes repeated Dispose calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Detaches exactly the two handlers attached in the constructor, so the node's
                    // events no longer reach this view model or re-query its command.
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_enabledField?.ValueChanged.RemoveHandler(Enabled_ValueChanged);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
