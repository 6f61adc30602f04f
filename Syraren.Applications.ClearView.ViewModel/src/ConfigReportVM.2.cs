/*
 * Builds a plain-text configuration report for one node and saves it through a save prompt. The
 * constructor sorts the node's parameters into lists by group, and keeps the node, its view model,
 * the parameter view-model factory and a recent-file manager in read-only fields.
 * GetReportSections calls the Setup methods in a fixed order, and most of them fill a section from
 * one group via FillDictionaryWithParamGroup. SaveConfigReport then turns those sections into
 * tab-indented text and writes the file. Without a node, only the port and software-version
 * sections get content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows.Input;
using System.IO;

// Syraren Assemblies
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.ViewModel.Common;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.ViewModel.Connection;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Utilities.RecentFiles;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class ConfigReportVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Parameters left out of the group lists built in the constructor, so they never appear in
        /// any grouped section, whichever group they belong to.
        /// </summary>
        internal static readonly ICollection<ParameterKeys> IGNORED_PARAMS = new HashSet<ParameterKeys>
        {
            ParameterKeys.P_HW_PLATFORM_MAX,
            ParameterKeys.P_INCREMENTAL_FEEDBACK
        };

        /// <summary>
        /// Label of the report item that holds a multi-line bit diagram; BuildReportItemsText
        /// matches on it to put the value below the label rather than after a tab.
        /// </summary>
        private const string XPS_DISPLAY_LABEL = "XPS Display";
        private const string FileExtension = ".txt";
        /// <summary>
        /// Save-dialog filters handed to the recent-file manager; the text filter comes first,
        /// before the all-files filter.
        /// </summary>
        private static readonly string[] FileFilter = {
            "Text Files (*.txt)|*.txt",
            "All files (*.*)|*.*"
        };

        /// <summary>
        /// Null when no node was supplied; every Setup method that reads the node checks it first.
        /// </summary>
        private readonly INode m_node;
        private readonly NodeVM m_nodeViewModel;
        private readonly IParamVMFactory m_paramViewModelFactory;
        /// <summary>
        /// Group-to-keys index built once in the constructor and left null without a node;
        /// FillDictionaryWithParamGroup reads it and sorts each list by key value at report time.
        /// </summary>
        private readonly Dictionary<ParamGroups, IList<ParameterKeys>> m_paramGroupDict;
        private readonly RelayCommand m_configReportSavePrompt;
        private readonly IRecentFileManager m_recentFileManager;

        #region Constructors
        /// <summary>
        /// Uses the network tree's active node when the object is built, so a later change of
        /// active node does not affect this instance.
        /// </summary>
        public ConfigReportVM()
            : this(ClearView.Instance.NetworkTree,
                    ClearView.Instance.NetworkTree.ActiveNode,
                    ParamVMFactory.Instance,
                    ClearView.Instance.Settings)
        {
        }

        internal ConfigReportVM(INode node)
            : this(ClearView.Instance.NetworkTree,
                    node,
                    ParamVMFactory.Instance,
                    ClearView.Instance.Settings)
        {
        }

        internal ConfigReportVM(INetworkTree networkTree,
                                IParamVMFactory paramViewModelFactory,
                                Settings.PersistentAppSettings settings)
            : this(networkTree,
                    networkTree.ActiveNode,
                    paramViewModelFactory,
                    settings)
        {
        }

        /// <summary>
        /// Main constructor that the others chain to; the group index and node view model exist
        /// only when node is non-null.
        /// </summary>
        internal ConfigReportVM(INetworkTree networkTree,
                                INode node,
                                IParamVMFactory paramViewModelFactory,
                                Settings.PersistentAppSettings settings)
        {
            m_paramViewModelFactory = paramViewModelFactory;

            if (node != null)
            {
                m_node = node;
                m_nodeViewModel = new NodeVM(networkTree, m_node);

                // Each parameter not in IGNORED_PARAMS and not in group None is added to its
                // group's list, in the order the node lists its parameters; a list is made when
                // its group is first seen.
                m_paramGroupDict = new Dictionary<ParamGroups, IList<ParameterKeys>>();
                foreach (IParameterBase p in m_node.Parameters)
                {
                    if(IGNORED_PARAMS.Contains(p.ParameterKey))
                    {
                        continue;
                    }

                    ParamGroups group = p.ParamGroup;
                    if (group != ParamGroups.None)
                    {
                        if (!m_paramGroupDict.ContainsKey(group))
                        {
                            m_paramGroupDict[group] = new List<ParameterKeys>();
                        }
                        m_paramGroupDict[group].Add(p.ParameterKey);
                    }
                }
            }

            ConfigReportSettings = settings.ConfigReportSettings;
            // CapturePortNames is an iterator, so this stores a lazy sequence that reads
            // networkTree.Networks again each time it is enumerated, not a list taken now.
            PortNames = CapturePortNames(networkTree);

            m_recentFileManager = new RecentFileManager(FileFilter,
                                                        "Syraren.Applications.ClearView",
                                                        "RecentConfigReportFiles",
                                                        maxFileListCount: 10,
                                                        userDataSharedFolder: Environment.SpecialFolder.CommonApplicationData,
                                                        resolveFiles: true);

            // The save command can run only when a node exists and has at least one parameter; the
            // null-conditional plus "== true" makes a missing node count as false.
            m_configReportSavePrompt = new RelayCommand(
                _SavePrompt,
                () => (m_node?.Parameters.Any() == true));
        }
        #endregion // Constructors

        #region Public Properties

        /// <summary>
        /// Both node properties yield null when no node was supplied, because the node view model
        /// is then null.
        /// </summary>
        public string NodeLabel => m_nodeViewModel?.NodeLabel;

        public NodeStateEnum? NodeState => m_nodeViewModel?.NodeState;

        private IEnumerable<string> PortNames { get; }

        public ConfigReportSettings ConfigReportSettings { get; }

        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// Yields one name per network, in the order the tree lists them; nothing runs until the
        /// sequence is enumerated.
        /// </summary>
        private static IEnumerable<string> CapturePortNames(INetworkTree networkTree)
        {
            foreach (INetwork network in networkTree.Networks)
            {
                yield return network.Name;
            }
        }

        /// <summary>
        /// Joins all port names with ", " into one item, for example "COM3, COM5"; with no networks
        /// the value is an empty string.
        /// </summary>
        internal IReportSection SetupPortInfo()
        {
            IReportSection sectionPort = new ReportSection("Port Information:");
            sectionPort.ReportItems.Add(new ReportItem("Serial Port(s):", string.Join(", ", PortNames)));

            return sectionPort;
        }

        /// <summary>
        /// Shows the stored file name with an ".mtr" suffix, or a placeholder when there is no
        /// node, no file-name parameter or an empty name.
        /// </summary>
        internal IReportSection SetupFileInfo()
        {
            IReportSection sectionFile = new ReportSection("File Information:");

            if (m_node != null
                && m_node.TryGetParam(ParameterKeys.P_FILENAME, out IParameter<string> fileName)
                && !String.IsNullOrEmpty(fileName.Value))
            {
                string modifiedSavedFileName = $"{fileName.Value}.mtr";

                m_node.TryGetParam(ParameterKeys.P_MOTOR_FILE_MODIFIED_COUNT, out IParameter<uint> numMotorParamModifications);
                // A missing modification-count parameter is treated as modified; for example a
                // count of 0 gives "name.mtr" and a count of 2 gives "name.mtr (Modified!)".
                if (numMotorParamModifications == null || numMotorParamModifications.Value >= 1)
                {
                    modifiedSavedFileName += " (Modified!)";
                }
                sectionFile.ReportItems.Add(new ReportItem("File Name", modifiedSavedFileName));
            }
            else
            {
                sectionFile.ReportItems.Add(new ReportItem("File Name", "*Unsaved Motor File*"));
            }

            // The user-ID item is added only when that parameter exists; a null value is shown as
            // an empty string.
            if (m_node != null
                && m_node.TryGetParam(ParameterKeys.P_MOTOR_USERID, out IParameter<string> userId))
            {
                sectionFile.ReportItems.Add(new ReportItem("User ID", userId.Value ?? String.Empty));
            }

            return sectionFile;
        }

        internal IReportSection SetupDriveInfo()
        {
            IReportSection sectionDrive = new ReportSection("Drive Information:");

            // Needs both the node and its view model, because the node type and state are read
            // from the view model.
            if (m_nodeViewModel != null && m_node != null)
            {
                // The Model item needs both vendor parameters; view models are created from them
                // and disposed when the block ends.
                if (m_node.TryGetParamBase(ParameterKeys.P_VENDOR_ID, out IParameterBase vendorParam) &&
                    m_node.TryGetParamBase(ParameterKeys.P_VENDOR_MODEL, out IParameterBase vendorModelParam))
                {
                    using (IParameterVM vendorParamVM = m_paramViewModelFactory.Create(m_node, vendorParam))
                    {
                        using (IParameterVM vendorModelVM = m_paramViewModelFactory.Create(m_node, vendorModelParam))
                        {
                            // Stops at the first field labelled "Vendor" whose numeric value is a
                            // key of VendorIdToName; a value outside that table adds no Model
                            // item.
                            foreach (IFieldVM field in vendorParamVM.GetAllFields())
                            {
                                if (field.Label.Equals("Vendor") &&
                                    VendorIdToName.TryGetValue(field.ValueUInt, out string vendorName))
                                {
                                    sectionDrive.ReportItems.Add(new ReportItem("Model", $"{vendorName} {vendorModelVM.Value}"));
                                    break;
                                }
                            }
                        }
                    }
                }

                sectionDrive.ReportItems.Add(new ReportItem("Online State", $"{m_nodeViewModel.NodeState}"));

                FillDictionaryWithParamGroup(sectionDrive.ReportItems, ParamGroups.Drive);

                // Direction polarity is reported for node types other than the two listed, and
                // only if the node has that int parameter; a negative value shows "Reversed", zero
                // or more shows "Normal".
                if (m_nodeViewModel.NodeType != cliIInfo._nodeTypes.CLEARVIEWTM &&
                    m_nodeViewModel.NodeType != cliIInfo._nodeTypes.SCALAR_0A &&
                        m_node.TryGetParam(ParameterKeys.P_PWM_ALT_DIR, out IParameter<int>? pwmAltDir))
                {
                    sectionDrive.ReportItems.Add(new ReportItem("Direction Polarity", pwmAltDir.Value < 0 ? "Reversed" : "Normal"));
                }
            }
            return sectionDrive;
        }

        /// <summary>
        /// Returns a section whose Note changes with the content: the timestamp note when there are
        /// entries, or a no-exceptions message when there is no view model or the history is empty.
        /// </summary>
        internal IExceptionHistorySection SetupExceptionHistory()
        {
            if (m_nodeViewModel != null)
            {
                IList<ErrorObject> exceptionInfo = m_nodeViewModel.ExceptionHistory();
                if (exceptionInfo.Count > 0)
                {
                    IExceptionHistorySection sectionException = new ExceptionHistorySection("Exception History:", "(Note: Exception timestamps are cleared upon node restart and/or power-cycle.)");
                    // Visible entries are listed with their timestamp as the label; other entries
                    // go to OldErrors with an empty label, and those are printed before the
                    // visible ones.
                    foreach (ErrorObject item in exceptionInfo)
                    {
                        string errorTime = item.ErrorTime;
                        if (item.Visible)
                        {
                            sectionException.ReportItems.Add(new ReportItem(errorTime, item.ShortDescription));
                        }
                        else
                        {
                            //Add item the the exception objects.
                            sectionException.OldErrors.Add(new ReportItem(string.Empty, item.ShortDescription));
                        }
                    }
                    return sectionException;
                }
            }
            return new ExceptionHistorySection("Exception History:", "* No Exceptions in the History Log *");
        }

        /// <summary>
        /// The Motor group parameters come first; the motor-type item is added only on the
        /// WARP_HSOC hardware platform, and only when the field value has a state name.
        /// </summary>
        internal IReportSection SetupMotorInfo()
        {
            IReportSection sectionMotor = new ReportSection("Motor Information:");

            FillDictionaryWithParamGroup(sectionMotor.ReportItems, ParamGroups.Motor);

            // The field value is looked up in the field's state dictionary, so a value with no
            // named state adds nothing rather than a raw number.
            if (m_node != null && m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.WARP_HSOC &&
                m_node.TryGetField(ParameterKeys.P_INFO_INTERNAL_APP, "MotorType", out IParamField motorTypeField) &&
                    motorTypeField.States.FieldStatesDictionary.TryGetValue(motorTypeField.Value, out string motorType))
            {
                sectionMotor.ReportItems.Add(new ReportItem("Motor Type", motorType));
            }
            return sectionMotor;
        }

        internal IReportSection SetupCommutationSetup()
        {
            IReportSection sectionCommutation = new ReportSection("Commutation Startup:");

            FillDictionaryWithParamGroup(sectionCommutation.ReportItems, ParamGroups.Commutation);

            return sectionCommutation;
        }

        internal IReportSection SetupTuningInfo()
        {
            IReportSection sectionTuning = new ReportSection("Tuning Information:");

            FillDictionaryWithParamGroup(sectionTuning.ReportItems, ParamGroups.Tuning);

            return sectionTuning;
        }

        internal IReportSection SetupFoldbackInfo()
        {
            IReportSection sectionFoldback = new ReportSection("Foldback Information:");

            FillDictionaryWithParamGroup(sectionFoldback.ReportItems, ParamGroups.Foldback);

            return sectionFoldback;
        }

        /// <summary>
        /// The first monitor channel is reported only when all three of its parameters exist; the
        /// second is added only for the two node types in the switch.
        /// </summary>
        internal IReportSection SetupMonitorPortInfo()
        {
            IReportSection sectionMonitorPort = new ReportSection("Monitor Port:");

            if (m_nodeViewModel != null && m_node != null)
            {
                if (m_node.TryGetParam(ParameterKeys.P_MP_FEEDBACK,
                                out IParameter<ushort> mpFbkParam) &&
                    m_node.TryGetParamBase(ParameterKeys.P_MP_ACTUAL_AMP_GAIN,
                                out IParameterBase mpGainParam) &&
                    m_node.TryGetParamBase(ParameterKeys.P_MP_FILTER_TIME_CONSTANT,
                                out IParameterBase mpFltrTimeConstParam))
                {
                    // The three view models give the label, units and formatted value, and are
                    // disposed together when the using block ends.
                    using (IParameterVM mpFeedbackVM = m_paramViewModelFactory.Create(m_node, mpFbkParam))
                    using (IParameterVM mpGainVM = m_paramViewModelFactory.Create(m_node, mpGainParam))
                    using (IParameterVM mpTimeConstVM = m_paramViewModelFactory.Create(m_node, mpFltrTimeConstParam))
                    {
                        sectionMonitorPort.ReportItems.Add(new ReportItem("Monitor Variable", mpFeedbackVM.Label));
                        sectionMonitorPort.ReportItems.Add(new ReportItem($"Monitor Amplitude ({mpGainVM.Units})", mpGainVM.Value));
                        sectionMonitorPort.ReportItems.Add(new ReportItem($"Monitor Filter ({mpTimeConstVM.Units})", mpTimeConstVM.Value));
                    }
                }

                switch (m_nodeViewModel.NodeType)
                {
                    case cliIInfo._nodeTypes.CLEARVIEWTM:
                    case cliIInfo._nodeTypes.SCALAR_0A:
                        if (m_node.TryGetParam(ParameterKeys.P_MP_FEEDBACK_1,
                                        out IParameter<ushort> mp1FbkParam) &&
                            m_node.TryGetParamBase(ParameterKeys.P_MP_ACTUAL_AMP_1_GAIN,
                                        out IParameterBase mp1GainParam) &&
                            m_node.TryGetParamBase(ParameterKeys.P_MP_FILTER_1_TIME_CONSTANT,
                                        out IParameterBase mp1FltrTimeConstParam))
                        {
                            using (IParameterVM mp1FeedbackVM = m_paramViewModelFactory.Create(m_node, mp1FbkParam))
                            using (IParameterVM mp1GainVM = m_paramViewModelFactory.Create(m_node, mp1GainParam))
                            using (IParameterVM mp1TimeConstVM = m_paramViewModelFactory.Create(m_node, mp1FltrTimeConstParam))
                            {
                                sectionMonitorPort.ReportItems.Add(new ReportItem("Monitor Variable 1", mp1FeedbackVM.Label));
                                sectionMonitorPort.ReportItems.Add(new ReportItem($"Monitor Amplitude 1 ({mp1GainVM.Units})", mp1GainVM.Value));
                                sectionMonitorPort.ReportItems.Add(new ReportItem($"Monitor Filter 1 ({mp1TimeConstVM.Units})", mp1TimeConstVM.Value));
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return sectionMonitorPort;
        }

        /// <summary>
        /// Builds the sections in print order: the port section comes first and the
        /// software-version section last. When there is no node, only these two are returned.
        /// </summary>
        public List<IReportSection> GetReportSections()
        {
            var reportSections = new List<IReportSection> { SetupPortInfo() };

            if (m_node != null) //If no node, show just port information
            {
                reportSections.Add(SetupFileInfo());
                reportSections.Add(SetupDriveInfo());
                reportSections.Add(SetupExceptionHistory());

                // The motor section is a gate: when it is empty, the motor, commutation, tuning,
                // foldback, monitor, special, backup, safety and configuration sections are all
                // left out, while the sections that follow are still added.
                IReportSection section = SetupMotorInfo();
                if (section.ReportItems.Count > 0)
                {
                    reportSections.Add(section);
                    reportSections.Add(SetupCommutationSetup());
                    reportSections.Add(SetupTuningInfo());
                    reportSections.Add(SetupFoldbackInfo());
                    reportSections.Add(SetupMonitorPortInfo());
                    reportSections.Add(SetupSpecialFunctionInfo());
                    reportSections.Add(SetupLpbFunctionInfo());
                    reportSections.Add(SetupSafetyInfo());
                    reportSections.Add(SetupConfigurationInfo());
                }
                reportSections.Add(SetupMotionConstraintsInfo());
                reportSections.Add(SetupHomingInfo());
                reportSections.Add(SetupIoInfo());
                reportSections.Add(SetupStatusInfo());
                reportSections.Add(SetupModeInfo());
                reportSections.Add(SetupMiscellaneousInfo());
                reportSections.Add(SetupFactoryInfo());
                reportSections.Add(SetupNonDisplayInfo());

            }
            reportSections.Add(SetupSoftwareVersionInfo());
            return reportSections;
        }

        internal IReportSection SetupSpecialFunctionInfo()
        {
            IReportSection specialFunctionSection = new ReportSection("Special Functions:");

            FillDictionaryWithParamGroup(specialFunctionSection.ReportItems, ParamGroups.Special);

            return specialFunctionSection;
        }

        /// <summary>
        /// Filled only when the node has the option-register parameter and the vendor parameter's
        /// "LPB Enabled" field is non-zero; otherwise it stays empty and is skipped when saved.
        /// </summary>
        internal IReportSection SetupLpbFunctionInfo()
        {
            IReportSection lpbFunctionSection;
            if (m_node != null)
            {
                lpbFunctionSection = new ReportSection("Logic Power Backup Torque");

                if (m_node.Parameters.Any(x => x.ParameterKey == ParameterKeys.P_MN_OPTION_REG) &&
                    m_node.TryGetField(ParameterKeys.P_VENDOR_ID, "LPB Enabled", out IParamField lpbField))
                {
                    if (lpbField.Value != 0)
                    {
                        FillDictionaryWithParamGroup(lpbFunctionSection.ReportItems, ParamGroups.LogicPowerBackup);
                    }
                }
            }
            else
            {
                lpbFunctionSection = new ReportSection("Logic Power Backup");
            }

            return lpbFunctionSection;
        }

        internal IReportSection SetupSafetyInfo()
        {
            IReportSection safetySection = new ReportSection("Safety Setup:");

            FillDictionaryWithParamGroup(safetySection.ReportItems, ParamGroups.Safety);

            return safetySection;
        }

        internal IReportSection SetupConfigurationInfo()
        {
            IReportSection configurationSection = new ReportSection("Configuration Settings:");

            FillDictionaryWithParamGroup(configurationSection.ReportItems, ParamGroups.Configuration);

            return configurationSection;
        }

        internal IReportSection SetupMotionConstraintsInfo()
        {
            IReportSection sMotionConstraints = new ReportSection("Motion Constraints:");

            FillDictionaryWithParamGroup(sMotionConstraints.ReportItems, ParamGroups.Motion);

            return sMotionConstraints;
        }

        internal IReportSection SetupHomingInfo()
        {
            IReportSection homingSection = new ReportSection("Homing Information:");

            FillDictionaryWithParamGroup(homingSection.ReportItems, ParamGroups.Homing);

            return homingSection;
        }

        internal IReportSection SetupIoInfo()
        {
            IReportSection sIO = new ReportSection("I/O Information:");

            if (m_node != null)
            {
                // The display item is added only when the IO group added at least one parameter
                // and the node has a parameter whose key value is 391; it is appended after the IO
                // parameters.
                if (FillDictionaryWithParamGroup(sIO.ReportItems, ParamGroups.IO) &&
                    m_node.Parameters.Any(x => (int)x.ParameterKey == 391)
                    )
                {
                    sIO.ReportItems.Add(new DisplayReportItem(XPS_DISPLAY_LABEL, XPSDisplayString()));
                }
            }
            return sIO;
        }

        internal IReportSection SetupStatusInfo()
        {
            IReportSection statusSection = new ReportSection("Status Information:");

            FillDictionaryWithParamGroup(statusSection.ReportItems, ParamGroups.Status);

            return statusSection;
        }

        internal IReportSection SetupModeInfo()
        {
            IReportSection sMode = new ReportSection("Mode Information:");

            FillDictionaryWithParamGroup(sMode.ReportItems, ParamGroups.Mode);

            return sMode;
        }

        internal IReportSection SetupMiscellaneousInfo()
        {
            IReportSection sMisc = new ReportSection("Miscellaneous:");

            FillDictionaryWithParamGroup(sMisc.ReportItems, ParamGroups.Misc);

            return sMisc;
        }

        /// <summary>
        /// Filled only at factory access level; at other levels the section is empty, so
        /// BuildReportSectionText leaves it out of the file.
        /// </summary>
        internal IReportSection SetupFactoryInfo()
        {
            IReportSection sFact = new ReportSection("Factory Settings:");

            if (m_node?.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
            {
                FillDictionaryWithParamGroup(sFact.ReportItems, ParamGroups.Factory);
            }
            return sFact;
        }

        /// <summary>
        /// Uses the same factory-access rule as SetupFactoryInfo, applied to the NotDisplayed
        /// group.
        /// </summary>
        internal IReportSection SetupNonDisplayInfo()
        {
            IReportSection sUnsanctioned = new ReportSection("Not For Display:");

            if (m_node?.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
            {
                FillDictionaryWithParamGroup(sUnsanctioned.ReportItems, ParamGroups.NotDisplayed);
            }
            return sUnsanctioned;
        }

        /// <summary>
        /// The installer row comes first, followed by one "&lt;name&gt; Version" row for each entry
        /// from GetSoftwareInformation, in the order returned.
        /// </summary>
        internal IReportSection SetupSoftwareVersionInfo()
        {
            IReportSection softwareVersionSection = new ReportSection("Software Version Information:");

            softwareVersionSection.ReportItems.Add(new ReportItem("Installer Version", InstallerVersionString()));

            var versions = HelperFunctions.GetSoftwareInformation();
            foreach (var version in versions)
            {
                string softwareName = version.SoftwareName + " Version";
                String versionString = version.Version.ToString();
                softwareVersionSection.ReportItems.Add(new ReportItem(softwareName, versionString));
            }
            return softwareVersionSection;
        }
        #endregion //Public Methods

        #region Private Methods

        private string InstallerVersionString()
        {
            return "N/A";
        }

        /// <summary>
        /// Draws a fixed-width text diagram from bit-field parameters found by raw key value: one
        /// row per field of key 391, then a header, then one row for each feature bit that has its
        /// own parameter.
        /// </summary>
        private string XPSDisplayString()
        {
            const int columnWidth = 19;
            const int labelWidth = 17;
            const int outputBitWidth = 4;
            // The doubled braces produce "{0,17}{1,19}{2,4}", a right-aligned layout;
            // fieldFormatLeft uses -19 for the middle column so the INPUTS and FEATURES headings
            // align left.
            string fieldFormat = String.Format("{{0,{0}}}{{1,{1}}}{{2,{2}}}", labelWidth, columnWidth, outputBitWidth);
            string fieldFormatLeft = String.Format("{{0,{0}}}{{1,{1}}}{{2,{2}}}", labelWidth, -1 * columnWidth, outputBitWidth);
            StringBuilder stringBuilder = new StringBuilder(String.Empty);

            if (m_node != null)
            {
                var outputPortParameter = m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 391) as IBitFieldParam;
                if (outputPortParameter != null)
                {
                    IReadOnlyCollection<IParamField> outputPortFields = outputPortParameter.GetAllFields();
                    // Writing port bits
                    stringBuilder.AppendLine(string.Format(fieldFormatLeft, String.Concat(Enumerable.Repeat("*", 17)), "INPUTS", "Bit"));

                    foreach (IParamField field in outputPortFields)
                    {
                        using (IFieldVM fieldViewModel = FieldVMFactory.Instance.Create(field))
                        {
                            // A label gets a "~" prefix when the field's boolean value is true,
                            // and a trailing space that separates it from the diagram.
                            string label = fieldViewModel.ValueBool ? ("~" + fieldViewModel.Label + " ") : fieldViewModel.Label + " ";
                            int location = fieldViewModel.LeastSignificantBit;
                            // Makes 15-location dashes, a '+' and then location pipes, 16
                            // characters for locations 0 to 15; for location 5 that is
                            // "----------+|||||", which is shown as "---- ---- --+| ||||".
                            string placeholderLine = String.Concat(Enumerable.Repeat("-", 15 - location)) + '+' +
                                                     String.Concat(Enumerable.Repeat("|", location));
                            var placeHolderSegments = Enumerable.Range(0, placeholderLine.Length / 4).Select(i => placeholderLine.Substring(i * 4, 4)).ToList();
                            var placeholderString = String.Join(" ", placeHolderSegments);
                            stringBuilder.AppendLine(string.Format(fieldFormat, label, placeholderString, location.ToString()));
                        }
                    }

                    // Write drive features
                    string verticalBars = String.Concat(Enumerable.Repeat("|", 16));
                    // Sixteen bars split into four groups of four give a 19-character line that
                    // matches the width of the bit-number ruler below.
                    var verticalBarSegments = Enumerable.Range(0, verticalBars.Length / 4).Select(i => verticalBars.Substring(i * 4, 4)).ToList();
                    stringBuilder.AppendLine(string.Format(fieldFormat, String.Empty, String.Join(" ", verticalBarSegments), String.Empty));
                    stringBuilder.AppendLine(string.Format(fieldFormatLeft, String.Concat(Enumerable.Repeat("*", 17)), "FEATURES", String.Empty));
                    // These two rows print bit numbers 15 down to 0 as column headings, tens digit
                    // above units digit, grouped the same 4-by-4 way as the diagrams.
                    stringBuilder.AppendLine(string.Format(fieldFormat, "O|", "1111 1100 0000 0000", String.Empty));
                    stringBuilder.AppendLine(string.Format(fieldFormat, "N|", "5432 1098 7654 3210", "Out"));
                    stringBuilder.AppendLine(string.Format(fieldFormat, String.Empty, String.Concat(Enumerable.Repeat("-", 19)), "Bit"));

                    var inputPortParam = m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 390) as IBitFieldParam;
                    var featureStatusParam = m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 392) as IBitFieldParam;
                    // Feature rows need both the input-port and the feature-status parameters;
                    // otherwise the diagram ends after the header rows.
                    if (inputPortParam != null && featureStatusParam != null)
                    {
                        // Keys are bit positions, and the sorted dictionary makes rows print in
                        // ascending bit order whatever order they were added in.
                        SortedDictionary<int, IParameterVM> searchables = new SortedDictionary<int, IParameterVM>
                        {
                            {2, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 393)) },
                            {5, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 396)) },
                            {6, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 397)) },
                            {11, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 400)) },
                            {14, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 403)) },
                            {15, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 404)) },
                        };

                        // When the vendor parameter's "Advanced" field is non-zero, five more bit
                        // positions get rows.
                        if (m_node.TryGetField(ParameterKeys.P_VENDOR_ID, "Advanced", out IParamField internalAppAdvancedMode) &&
                                                 internalAppAdvancedMode.Value != 0)
                        {
                            searchables.Add(4, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 395)));
                            searchables.Add(7, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 398)));
                            searchables.Add(8, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 399)));
                            searchables.Add(12, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 401)));
                            searchables.Add(13, m_paramViewModelFactory.Create(m_node, m_node.Parameters.FirstOrDefault(p => (int)p.ParameterKey == 402)));
                        }

                        foreach (KeyValuePair<int, IParameterVM> searchParam in searchables)
                        {
                            string searchString = searchParam.Value.Label.Replace("XPS Feature ", string.Empty);
                            // Parameter values are parsed as hexadecimal; a "~" marks the label
                            // when this bit is set in the status value, and "< " marks it when the
                            // bit is set in the input value.
                            string supportedString = (Convert.ToInt32(featureStatusParam.Value, 16) & (int)Math.Pow(2, searchParam.Key)) == 0 ?
                                searchString : "~" + searchString;
                            string activeString = (Convert.ToInt32(inputPortParam.Value, 16) & (int)Math.Pow(2, searchParam.Key)) == 0 ? "  " : "< ";

                            string bitString = String.Empty;
                            // Walks bits 15 down to 0; for example a value of "0024" has bits 5
                            // and 2 set, giving "oooo oooo oo*o o*oo".
                            for (int index = 15; index >= 0; index--)
                            {
                                bitString += (Convert.ToInt32(searchParam.Value.Value, 16) & (int)Math.Pow(2, index)) != 0 ? "*" : "o";
                            }
                            var segments = Enumerable.Range(0, bitString.Length / 4).Select(i => bitString.Substring(i * 4, 4)).ToList();
                            var bitStringhHexadecimalRepresentation = String.Join(" ", segments);
                            stringBuilder.AppendLine(string.Format(fieldFormat, supportedString + activeString, bitStringhHexadecimalRepresentation, searchParam.Key));
                            // Each view model is disposed as soon as its row is written.
                            searchParam.Value.Dispose();
                        }
                    }
                }
            }


            String returnString = stringBuilder.ToString();
            // Drops the last line break so the item value ends on its last row; the writer adds
            // its own line break after the value.
            if (returnString.EndsWith("\r\n"))
            {
                returnString = returnString.Remove(returnString.LastIndexOf("\r\n"));
            }

            return returnString;
        }

        /// <summary>
        /// Appends one item per parameter in the group, sorted by numeric key, each with its
        /// visible fields as child items; returns true when at least one item was added.
        /// </summary>
        private bool FillDictionaryWithParamGroup(IList<IReportItem> paramList, ParamGroups group)
        {
            bool paramsAdded = false;
            if (m_paramGroupDict != null && m_paramGroupDict.ContainsKey(group) && m_node != null)
            {
                foreach (ParameterKeys paramKey in m_paramGroupDict[group].OrderBy(x => (ushort)x).ToList())
                {
                    // Label and value
                    using (IParameterVM paramViewModel = GetParameterVM(paramKey))
                    {
                        string paramLabel = paramViewModel.Label;
                        string advancedInformation = null;

                        // At factory access level, a debug line such as "Key=X Drv#=12 P#=40
                        // R/W=RW AcsLvl=2" is attached; the Key, Drv# and P# parts are left out
                        // when empty, ushort.MaxValue or zero.
                        if (m_node.NodeAccessLevel.Current == cliNodeAccessLevel.FACTORY)
                        {
                            advancedInformation = String.Concat(
                                !string.IsNullOrEmpty(paramViewModel.Key) ? $"Key={paramViewModel.Key} " : String.Empty,
                                paramViewModel.DriveParamIndex != ushort.MaxValue ? $"Drv#={paramViewModel.DriveParamIndex} " : String.Empty,
                                paramViewModel.ParameterKey != 0 ? $"P#={(ushort)paramViewModel.ParameterKey} " : String.Empty,
                                $"R/W={(paramViewModel.CanModify ? "RW" : "RO")} ",
                                $"AcsLvl={(ushort)paramViewModel.AccessLevel}");
                        }

                        IReportItem param = new ReportItem(paramLabel, paramViewModel.Value, advancedInformation);

                        // Each child value is the field state and its location info joined by one
                        // space.
                        foreach ((string Label, string State, string LocationInfo) fieldInfo in GetFieldsFromParameter(paramViewModel))
                        {
                            param.Items.Add(new ReportItem(fieldInfo.Label, $"{fieldInfo.State} {fieldInfo.LocationInfo}"));
                        }

                        paramList.Add(param);
                        paramsAdded = true;
                    }
                }
            }
            return paramsAdded;
        }

        /// <summary>
        /// Keeps only the visible fields, as label, state and location triples, in the order
        /// GetAllFields returns them.
        /// </summary>
        private IList<(string Label, string State, string LocationInfo)>
                        GetFieldsFromParameter(IParameterVM paramViewModel)
        {
            IList<(string Label, string State, string LocationInfo)> fields = new List<(string Label, string State, string LocationInfo)>();
            foreach (IFieldVM field in paramViewModel.GetAllFields())
            {
                if (field.Visible)
                {
                    fields.Add((field.Label, field.State, field.LocationInfo));
                }
            }
            return fields;
        }
        #endregion // Private Methods

        #region Commands
        public ICommand SavePrompt => m_configReportSavePrompt;

        /// <summary>
        /// Returns quietly when the user cancels. If the prompt ends without an active file, it
        /// throws instead of writing.
        /// </summary>
        private void _SavePrompt()
        {
            var result = m_recentFileManager.PromptSave(string.Empty,
                                            FileExtension, OverwriteBehavior.Closed);

            if (result == Result.Canceled)
            {
                return;
            }

            if (m_recentFileManager.ActiveFile != null)
            {
                SaveConfigReport(m_recentFileManager.ActiveFile);
            }
            else
            {
                throw new InvalidOperationException("Configuration report could not be saved");
            }
        }
        #endregion Commands

        #region File Save Functions

        /// <summary>
        /// Builds every section fresh, so the file shows the node's values at save time;
        /// WriteAllText replaces any existing file at that path.
        /// </summary>
        internal void SaveConfigReport(string filePath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IReportSection section in GetReportSections())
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
            File.WriteAllText(filePath, fileContents);
        }
        /// <summary>
        /// Sections with no items are left out, including their title; this is what hides empty
        /// factory and gated sections.
        /// </summary>
        private void BuildReportSectionText(StringBuilder sb, IReportSection section)
        {
            if (section.ReportItems.Count < 1)
            {
                return;
            }
            sb.AppendLine(section.Title);
            BuildReportItemsText(sb, section.ReportItems);
            sb.AppendLine();
        }

        /// <summary>
        /// Each nesting level adds one leading tab, so child fields appear one tab deeper than
        /// their parameter; the advanced-info line is written without that indent.
        /// </summary>
        private void BuildReportItemsText(StringBuilder sb, IList<IReportItem> reportItems, int depth = 0)
        {
            foreach (IReportItem item in reportItems)
            {
                sb.Append(new string('\t', depth));
                // The diagram item prints its label, a "\n" and then the multi-line value, rather
                // than label and value on one tab-separated line.
                if (item.Label.Equals(XPS_DISPLAY_LABEL))
                {
                    sb.AppendLine(item.Label + "\n" + item.Value);
                }
                else
                {
                    sb.AppendLine(item.Label + "\t" + item.Value);

                    if (item.AdvancedInfo != null)
                    {
                        sb.AppendLine(item.AdvancedInfo);
                    }
                }

                BuildReportItemsText(sb, item.Items, depth + 1);
            }
        }

        /// <summary>
        /// Printed even with no entries, because the Note carries the empty-history message; older
        /// entries come before visible ones, with no timestamp.
        /// </summary>
        private void BuildExceptionHistorySectionText(StringBuilder sb, IExceptionHistorySection exceptionHistorySection)
        {
            sb.AppendLine(exceptionHistorySection.Title);
            if (!String.IsNullOrWhiteSpace(exceptionHistorySection.Note))
            {
                sb.AppendLine("\t" + exceptionHistorySection.Note);
            }
            BuildReportItemsText(sb, exceptionHistorySection.OldErrors);
            BuildReportItemsText(sb, exceptionHistorySection.ReportItems);
            sb.AppendLine();
        }
        #endregion File Save Functions

        #region Private ParamVM
        /// <summary>
        /// Returns a view model for one key; callers dispose it. Without a node it returns an empty
        /// view model named after the key.
        /// </summary>
        private IParameterVM GetParameterVM(ParameterKeys key)
        {
            if (m_node == null)
            {
                return new ParamEmptyVM(key.ToString());
            }

            IParameterVM paramViewModel;
            switch (key)
            {
                case ParameterKeys.P_MOTOR_I2T_TIME:
                    {
                        // The label is made from three times the continuous-current value with
                        // format "0.#": 2.5 gives "Max. Time @ 7.5 amperes" and 2.0 gives "Max.
                        // Time @ 6 amperes"; without that parameter a fixed label is used.
                        string paramName = m_node.TryGetParam(ParameterKeys.P_MOTOR_ICONT, out IParameter<double> motorICont)
                            ? $"Max. Time @ {3 * motorICont.Value:0.#} amperes"
                            : "Max Time @ 3x RMS Current Limit";

                        // TryCreate returns a pair, and only the view model in Item2 is kept.
                        paramViewModel = m_paramViewModelFactory.TryCreate(m_node,
                                                                            key,
                                                                            ParamNameFormatEnum.Long,
                                                                            parameterName: paramName).Item2;
                        break;
                    }
                case ParameterKeys.P_MOTOR_I2T_2_TIME:
                    {
                        string paramName = m_node.TryGetParam(ParameterKeys.P_MOTOR_ICONT2, out IParameter<double> motorICont2)
                            ? $"Max. Time @ {3 * motorICont2.Value:0.#} amperes"
                            : "Max Time @ 3x RMS Current Limit";

                        paramViewModel = m_paramViewModelFactory.TryCreate(m_node,
                                                                            key,
                                                                            ParamNameFormatEnum.Long,
                                                                            parameterName: paramName).Item2;
                        break;
                    }
                case ParameterKeys.P_FIRMWARE_REVISION:
                    {
                        paramViewModel = m_paramViewModelFactory.TryCreate(m_node,
                                                                            key,
                                                                            ParamNameFormatEnum.Long).Item2;

                        // Switches the revision's display to the Application view mode before it
                        // is read.
                        paramViewModel.ParamViewMode = ParamViewModeEnum.Application;
                        break;
                    }
                case ParameterKeys.P_FIRMWARE_BUILD_VERSION:
                    {
                        // This key is shown through FirmwareStringVM, labelled "Firmware Version",
                        // rather than through the factory.
                        paramViewModel = new FirmwareStringVM(m_node, m_paramViewModelFactory, "Firmware Version");
                        break;
                    }
                default:
                    {
                        paramViewModel = m_paramViewModelFactory.TryCreate(m_node, key, ParamNameFormatEnum.Long).Item2;
                        break;
                    }
            }
            return paramViewModel;
        }
        #endregion

        #region Gestures
        /// <summary>
        /// Ctrl+S gesture for the save command; SaveGestureText is its display string as
        /// KeyGestureConverter formats it.
        /// </summary>
        public static KeyGesture SaveGesture { get; } = new KeyGesture(Key.S, ModifierKeys.Control);

        public static string SaveGestureText { get; } = new KeyGestureConverter().ConvertToString(SaveGesture);
        #endregion Gestures

        #region Dispose Pattern
        /// <summary>
        /// Runs once, guarded by IsDisposed; the base class is disposed first, then, for explicit
        /// disposal only, the node view model (null without a node) and the save command.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    m_nodeViewModel?.Dispose();
                    m_configReportSavePrompt.Dispose();
                }
            }
        }
        #endregion // Dispose Pattern

        /// <summary>
        /// Maps the numeric value of the vendor field to the name shown in the drive Model item; it
        /// covers IDs 0 to 15.
        /// </summary>
        private static readonly IDictionary<uint, string> VendorIdToName = new Dictionary<uint, string>
        {
            { 0, "Syraren" },
            { 1, "Globemotion" },
            { 2, "Corvan Drives" },
            { 3, "Northfield Motion" },
            { 4, "Internal vendor 4" },
            { 5, "Internal vendor 5" },
            { 6, "Internal vendor 6" },
            { 7, "Internal vendor 7" },
            { 8, "Internal vendor 8" },
            { 9, "Internal vendor 9" },
            { 10, "Internal vendor 10" },
            { 11, "Internal vendor 11" },
            { 12, "Internal vendor 12" },
            { 13, "Internal vendor 13" },
            { 14, "Internal vendor 14" },
            { 15, "Internal vendor 15" }
        };
    }
}
