/*
 * Turns the parameters of one drive or hub node into an ordered list of titled report sections,
 * then writes that list out as tab-indented text. The constructor sorts the node's parameter keys
 * into parameter groups once. Each Setup method then renders one group, or a few chosen
 * parameters, through parameter view models into report items that can hold nested field items.
 * GenerateReportSections calls these methods in a fixed order and stores the result, and the save
 * command writes that stored list, so a report must be generated before it is saved. With no node,
 * only the port and software-version sections get data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Microsoft.Win32;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ErrorObject = Syraren.Applications.ClearView.Model.Nodes.ErrorObject;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Helpers;
using static System.Math;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// ViewModel for the ConfigReportVM.  A wrapper for a ConfigReportVM.
    /// </summary>
    /// <remarks>
    /// Most configuration report sections are ruled by what parameter groups appear in the report.
    /// Individual characteristics of a parameter/description in the report are decided solely by
    /// the parameter that is being displayed.
    /// </remarks>
    public class ConfigReportVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Label to be used in a special string format
        /// </summary>
        private const string XPS_DISPLAY_LABEL = "XPS Display";

        /// <summary>
        /// This is the preferred extension
        /// </summary>
        private const string FILE_EXTENSION = ".txt";

        /// <summary>
        /// Width of the name column in the XPS display
        /// </summary>
        private const int IO_NAME_LENGTH = 17;

        /// <summary>
        /// Width of the bit-string column in the XPS display
        /// </summary>
        private const int BIT_STRING_LENGTH = 19;

        /// <summary>
        /// Width of the bit-number column in the XPS display
        /// </summary>
        private const int BIT_NUMBER_LENGTH = 4;

        /// <summary>
        /// Number of bits in one block of a bit-string
        /// </summary>
        private const int BIT_BLOCK_LENGTH = 4;

        /// <summary>
        /// Number of bits shown for an input or feature
        /// </summary>
        private const int BIT_FEATURE_LENGTH = 16;

        /// <summary>
        /// Character used for the header barriers
        /// </summary>
        private const string BIT_BARRIER = "*";

        /// <summary>
        /// Prefix marking an inverted input or feature
        /// </summary>
        private const string INVERTED_PREFIX = "~";

        /// <summary>
        /// Character used for the bits above the input's bit
        /// </summary>
        private const string BIT_FIELD_1B = "-";

        /// <summary>
        /// Character marking the input's bit
        /// </summary>
        private const string BIT_SPLIT = "+";

        /// <summary>
        /// Character used for the bits below the input's bit
        /// </summary>
        private const string BIT_FIELD_0B = "|";

        /// <summary>
        /// Character used for the separator line of the features
        /// </summary>
        private const string BIT_SPLIT_INVALID = "-";

        /// <summary>
        /// Marker for an active feature
        /// </summary>
        private const string FEATURE_STATUS_STRING = "<";

        /// <summary>
        /// Character for a set feature bit
        /// </summary>
        private const string BIT_FIELD_1 = "*";

        /// <summary>
        /// Character for a cleared feature bit
        /// </summary>
        private const string BIT_FIELD_0 = "o";

        /// <summary>
        /// File-filter definitions
        /// </summary>
        private static readonly string[] FileFilter =
        {
            "Text Files (*.txt)|*.txt",
            "All files (*.*)|*.*"
        };

        /// <summary>
        /// List of parameters to NOT include in the config report.  Parameters are ignored for
        /// some special cases or reasons, primarily that we don't want extra information in the
        /// report.
        /// </summary>
        internal static readonly ICollection<ParameterKeys> IGNORED_PARAMS = new HashSet<ParameterKeys>
        {
            ParameterKeys.EsmState,
            ParameterKeys.SNNoExceptionLog,
            ParameterKeys.NoExceptionLog
        };

        /// <summary>
        /// ICommand bindings for gestures
        /// </summary>
        public static KeyGesture SaveGesture { get; } = new KeyGesture(Key.S, ModifierKeys.Control);

        /// <summary>
        /// Key Gesture/Binding for save gesture
        /// </summary>
        public static string SaveGestureText { get; } = new KeyGestureConverter().ConvertToString(SaveGesture);

        /// <summary>
        /// MapVendorID to the vendor string
        /// </summary>
        private static readonly IDictionary<uint, string> VendorIdToName = new Dictionary<uint, string>
        {
            {0, "Syraren"},
            {1, "Contoso"},
            {2, "Fabrikam"},
            {3, "Northwind Motion"},
            {4, "Internal vendor 4"},
            {5, "Internal vendor 5"},
            {6, "Internal vendor 6"},
            {7, "Internal vendor 7"},
            {8, "Internal vendor 8"},
            {9, "Internal vendor 9"},
            {10, "Internal vendor 10"},
            {11, "Internal vendor 11"},
            {12, "Internal vendor 12"},
            {13, "Internal vendor 13"},
            {14, "Internal vendor 14"},
            {15, "Internal vendor 15"}
        };

        /// <summary>
        /// Holds the current node
        /// </summary>
        private readonly INode m_node;

        /// <summary>
        /// Holds the view model for the given node
        /// </summary>
        private readonly NodeVM m_nodeViewModel;

        /// <summary>
        /// Factory that can produce a viewmodel for a parameter
        /// </summary>
        private readonly IParamVMFactory m_paramViewModelFactory;

        /// <summary>
        /// Dictionary that has a key of ParameterGroup and a list of parameters that belong to that group
        /// </summary>
        private readonly IDictionary<ParamGroups, IList<ParameterKeys>> m_paramGroupDict;

        /// <summary>
        /// Command for saving a config report file.
        /// </summary>
        private readonly IRelayCommand m_configReportSavePrompt;

        /// <summary>
        /// File manager that is responsible for prompting where to save the report
        /// </summary>
        private readonly IRecentFileManager m_recentFileManager;

        /// <summary>
        /// List of sections that make up the current report
        /// </summary>
        private IList<IReportSection> m_currentReport;

        /// <summary>
        /// To check if this has already been disposed.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Empty constructor that will get the active node of the current network.
        /// </summary>
        public ConfigReportVM()
            : this(ClearView.Instance.NetworkTree, ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, ClearView.Instance.Settings)
        {
        }

        /// <summary>
        /// Constructor that reports on the given node.
        /// Used for testing
        /// </summary>
        internal ConfigReportVM(INode node)
            : this(ClearView.Instance.NetworkTree, node, ParamVMFactory.Instance, ClearView.Instance.Settings)
        {
        }

        /// <summary>
        /// Constructor that also sets the parameter view model factory, Used for Testing
        /// </summary>
        /// <param name="networkTree"></param>
        /// <param name="paramVmFactory"></param>
        /// <param name="settings"></param>
        internal ConfigReportVM(INetworkTree networkTree, IParamVMFactory paramVmFactory,
            PersistentAppSettings settings)
            : this(networkTree, networkTree.ActiveNode, paramVmFactory, settings)
        {
        }

        /// <summary>
        /// Constructor that also sets the node to pull from. Used for Testing
        /// </summary>
        /// <param name="networkTree"></param>
        /// <param name="node"></param>
        /// <param name="paramVmFactory"></param>
        /// <param name="settings"></param>
        internal ConfigReportVM(INetworkTree networkTree, INode? node, IParamVMFactory paramVmFactory,
            PersistentAppSettings settings)
        {
            m_paramViewModelFactory = paramVmFactory;

            // With a null node, m_node, m_nodeViewModel and m_paramGroupDict stay null. Every
            // report method checks for this and returns an empty or placeholder section instead of
            // reading parameters.
            if (node != null)
            {
                m_node = node;
                m_nodeViewModel = new NodeVM(networkTree, m_node);
                m_paramGroupDict = new Dictionary<ParamGroups, IList<ParameterKeys>>();

                // Each parameter key is filed once under its group, in the order NodeParameters
                // yields them. FillDictionaryWithParamGroup later replaces that order with a
                // numeric sort. Keys in IGNORED_PARAMS and parameters in ParameterListUnknown
                // never reach any section.
                foreach (INodeParameterBase nodeParameterBase in m_node.NodeParameters)
                {
                    ParameterKeys key = nodeParameterBase.ParamKey;
                    if (IGNORED_PARAMS.Contains(key)) continue;
                    ParamGroups group = nodeParameterBase.ParamGroup;
                    if (group == ParamGroups.Null) continue;
                    // A group gets a list only when its first parameter appears.
                    // FillDictionaryWithParamGroup relies on this: a group the node lacks has no
                    // entry and so yields no items.
                    if (!m_paramGroupDict.ContainsKey(group))
                    {
                        m_paramGroupDict[group] = new List<ParameterKeys>();
                    }
                    m_paramGroupDict[group].Add(key);
                }
            }

            // Retrieve last user's settings
            ConfigReportSettings = settings.ConfigReportSettings;

            // Use NetworkTree for port names since configreport doesn't specifically apply to clearview app
            PortNames = CapturePortNames(networkTree);

            // The manager gets the shared FileFilter, the limit 10 and the common application-data
            // folder. SavePromptCmd later reads its ActiveFile to learn where the user chose to
            // save.
            m_recentFileManager = new RecentFileManager(FileFilter,
                "Syraren.Applications.ClearView", "RecentConfigReportFiles", 10,
                Environment.SpecialFolder.CommonApplicationData, true);

            // The save command is enabled only when a node exists and has at least one parameter.
            // With a null node the `?.` chain gives null, and `?? false` turns that into false.
            m_configReportSavePrompt =
                new RelayCommandWrapper(SavePromptCmd, () =>
                {
                    return m_node?.NodeParameters.Any() ?? false;
                });

            // The report starts as an empty list, so a save before any generation writes an empty
            // file instead of failing on a null list.
            m_currentReport = new List<IReportSection>();
        }

        /// <summary>
        /// Gets the allowed nodes for displaying the config-report
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        /// <summary>
        /// Get the node-label for the current node
        /// </summary>
        public string? NodeLabel => m_nodeViewModel?.NodeLabel;

        /// <summary>
        /// Get the node-state of the current node
        /// </summary>
        public NodeState? NodeState => m_nodeViewModel?.NodeState;

        /// <summary>
        /// A read-only collection of port names available. Only used on ConfigReports
        /// </summary>
        private IEnumerable<string> PortNames { get; }

        /// <summary>
        /// The configurable options that are presented to the user
        /// </summary>
        public ConfigReportSettings ConfigReportSettings { get; }

        /// <summary>
        /// Grab the port-name information and populate a section with the value
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupPortInfo()
        {
            IReportSection sec = new ReportSection("Port Information:");
            // PortNames is a lazy iterator over networkTree.Networks, so the names are read at
            // this call, not at construction. For example, two networks named A and B give "A, B",
            // and no networks give an empty value.
            sec.ReportItems.Add(new ReportItem("Serial Port(s):", string.Join(", ", PortNames)));
            return sec;
        }

        /// <summary>
        /// Populate a section with file information
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupFileInfo()
        {
            IReportSection sec = new ReportSection("File Information:");
            string nodeFile;

            // A real file name is shown only when the node has a MotorFilename parameter with a
            // non-empty value. Otherwise the report shows an unsaved placeholder.
            if (this.m_node != null && this.m_node.TryGetParam(ParameterKeys.MotorFilename, out IParameter<string> param)
                                    && !string.IsNullOrEmpty(param.Value))
            {
                // Only the hub gets ".hub"; every other node type gets ".mtr". For example,
                // MotorFilename "axis1" on a servo becomes "axis1.mtr".
                nodeFile = param.Value + (this.m_node.NodeID == cliNodeIds.NODEID_IP_HUB
                    ? ".hub"
                    : ".mtr");
                // The hub is never tagged as modified. Other nodes are tagged when
                // NvModified is missing or at least 1. For example, a count of 3 turns
                // "axis1.mtr" into "axis1.mtr (Modified!)", and a count of 0 leaves it unchanged.
                if (this.m_node.NodeID != cliNodeIds.NODEID_IP_HUB &&
                    (!this.m_node.TryGetParam(ParameterKeys.NvModified, out IParameter<uint> item) ||
                     item.Value >=
                     1)) // the drive has been modified from the default
                {
                    nodeFile += " (Modified!)";
                }
            }
            else
            {
                // With a null node, the `?.` comparison is false, so the motor placeholder is
                // used.
                nodeFile = this.m_node?.NodeID == cliNodeIds.NODEID_IP_HUB
                    ? "*Unsaved Hub File*"
                    : "*Unsaved Motor File*";
            }

            sec.ReportItems.Add(new ReportItem("File Name", nodeFile));

            // User ID is added only if the node has that parameter, and a null value is written as
            // an empty string.
            if (this.m_node != null && this.m_node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> motorName))
            {
                sec.ReportItems.Add(new ReportItem("User ID", motorName.Value ?? string.Empty));
            }


            return sec;
        }

        /// <summary>
        /// Populate a section with motor or hub information
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupDriveInfo()
        {
            // The title follows the same hub test used for the file extension, so hub
            // reports read "Hub Information:".
            IReportSection sec =
                new ReportSection(m_node?.NodeID == cliNodeIds.NODEID_IP_HUB
                    ? "Hub Information:"
                    : "Drive Information:");
            if (m_nodeViewModel != null && m_node != null)
            {
                // The Model line needs both the option register and part number parameters. If either
                // is missing, the section simply has no Model item.
                if (m_node.TryGetParamBase(ParameterKeys.OptionRegister, out INodeParameterBase modelParam)
                    && m_node.TryGetParamBase(ParameterKeys.PartNumber, out INodeParameterBase driveModelParam))
                {
                    // The `using` declarations dispose both view models when this if-block ends.
                    // That is after the field loop below has read them.
                    using var modelNumVM = m_paramViewModelFactory.Create(m_node, modelParam, null, null, null, null,
                        ParamNameFormat.ConfigReport);
                    using var modelDriveVM = m_paramViewModelFactory.Create(m_node, driveModelParam, null, null, null, null,
                        ParamNameFormat.ConfigReport);

                    // The first field labelled "Vendor" (any case) whose unsigned value is a key
                    // of VendorIdToName supplies the vendor name. The line is that name plus the
                    // drive model value, for example vendor 2 and model "X" give "<name for 2> X".
                    // A vendor id outside 0–15, or no Vendor field, adds no Model line.
                    foreach (IFieldVM modelDriveField in modelNumVM.GetAllFields())
                    {
                        if (modelDriveField.Label.Equals("Vendor", StringComparison.OrdinalIgnoreCase) &&
                            VendorIdToName.TryGetValue(modelDriveField.ValueUInt, out string? vendorName))
                        {
                            sec.ReportItems.Add(new ReportItem("Model",
                                $"{vendorName} {modelDriveVM.Value}"));
                            break;
                        }
                    }
                }


                if (m_node.NodeID != cliNodeIds.NODEID_IP_HUB)
                {
                    // Online State is left out for the hub and taken from the node view
                    // model's NodeState for every other node.
                    sec.ReportItems.Add(new ReportItem("Online State", m_nodeViewModel.NodeState.ToString()));
                }

                // Drive-information-group parameters follow Model and Online State. Direction
                // Polarity, when added, always comes last.
                FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.DriveInfo);
                // Polarity is skipped for the EtherNet/IP node type, which the I/O hub and the
                // EtherNet/IP drives report. Elsewhere any negative value reads "Reversed" and
                // zero or positive reads "Normal", so -1 gives "Reversed" and 0 gives "Normal".
                if ((m_nodeViewModel.NodeType != cliIInfo._nodeTypes.ntIP) &&
                    m_node.TryGetParam(ParameterKeys.DirectionPolarity, out IParameter<int> polarityparam))
                {
                    sec.ReportItems.Add(new ReportItem("Direction Polarity",
                        polarityparam.Value < 0 ? "Reversed" : "Normal"));
                }
            }

            return sec;
        }

        /// <summary>
        /// Creates the exception history section of the config report
        /// </summary>
        internal IExceptionHistorySection SetupExceptionHistory()
        {
            if (m_nodeViewModel != null)
            {
                // The node view model supplies the exception list. A non-empty list gives a
                // section with the restart note; an empty list falls through to the placeholder
                // section at the end.
                IList<ErrorObject> exceptionHistory = m_nodeViewModel.ExceptionHistory();

                if (exceptionHistory.Count > 0)
                {
                IExceptionHistorySection sec =
                    new ExceptionHistorySection("Exception History:",
                        "(Note: Exception timestamps are cleared upon node restart and/or power-cycle.)");

                    foreach (ErrorObject e in exceptionHistory)
                    {
                        string formatDateTime = e.ErrorTime;

                        // Visible errors keep their ErrorTime string as the label. Hidden errors
                        // go to OldErrors with an empty label, and
                        // BuildExceptionHistorySectionText writes those before the visible ones.
                        if (e.Visible)
                        {
                            sec.ReportItems.Add(new ReportItem(formatDateTime, e.ShortDescription));
                        }
                        else
                        {
                            sec.OldErrors.Add(new ReportItem(string.Empty, e.ShortDescription));
                        }
                    }

                        return sec;
                    }
                }

            // The fallback section has no items; its note line carries the "no exceptions" text.
            // Because the writer always prints the title and note of an exception section, this
            // section still appears in the saved file.
            return new ExceptionHistorySection("Exception History:", "* No Exceptions in the History Log *");
        }

        /// <summary>
        /// Creates the motor information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupMotorInfo()
        {
            IReportSection sec = new ReportSection("Motor Information:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.MotorInfo);
            return sec;
        }

        /// <summary>
        /// Creates the motor information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupMotorInfo(int motor)
        {
            IReportSection sec = new ReportSection($"Motor {motor} Information:");
            // Enum arithmetic picks the group whose underlying value is ParameterListMotor0 plus
            // motor, so motor 2 selects the value two past Motor0. If the node has no parameters
            // in that group, the section stays empty and is left out of the saved file.
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.Motor0Info + motor);

            return sec;
        }

        /// <summary>
        /// Creates the network settings section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupNetworkSettings()
        {
            IReportSection sec = new ReportSection("Network Settings:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.NetworkSettings);
            return sec;
        }

        /// <summary>
        /// Creates the commutation setup section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupCommutationSetup()
        {
            IReportSection sec = new ReportSection("Commutation Startup:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.CommutationInfo);
            return sec;
        }

        /// <summary>
        /// Creates the tuning information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupTuningInfo()
        {
            IReportSection sec = new ReportSection("Tuning Information:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.TuningInfo);
            return sec;
        }

        /// <summary>
        /// Creates the foldback information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupFoldbackInfo()
        {
            IReportSection sec = new ReportSection("Foldback Information:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.FoldbackInfo);
            return sec;
        }

        /// <summary>
        /// Creates the monitor port information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupMonitorPortInfo()
        {
            IReportSection sec = new ReportSection("Monitor Port:");

            if (m_nodeViewModel != null && m_node != null)
            {
                #region hub monitoring information
                // The channel-0 monitor lines appear only when all three monitor port parameters exist.
                // The monitor option contributes its view model Label, while the amplitude and
                // filter lines use their Value, with Units in the label text.
                if (m_node.TryGetParamBase(ParameterKeys.MonitorVariable, out INodeParameterBase busMonitor)
                    && m_node.TryGetParamBase(ParameterKeys.MonitorAmplitude, out INodeParameterBase busVoltAmpParam)
                    && m_node.TryGetParamBase(ParameterKeys.MonitorFiltered, out INodeParameterBase busVoltFiltParam))
                {
                    using var monitorOption = m_paramViewModelFactory.Create(m_node, busMonitor, null, null, null, null,
                        ParamNameFormat.ConfigReport);
                    using var busVoltageAmp = m_paramViewModelFactory.Create(m_node, busVoltAmpParam, null, null, null, null,
                        ParamNameFormat.ConfigReport);
                    using var busVoltageFilt = m_paramViewModelFactory.Create(m_node, busVoltFiltParam, null, null, null, null,
                        ParamNameFormat.ConfigReport);

                    sec.ReportItems.Add(new ReportItem("Monitor Variable", monitorOption.Label));
                    sec.ReportItems.Add(new ReportItem($"Monitor Amplitude ({busVoltageAmp.Units})",
                        busVoltageAmp.Value));
                    sec.ReportItems.Add(new ReportItem($"Monitor Filter ({busVoltageFilt.Units})",
                        busVoltageFilt.Value));
                }
                #endregion

                #region drive monitoring information
                // The PMON channel-1 lines are added only for the EtherNet/IP node type (the I/O
                // hub and the EtherNet/IP drives), and only when all three channel-1 parameters exist.
                // Their view models are disposed when the inner block ends.
                if (m_nodeViewModel.NodeType == cliIInfo._nodeTypes.ntIP)
                {
                    if (m_node.TryGetParamBase(ParameterKeys.MonitorVariable1, out INodeParameterBase variableParam)
                    && m_node.TryGetParamBase(ParameterKeys.MonitorAmplitude1, out INodeParameterBase ampParam)
                    && m_node.TryGetParamBase(ParameterKeys.MonitorFiltered1, out INodeParameterBase filtParam))
                    {
                        using var monitorVarX1 = m_paramViewModelFactory.Create(m_node, variableParam, null, null, null, null,
                            ParamNameFormat.ConfigReport);
                        using var amplitudeX1 = m_paramViewModelFactory.Create(m_node, ampParam, null, null, null, null,
                            ParamNameFormat.ConfigReport);
                        using var filterX1 = m_paramViewModelFactory.Create(m_node, filtParam, null, null, null, null,
                            ParamNameFormat.ConfigReport);

                        sec.ReportItems.Add(new ReportItem("Monitor Variable 1", monitorVarX1.Label));
                        sec.ReportItems.Add(new ReportItem($"Monitor Amplitude 1 ({amplitudeX1.Units})",
                            amplitudeX1.Value));
                        sec.ReportItems.Add(new ReportItem($"Monitor Filter 1 ({filterX1.Units})",
                            filterX1.Value));
                    }
                }
                #endregion
            }

            return sec;
        }

        /// <summary>
        /// Generates the entire report section, utilizing various subfunctions of the reporting functionality
        /// </summary>
        /// <returns></returns>
        public IList<IReportSection> GenerateReportSections()
        {
            // Port information is always first and software versions always last. Everything in
            // between needs a node.
            IList<IReportSection> report = new List<IReportSection>
            {
                SetupPortInfo(),
            };

            if (m_node != null)
            {
                report.Add(SetupFileInfo());
                report.Add(SetupDriveInfo());
                report.Add(SetupExceptionHistory());

                IReportSection motorInfoSection = SetupMotorInfo();
                // The motor info section decides whether all motor-related sections are included.
                // A node with no motor-info parameters skips commutation through configuration
                // entirely, and the motor section itself is left out of the list.
                if (motorInfoSection.ReportItems.Count > 0)
                {
                    report.Add(motorInfoSection);
                    report.Add(SetupCommutationSetup());
                    report.Add(SetupTuningInfo());
                    report.Add(SetupFoldbackInfo());
                    report.Add(SetupMonitorPortInfo());
                    report.Add(SetupSpecialFunctionInfo());
                    report.Add(SetupLpbFunctionInfo());
                    report.Add(SetupSafetyInfo());
                    report.Add(SetupConfigurationInfo());
                }

                report.Add(SetupNetworkSettings());
                report.Add(SetupMotionConstraintsInfo());
                report.Add(SetupHomingInfo());
                report.Add(SetupIoInfo());
                report.Add(SetupStatusInfo());
                report.Add(SetupMotorInfo(0));
                report.Add(SetupMotorInfo(1));
                report.Add(SetupMotorInfo(2));
                report.Add(SetupMotorInfo(3));
                report.Add(SetupModeInfo());
                report.Add(SetupMiscellaneousInfo());

                // These two sections are always added to the list but are filled only at factory
                // access level. Otherwise they stay empty and BuildReportSectionText skips them
                // when saving.
                report.Add(SetupFactoryInfo());
                report.Add(SetupNonDisplayInfo());
            }

            report.Add(SetupSoftwareVersionInfo());

            // The saved copy is what GetCurrentReportSections and SaveConfigReport read, so the
            // file reflects the last generation, not the node's live state.
            m_currentReport = report;

            return report;
        }

        /// <summary>
        /// Gets the current report sections for the config report
        /// </summary>
        /// <returns></returns>
        public IList<IReportSection> GetCurrentReportSections()
        {
            // This returns the stored list itself, which is empty until GenerateReportSections has
            // run.
            return m_currentReport;
        }

        /// <summary>
        /// Creates the special functions section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupSpecialFunctionInfo()
        {
            IReportSection sec = new ReportSection("Special Functions:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.SpecialFunctions);
            return sec;
        }

        /// <summary>
        /// Creates the LPB function section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupLpbFunctionInfo()
        {
            IReportSection sec;
            if (m_node != null)
            {
                sec = new ReportSection("Logic Power Backup Torque");
                // The group is filled only when the node has the LogicPowerBackupVTarg parameter
                // and the "LPB Enabled" field of OptionRegister is non-zero. In every other case the
                // section is empty and not written.
                if (m_node.NodeParameters.Any(x => x.ParamKey == ParameterKeys.LogicPowerBackupVTarg)
                    && m_node.TryGetField(ParameterKeys.OptionRegister, "LPB Enabled", out IParamField logicPowerBackupEnabled)
                    && logicPowerBackupEnabled.Value != 0)
                {
                    FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.LogicPowerBack);
                }
            }
            else
            {
                sec = new ReportSection("Logic Power Backup");
            }

            return sec;
        }

        /// <summary>
        /// Creates the safety section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupSafetyInfo()
        {
            IReportSection sec = new ReportSection("Safety Setup:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.SafetyInfo);
            return sec;
        }

        /// <summary>
        /// Creates the configuration section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupConfigurationInfo()
        {
            IReportSection sec = new ReportSection("Configuration Settings:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.ConfigurationInfo);
            return sec;
        }

        /// <summary>
        /// Creates the motion-constraints section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupMotionConstraintsInfo()
        {
            IReportSection sec = new ReportSection("Motion Constraints:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.MotionConstraints);
            return sec;
        }

        /// <summary>
        /// Creates the homing information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupHomingInfo()
        {
            IReportSection sec = new ReportSection("Homing Information:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.Homing);
            return sec;
        }

        /// <summary>
        /// Creates the input/output information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupIoInfo()
        {
            IReportSection sec = new ReportSection("I/O Information:");

            // The XPS display item is appended only when the I/O group produced at least one item
            // and the node has an XpsInvertInput parameter. BuildReportItemsText recognises it by its
            // XPS_DISPLAY_LABEL label and prints its value on the following lines.
            if (m_node != null && FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.IOInfo))
            {
                if (m_node.NodeParameters.Any(x => x.ParamKey == ParameterKeys.XpsInvertInput))
                {
                    sec.ReportItems.Add(new DisplayReportItem(XPS_DISPLAY_LABEL, XPSDisplayString()));
                }
            }

            return sec;
        }

        /// <summary>
        /// Creates the status information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupStatusInfo()
        {
            IReportSection sec =
                new ReportSection(this.m_node?.NodeID == cliNodeIds.NODEID_IP_HUB
                    ? "Hub Status Information:"
                    : "Status Information:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.StatusInfo);
            return sec;
        }

        /// <summary>
        /// Creates the mode information section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupModeInfo()
        {
            IReportSection sec = new ReportSection("Mode Information:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.ModeInfo);
            return sec;
        }

        /// <summary>
        /// Creates the miscellaneous section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupMiscellaneousInfo()
        {
            IReportSection sec = new ReportSection("Miscellaneous:");
            FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.MiscellaneousInfo);
            return sec;
        }

        /// <summary>
        /// Creates the factory setting section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupFactoryInfo()
        {
            IReportSection sec = new ReportSection("Factory Settings:");
            // Factory settings are listed only when the node's current access level is factory, so
            // the same node can produce different reports at different access levels.
            if (m_node?.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
            {
                FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.FactorySettings);
            }


            return sec;
        }

        /// <summary>
        /// Creates the non-display section of the config report
        /// </summary>
        /// <returns></returns>
        internal IReportSection SetupNonDisplayInfo()
        {
            IReportSection sec = new ReportSection("Not For Display:");
            if (m_node?.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
            {
                FillDictionaryWithParamGroup(sec.ReportItems, ParamGroups.NonDisplay);
            }

            return sec;
        }

        /// <summary>
        /// Creates software section of the config report
        /// </summary>
        /// <returns></returns>
        internal static IReportSection SetupSoftwareVersionInfo()
        {
            IReportSection sec = new ReportSection("Software Version Information:");
            sec.ReportItems.Add(new ReportItem("Installer Version", ClearView.Instance.VersionInfo.InstallerVersion));
            // After the installer version, each (label, value) pair from the helper becomes one
            // item with " Version" added to the label. The method reads no node data, which is why
            // it is static and runs even without a node.
            foreach (var (versionLabel, versionValue) in HelperFunctions.GetSoftwareInformation())
            {
                sec.ReportItems.Add(new ReportItem($"{versionLabel} Version", $"{versionValue}"));
            }

            return sec;
        }

        /// <summary>
        /// Builds the XPS Display bit field for the config report
        /// </summary>
        /// <returns></returns>
        private string XPSDisplayString()
        {
            // Creates the format-strings for both the I/O section and the features section
            string ioBitFormat = $"{{0,{IO_NAME_LENGTH}}}{{1,{BIT_STRING_LENGTH}}}{{2,{BIT_NUMBER_LENGTH}}}";
            // ioBitFormat right-aligns the three columns to widths 17, 19 and 4. featureBitFormat
            // differs only by its negative width, which left-aligns the middle column for the
            // header rows. The 19-wide middle column holds exactly four 4-character blocks joined
            // by three spaces.
            string featureBitFormat = $"{{0,{IO_NAME_LENGTH}}}{{1,{-BIT_STRING_LENGTH}}}{{2,{BIT_NUMBER_LENGTH}}}";

            StringBuilder sb = new StringBuilder(string.Empty);

            if (m_node != null)
            {
                // When the XpsInvertInput parameter is missing or is not an IBitFieldParam, nothing is
                // appended and the method returns an empty string.
                if (m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsInvertInput) is IBitFieldParam xpsDisplayParam)
                {
                    IReadOnlyCollection<IParamField> allFields = xpsDisplayParam.GetAllFields();
                    // The INPUTS header fills the name column with 17 asterisks, puts the title
                    // flush left in the bit column and puts "Bit" over the bit-number column.
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, featureBitFormat, string.Concat(Enumerable.Repeat(BIT_BARRIER, IO_NAME_LENGTH)), "INPUTS", "Bit"));

                    foreach (var field in allFields)
                    {
                        using var fieldvm = FieldVMFactory.Instance.Create(field, null);
                        // A true ValueBool marks the input as inverted with the "~" prefix. The
                        // trailing space keeps the right-aligned label from touching the bit
                        // string, which fills its 19-wide column exactly.
                        string ioHeader = fieldvm.ValueBool ? $"{INVERTED_PREFIX}{fieldvm.Label} " : $"{fieldvm.Label} ";
                        int bitLocation = fieldvm.LeastSignificantBit;
                        // The row is 16 characters: dashes above the input's bit, "+" at it, bars
                        // below it. For bitLocation 3 this gives 12 dashes, "+", then 3 bars,
                        // "------------+|||". Only bitLocation 0–15 gives non-negative counts,
                        // because Enumerable.Repeat throws on a negative count.
                        string newBitString =
                            string.Concat(Enumerable.Repeat(BIT_FIELD_1B, BIT_FEATURE_LENGTH - 1 - bitLocation)) + BIT_SPLIT +
                            string.Concat(Enumerable.Repeat(BIT_FIELD_0B, bitLocation));
                        // The 16-character row is cut into 16/4 = 4 blocks and joined with spaces.
                        // The example becomes "---- ---- ---- +|||", with 3 in the Bit column.
                        List<string> ioBitList = Enumerable.Range(0, newBitString.Length/BIT_BLOCK_LENGTH)
                            .Select(i => newBitString.Substring(i*BIT_BLOCK_LENGTH, BIT_BLOCK_LENGTH)).ToList();
                        string ioBitString = string.Join(" ", ioBitList);
                        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, ioBitFormat, ioHeader, ioBitString,
                            bitLocation.ToString(CultureInfo.InvariantCulture)));
                    }

                    // A row of 16 bars in the same four blocks closes the input diagram, and the
                    // FEATURES header follows it.
                    string verticalBars = string.Concat(Enumerable.Repeat(BIT_FIELD_0B, BIT_FEATURE_LENGTH));
                    List<string> verticalBarsList = Enumerable.Range(0, verticalBars.Length/BIT_BLOCK_LENGTH)
                        .Select(i => verticalBars.Substring(i*BIT_BLOCK_LENGTH, BIT_BLOCK_LENGTH)).ToList();
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, ioBitFormat, string.Empty,
                        string.Join(" ", verticalBarsList), string.Empty));
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, featureBitFormat,
                        string.Concat(Enumerable.Repeat(BIT_BARRIER, IO_NAME_LENGTH)), "FEATURES", string.Empty));

                    // These two rows label the bit columns. Reading each top digit over the bottom
                    // digit gives 15, 14, down to 00, which matches the order the feature rows
                    // print their bits.
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, ioBitFormat, "O|",
                        "1111 1100 0000 0000", string.Empty));
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, ioBitFormat, "N|",
                        "5432 1098 7654 3210", "Out"));
                    // A 19-dash rule spans the bit column, with "Bit" heading the last column for
                    // the feature rows.
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, ioBitFormat,
                        string.Empty, string.Concat(Enumerable.Repeat(
                            BIT_SPLIT_INVALID, BIT_STRING_LENGTH)), "Bit"));

                    // Feature rows are written only when both the XpsOutSrcRegister and XpsInvertOutput
                    // parameters exist as node bit fields. Otherwise the display ends after the
                    // column headers.
                    if (m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsOutSrcRegister) is INodeBitFieldParam xpsFeatureStatus
                        && m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsInvertOutput) is INodeBitFieldParam xpsFeaturesParam)
                    {
                        // The keys are bit positions in the features and status words. A
                        // SortedDictionary prints rows in ascending bit order no matter when each
                        // entry was added, so the advanced entries added later fall between the
                        // basic ones. Every view model created here is owned by this method and
                        // disposed in the loop.
                        var orderedXpsFeatures = new SortedDictionary<int, IParameterVM>
                        {
                            {2, m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatEnable),null, null, null, null, ParamNameFormat.ConfigReport)},
                            {5, m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatNodeStop), null, null, null, null,ParamNameFormat.ConfigReport) },
                            {6, m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatResetTimer),null, null, null, null,ParamNameFormat.ConfigReport) },
                            {11, m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatAtHome),null, null, null, null,ParamNameFormat.ConfigReport)},
                            {14, m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatInPosLimit),null, null, null, null,ParamNameFormat.ConfigReport)},
                            {15, m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatInNegLimit),null, null, null, null,ParamNameFormat.ConfigReport)}
                        };

                        // A non-zero "Advanced" field of OptionRegister adds five more feature rows
                        // at bits 4, 7, 8, 12 and 13. None of these clash with the basic keys, so
                        // Add cannot throw for a duplicate key.
                        if (m_node.TryGetField(ParameterKeys.OptionRegister, "Advanced", out var advanced) &&
                            advanced.Value != 0)
                        {
                            orderedXpsFeatures.Add(4,m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatTrigger),null, null, null, null,ParamNameFormat.ConfigReport));
                            orderedXpsFeatures.Add(7,m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatAttn0),null, null, null, null,ParamNameFormat.ConfigReport));
                            orderedXpsFeatures.Add(8,m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatAttn1),null, null, null, null,ParamNameFormat.ConfigReport));
                            orderedXpsFeatures.Add(12,m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatPosTorqueFoldback),null, null, null, null,ParamNameFormat.ConfigReport));
                            orderedXpsFeatures.Add(13,m_paramViewModelFactory.Create(m_node, m_node.NodeParameters.FirstOrDefault(p => p.ParamKey == ParameterKeys.XpsFeatNegTorqueFoldback),null, null, null, null,ParamNameFormat.ConfigReport));
                        }

                        foreach (KeyValuePair<int, IParameterVM> pair in orderedXpsFeatures)
                        {
                            // Dropping the "XPS Feature " prefix shortens each label to fit the
                            // 17-wide name column.
                            string paramLabel = pair.Value.Label.Replace("XPS Feature ", string.Empty);

                            // ValueRaw is resized to exactly 4 bytes, padded with zeros or cut,
                            // because BitConverter.ToInt32 needs 4 bytes. It is read in the
                            // machine's byte order. The mask is 2 to the power of the key, so bit
                            // 5 tests 32, and a set bit adds the "~" prefix to the label.
                            byte[] featureSt = xpsFeaturesParam.ValueRaw;
                            Array.Resize(ref featureSt, 4);
                            string featureAccel = (BitConverter.ToInt32(featureSt) & (int)Pow(2, pair.Key)) == 0
                                ? paramLabel
                                : $"{INVERTED_PREFIX}{paramLabel}";

                            byte[] statusSt = xpsFeatureStatus.ValueRaw;
                            Array.Resize(ref statusSt, 4);
                            // A set status bit appends "< ", and a clear one appends two spaces,
                            // so every label plus marker keeps the same width.
                            string featureAccelStatus = (BitConverter.ToInt32(statusSt) & (int)Pow(2, pair.Key)) == 0
                                ? "  "
                                : $"{FEATURE_STATUS_STRING} ";

                            // The loop builds the feature's 16-bit value from bit 15 down to bit
                            // 0, matching the column labels above.
                            string bitString = string.Empty;
                            // Combine sections
                            for (int i = BIT_FEATURE_LENGTH - 1; i >= 0; i--)
                            {
                                // The view model's Value string is parsed as hexadecimal. For
                                // example, "24" is 0x24 = bits 5 and 2, which gives
                                // "oooooooooo*oo*oo" and then "oooo oooo oo*o o*oo" after
                                // blocking.
                                bitString += (Convert.ToInt32(pair.Value.Value, 16) & (int)Pow(2, i)) != 0
                                    ? BIT_FIELD_1
                                    : BIT_FIELD_0;
                            }

                            List<string> featureBitList = Enumerable.Range(0, bitString.Length/BIT_BLOCK_LENGTH)
                                .Select(i => bitString.Substring(i*BIT_BLOCK_LENGTH, BIT_BLOCK_LENGTH)).ToList();
                            string featureBitString = string.Join(" ", featureBitList);

                            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, ioBitFormat,
                                featureAccel + featureAccelStatus, featureBitString, pair.Key));

                            // Each feature view model is disposed right after its row is written,
                            // since nothing else holds it.
                            pair.Value.Dispose();
                        }
                    }
                }
            }

            string data = sb.ToString();

            // AppendLine ended every row with a line break. Removing the last one stops the value
            // from ending with a blank line when it is printed under its label.
            if (data.EndsWith("\r\n", StringComparison.InvariantCultureIgnoreCase))
            {
                data = data.Remove(data.LastIndexOf("\r\n", StringComparison.InvariantCultureIgnoreCase));
            }

            return data;
        }

        /// <summary>
        /// Fills the report item list with reports associated with a certain parameter-group
        /// </summary>
        /// <param name="paramTable">Report item list to fill</param>
        /// <param name="group">Group to target for report-sections</param>
        /// <returns>True if the section was populated</returns>
        private bool FillDictionaryWithParamGroup(IList<IReportItem> paramTable, ParamGroups group)
        {
            bool itemsAdded = false;

            // A null group dictionary or node, or a group the node has no parameters for, adds
            // nothing and returns false. SetupIoInfo uses that false to skip the XPS display.
            if (m_paramGroupDict != null && m_paramGroupDict.ContainsKey(group) && m_node != null)
            {
                // Keys are sorted by their numeric value, so items within a section always appear
                // in parameter-number order, whatever order NodeParameters had.
                foreach (ParameterKeys key in m_paramGroupDict[group].OrderBy(x => (ushort)x).ToList())
                {
                    // A key that the node can no longer resolve is skipped without adding an item.
                    if (m_node.TryGetParamBase(key, out INodeParameterBase param))
                    {
                        using IParameterVM paramViewModel = GetParameterVM(key);
                        string label = paramViewModel.Label;

                        string? advancedInfo = null;
                        // Factory access adds a details line, for example "Key=<description>
                        // Drv#=12 P#=300 R/W=RW AcsLvl=2". Key, Drv# and P# are left out when the
                        // description is empty, the drive index is ushort.MaxValue, or the key is
                        // Invalid.
                        if (m_node.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
                        {
                            advancedInfo =
                                $"{(!string.IsNullOrEmpty(param.Description) ? $"Key={param.Description} " : string.Empty)}" +
                                $"{(param.DriveParamIndex() != ushort.MaxValue ? $"Drv#={param.DriveParamIndex()} " : string.Empty)}" +
                                $"{(param.ParamKey != ParameterKeys.Null ? $"P#={(ushort) param.ParamKey} " : string.Empty)}" +
                                $"R/W={(paramViewModel.CanModify ? "RW" : "RO")} " +
                                $"{$"AcsLvl={(ushort) param.AccessLevel}"}";
                        }

                        // Label and value are copied into the report item before the view model is
                        // disposed at the end of this block. Each visible field becomes a child
                        // item whose value is its state and location info joined by a space.
                        IReportItem reportItem = new ReportItem(label, paramViewModel.Value, advancedInfo);
                        IList<(string Label, string State, string NameOfField)> fields =
                            GetFieldsFromParameter(paramViewModel);

                        foreach ((string fieldLabel, string fieldState, string fieldLocInfo) in fields)
                        {
                            reportItem.Items.Add(new ReportItem(fieldLabel, $"{fieldState} {fieldLocInfo}"));
                        }

                        paramTable.Add(reportItem);
                        // True once any parameter of the group produced an item, even if that item
                        // has no fields.
                        itemsAdded = true;
                    }
                }
            }

            return itemsAdded;
        }

        /// <summary>
        /// Get the list of fields from a given parameter.
        /// </summary>
        /// <param name="paramViewModel"></param>
        /// <returns></returns>
        private static IList<(string Label, string State, string LocationInfo)> GetFieldsFromParameter(
            IParameterVM paramViewModel)
        {
            IList<(string Label, string State, string LocationInfo)> fields =
                new List<(string, string, string)>();
            // Only visible fields are kept, but every field view model is disposed. Its strings
            // are copied into the tuple first, so the returned list holds no disposed objects.
            foreach (IFieldVM fieldVM in paramViewModel.GetAllFields())
            {
                if (fieldVM.Visible)
                {
                    fields.Add((fieldVM.Label, fieldVM.State, fieldVM.LocationInfo));
                }

                fieldVM.Dispose();
            }

            return fields;
        }

        /// <summary>
        /// Gets the ICommand bound to the wrapper C-Style function for generating
        /// a config report at will
        /// </summary>
        public ICommand SavePrompt => m_configReportSavePrompt;

        /// <summary>
        /// Function to wrap the save-prompt and file save-checking performed
        /// on request from the user.
        /// </summary>
        private void SavePromptCmd()
        {
            // The prompt starts with an empty file name and the ".txt" extension, and overwrite
            // handling follows the user's setting. Cancel leaves everything untouched.
            Result result = m_recentFileManager.PromptSave(string.Empty, FILE_EXTENSION, OverwriteBehavior.UseSetting);
            if (result == Result.Cancel)
            {
                return;
            }

            // The manager's ActiveFile is taken as the chosen path. Without one, the command
            // throws instead of silently skipping the save.
            if (m_recentFileManager.ActiveFile != null)
            {
                this.SaveConfigReport(m_recentFileManager!.ActiveFile!);
            }
            else
            {
                throw new InvalidOperationException("Configuration report could not be saved");
            }
        }

        /// <summary>
        /// Saves the current report sections to a given file
        /// </summary>
        /// <param name="filePath">File path of where to place the report</param>
        internal void SaveConfigReport(string filePath)
        {
            StringBuilder sb = new StringBuilder();

            // The file is built from the stored report, not a fresh one, so it matches what was
            // last generated. Exception-history sections use their own writer because they carry a
            // note and a second item list.
            foreach (IReportSection section in GetCurrentReportSections())
            {
                if (section is IExceptionHistorySection exceptionHistorySection)
                {
                    BuildExceptionHistorySectionText(sb, exceptionHistorySection);
                }
                else
                {
                    BuildReportSectionText(sb, section);
                }
            }

            string fileContents = sb.ToString();

            // File.WriteAllText creates the file or replaces its whole contents, so an earlier
            // report at the same path is overwritten.
            File.WriteAllText(filePath, fileContents);
        }

        /// <summary>
        /// Utility function for building a string section for a report section to place
        /// in a string
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="section"></param>
        private void BuildReportSectionText(StringBuilder sb, IReportSection section)
        {
            // Sections with no items are left out entirely, title included. This is how
            // factory-only, LPB and missing-group sections disappear from the file.
            if (section.ReportItems.Count < 1)
                return;

            sb.AppendLine(section.Title);
            BuildReportItemsText(sb, section.ReportItems, 0);
            sb.AppendLine();
        }

        /// <summary>
        /// Utility function for building a string section for a report section to place
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="reportItems"></param>
        /// <param name="depth"></param>
        private void BuildReportItemsText(StringBuilder sb, IList<IReportItem> reportItems, int depth = 0)
        {
            foreach (IReportItem reportItem in reportItems)
            {
                //add tab indentation
                sb.Append(new string('\t', depth));

                // The XPS display value spans many lines, so it is printed under its label, not
                // after a tab. It also has no advanced-info line.
                if (reportItem.Label.Equals(XPS_DISPLAY_LABEL, StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendLine(reportItem.Label + "\n" + reportItem.Value);
                }
                else
                {
                    // Ordinary items print as label, tab, value. The factory details line follows
                    // without indentation.
                    sb.AppendLine(reportItem.Label + "\t" + reportItem.Value);

                    //add advanced info
                    if (reportItem.AdvancedInfo != null)
                    {
                        sb.AppendLine(reportItem.AdvancedInfo);
                    }
                }

                // Child items, such as a parameter's fields, are written one tab deeper than their
                // parent. Because the recursion goes through Items, any depth of nesting is
                // indented.
                BuildReportItemsText(sb, reportItem.Items, depth + 1);
            }
        }

        /// <summary>
        /// Utility function for building a string section for an exception history 
        /// report section to place in a string
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="exceptionHistorySection"></param>
        private void BuildExceptionHistorySectionText(StringBuilder sb,
            IExceptionHistorySection exceptionHistorySection)
        {
            sb.AppendLine(exceptionHistorySection.Title);

            // The note line is written only when it has visible text. The no-exceptions
            // placeholder relies on it, since that section has no items.
            if (!string.IsNullOrWhiteSpace(exceptionHistorySection.Note))
            {
                // Old errors have empty labels, so after the tab their lines hold only the
                // description. They are written before the timestamped current errors.
                sb.AppendLine("\t" + exceptionHistorySection.Note);
            }

            //report old errors first (back of list)
            BuildReportItemsText(sb, exceptionHistorySection.OldErrors, 0);

            //report current errors
            BuildReportItemsText(sb, exceptionHistorySection.ReportItems, 0);
            
            sb.AppendLine();
        }

        /// <summary>
        /// Creates a PARAMETER VIEW MODEL for the config report.  Combination of Factories,
        /// Parameters from Node and some local customization.
        /// </summary>
        /// <param name="key">Parameter enum for the Parameter</param>
        /// <returns></returns>
        private IParameterVM GetParameterVM(ParameterKeys key)
        {
            // Without a node, an empty view model named after the key is returned, so callers
            // always receive an object to read and dispose.
            if (m_node == null)
                return new ParamEmptyVM(key.ToString());

            IParameterVM param;

            switch (key)
            {
                case ParameterKeys.BldrVersionString:
                    param = new BootloaderStringVM(m_node, "Bootloader Version");
                    break;

                case ParameterKeys.FirmwareVersion:
                    param = new FirmwareStringVM(m_node, m_paramViewModelFactory, "Firmware Version");
                    break;

                // The label shows the time allowed at three times the current limit. For example,
                // a RmsLimit of 2.5 gives "Max. Time @ 7.5 amperes", and the "0.#" format
                // keeps at most one decimal, so 1.234 × 3 gives "3.7". Without a RmsLimit
                // parameter, the generic text is used.
                case ParameterKeys.RmsTc:
                    string rmsTcLabel = "Max Time @ 3x RMS Current Limit";
                    if (m_node.TryGetParam(ParameterKeys.RmsLimit, out IParameter<double> currentLimit))
                    {
                        rmsTcLabel = $"Max. Time @ {(3 * currentLimit.Value):0.#} amperes";
                    }

                    param = m_paramViewModelFactory.TryCreate(m_node, key, ParamNameFormat.DisplayLong, null, rmsTcLabel).Item2;
                    break;

                // This works the same way as the case above, but reads RmsLimitMsp for the
                // RmsTcMsp parameter.
                case ParameterKeys.RmsTcMsp:
                    string rmsTcMspLabel = "Max Time @ 3x RMS Current Limit";
                    if (m_node.TryGetParam(ParameterKeys.RmsLimitMsp, out IParameter<double> mspCurrentLimit))
                    {
                        rmsTcMspLabel = $"Max. Time @ {(3 * mspCurrentLimit.Value):0.#} amperes";
                    }

                    param = m_paramViewModelFactory.TryCreate(m_node, key, ParamNameFormat.DisplayLong, null, rmsTcMspLabel).Item2;
                    break;

                // The I/O configuration display is switched to the application view mode before it
                // is read.
                case ParameterKeys.IOConfigDisplay:
                    param = m_paramViewModelFactory.TryCreate(m_node, key, ParamNameFormat.ConfigReport).Item2;
                    param.ParamViewMode = ParamViewMode.Application;
                    break;

                // Only the EtherCAT and IP-native node IDs get the "Following Error Limit" title.
                // Every other node passes null, as the other default-title calls do.
                case ParameterKeys.TrackingErrorLimit:
                    string maxfetitle = m_node.NodeID is cliNodeIds.NODEID_EC ||
                                        m_node.NodeID is cliNodeIds.NODEID_IP_NATIVE
                        ? "Following Error Limit"
                        : null;
                    param = m_paramViewModelFactory.TryCreate(m_node, key, ParamNameFormat.DisplayLong, null, maxfetitle).Item2;
                    break;

                default:
                    // TryCreate returns a tuple, and only its view-model part (Item2) is used.
                    param = m_paramViewModelFactory.TryCreate(m_node, key, ParamNameFormat.ConfigReport).Item2;
                    break;
            }

            // Refreshing before returning makes the label and value reflect the node's current
            // parameter value when the report is built.
            param.Refresh();
            return param;
        }

        /// <summary>
        /// To be called by any code that wants to release all UI resources registered
        /// with this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The m_disposed flag makes repeated Dispose calls do nothing. Only the node view
            // model is released, because the parameter and field view models were already disposed
            // where they were used.
            if (m_disposed)
                return;

            if (disposing)
            {
                m_nodeViewModel?.Dispose();
            }

            m_disposed = true;
        }

        /// <summary>
        /// Disposes the ViewModel
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The object is fully cleaned up by Dispose, so a finalizer run is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Collect all of the port-names for the networkTree
        /// </summary>
        /// <param name="networkTree"></param>
        /// <returns></returns>
        private static IEnumerable<string> CapturePortNames(INetworkTree networkTree)
        {
            // As an iterator, this reads the Networks collection again each time PortNames is
            // enumerated, not once at construction.
            foreach (var network in networkTree.Networks)
            {
                yield return network.Name;
            }
        }
    }
}
