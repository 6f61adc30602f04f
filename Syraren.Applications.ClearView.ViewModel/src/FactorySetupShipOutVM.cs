/*
 * Prepares one connected node for factory ship-out from a WPF view. The constructor subscribes to
 * the node's access-level and enabled-status changes, pre-fills the part number from the one
 * stored on the node, and builds display view models for a few parameters. The command can run
 * only with factory access while the node is not enabled. Running it checks the typed part number
 * against the stored one and loads layered settings from the factory settings database in a fixed
 * order. It then writes the part number, firmware mask and ship-out version fields, restores
 * factory user defaults, applies the "All" settings and resets the node; any exception is shown in
 * a message box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class FactorySetupShipOutVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Used only in error messages to show the expected shape; the checks themselves just count
        /// dash-separated parts (four for CPM).
        /// </summary>
        private const string CPM_PART_NUMBER_FMT = "CPM-<model>-<core>-<resolution><shaft><seal><advanced>";
        /// <summary>
        /// Shown when an ML part number does not split into exactly three dash-separated parts.
        /// </summary>
        private const string ML_PART_NUMBER_FMT = "ML-<model>-<core>";
        /// <summary>
        /// Shown when an I/O hub part number does not split into exactly four dash-separated parts.
        /// </summary>
        private const string IO_HUB_PART_NUMBER_FMT = "IO-HUB-<motors>-<features>";

        /// <summary>
        /// Filled once in the constructor with view models for the keys in m_parametersToDisplay;
        /// keys the factory cannot create are left out.
        /// </summary>
        public ObservableCollection<IParameterVM> Parameters { get; } = [];

        /// <summary>
        /// Binds to the application's network tree and its current active node; a null active node
        /// makes the chained constructor throw ArgumentNullException.
        /// </summary>
        public FactorySetupShipOutVM() : this(ClearView.Instance.NetworkTree, ClearView.Instance.NetworkTree.ActiveNode)
        { }

        /// <summary>
        /// Order here sets the display order in Parameters.
        /// </summary>
        private readonly sFndCLIWrapper.ParameterKeys[] m_parametersToDisplay = [
            sFndCLIWrapper.ParameterKeys.PK_CCM_CTRLR_MODE,
            sFndCLIWrapper.ParameterKeys.BusVoltage,
            sFndCLIWrapper.ParameterKeys.PK_FWERR_ENABLED];

        internal FactorySetupShipOutVM(INetworkTree networkTree, INode node)
        {
            if (node is null)
                throw new ArgumentNullException(nameof(node));
            m_networkTree = networkTree;
            m_node = node;
            // The same access-level object is kept so Dispose can unsubscribe from the instance it
            // subscribed to.
            m_accessLevel = m_node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            // The field may be missing, leaving m_enabledField null; IsEnabled then reads false
            // and the command is not blocked by enable state.
            m_node.TryGetField(ParameterKeys.Status1Rt, "Enabled", out m_enabledField);
            m_enabledField?.ValueChanged.AddHandler(Enabled_ValueChanged);

            // The stored part number seeds the editable PartNumber; if the parameter or its value
            // is missing, PartNumber stays null.
            node.TryGetParam(sFndCLIWrapper.ParameterKeys.PartNumber, out m_partNumber);
            if (m_partNumber?.Value is not null)
            {
                var parts = m_partNumber.Value.Split("-");
                // Keeps all but the last three dash-separated parts, e.g. "A-B-C-D-E-F" becomes
                // "A-B-C"; with three or fewer parts Take gets zero or a negative count and the
                // result is an empty string.
                PartNumber = string.Join("-", parts.Take(parts.Length - 3)); // Remove the last 3 elements
            }

            // Add param VM items to Parameters collection.
            foreach (ParameterKeys key in m_parametersToDisplay)
            {
                (bool success, IParameterVM param) = ParamVMFactory.Instance.TryCreate(node,
                    key, ParamNameFormat.DisplayLong, null, null, null, null);
                // A failed creation is skipped silently, so the list can be shorter than
                // m_parametersToDisplay.
                if (success)
                {
                    Parameters.Add(param);
                }
            }

            // The execute lambda reads PartNumber and MaskFwVersion at click time; the can-execute
            // predicate is only re-queried when one of the two change handlers calls
            // NotifyCanExecuteChanged.
            FactorySetupShipOutCommand = new RelayCommandWrapper(
                () =>
                {
                    FactorySetupShipOut(PartNumber, MaskFwVersion);
                },
                () => HasFactoryAccess && !IsEnabled);
        }
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        private void Node_AccessLevelChanged(object? s, EventArgs e)
        {
            // Raising both notifications keeps the bound view and the command's enabled state in
            // step with the node's access level.
            OnPropertyChanged(nameof(HasFactoryAccess));
            FactorySetupShipOutCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// True at FACTORY or any higher level; FactorySetupShipOut itself proceeds only at exactly
        /// FACTORY.
        /// </summary>
        public bool HasFactoryAccess => m_accessLevel.Current >= cliNodeAccessLevel.FACTORY;

        private void Enabled_ValueChanged(object? s, EventArgs e)
        {
            // Enabling the node disables the command, since its predicate requires IsEnabled to be
            // false.
            OnPropertyChanged(nameof(IsEnabled));
            FactorySetupShipOutCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Only a field value of exactly 1 counts as enabled; a missing field counts as not
        /// enabled.
        /// </summary>
        public bool IsEnabled => m_enabledField?.Value == 1u;

        /// <summary>
        /// Pre-filled in the constructor, edited by the user, then upper-cased and validated inside
        /// FactorySetupShipOut.
        /// </summary>
        public string PartNumber { get; set; }

        /// <summary>
        /// Written to the option register's FWverMask field as 1 when true and 0 when false.
        /// </summary>
        public bool MaskFwVersion { get; set; }

        public IRelayCommand FactorySetupShipOutCommand { get; }

        private void FactorySetupShipOut(string? finalPartNumber, bool maskFwVersion)
        {
            // Holds a description of the step in progress; it is passed by ref into the loaders,
            // which overwrite it per lookup, and the catch block uses it in the error text.
            string stage = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(finalPartNumber))
                {
                    throw new FormatException("A valid part number is required!");
                }

                // Upper-casing before the split makes the dash-part comparisons in the
                // compatibility checks, which use plain string equality, and the database keys see
                // upper-case text.
                finalPartNumber = finalPartNumber.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

                var finalParts = finalPartNumber.Split('-');

                // Block if the node hasn't already been set to FACTORY level
                if (m_accessLevel.Current != cliNodeAccessLevel.FACTORY)
                {
                    stage = $"Cannot set model options without factory access.";
                    throw new NotSupportedException($"FactorySetupShipOut: {stage}");
                }

                // Collect HW platform
                if (!m_node.TryGetBitFieldParam(ParameterKeys.OptionRegister, out IBitFieldParam? regFld) ||
                    !regFld.TryGetField("HwPlatform", out IParamField? hwPlatFld))
                {
                    stage = $"Missing HW Platform field!";
                    throw new InvalidOperationException($"FactorySetupShipOut: {stage}");
                }

                // Ask for the existing part number
                if (!m_node.TryGetParam(ParameterKeys.PartNumber, out IParameter<string?>? pnFld))
                {
                    throw new InvalidOperationException($"FactorySetupShipOut: Node did not contain {ParameterKeys.PartNumber} param!");
                }
                if (pnFld.Value is null)
                {
                    throw new System.IO.FileLoadException($"FactorySetupShipOut: Node's {ParameterKeys.PartNumber} param was null!");
                }

                // Open factory settings XML file
                FactorySettingsDB xml = new FactorySettingsDB();
                // The stage is set before the test so that the thrown message carries it.
                stage = "Can't open factory settings XML file!";
                if (!xml.IsReady)
                {
                    throw new System.IO.FileLoadException($"FactorySetupShipOut: {stage}");
                }

                // Look up hardware settings
                switch (m_node.NodeID)
                {
                    // These two node types share the CPM path plus a firmware-dependent
                    // adjustment of the platform field after loading.
                    case cliNodeIds.NODEID_CS:
                    case cliNodeIds.NODEID_IP:
                        CheckCPMPartCompatible(m_node, pnFld.Value, finalPartNumber);
                        // isHV is true only when the node's hardware platform is HV_ML308; on
                        // failure the loader has already left the failing lookup's description in
                        // stage.
                        if (!LoadCPMParamsFromXML(m_node, xml, hwPlatFld, finalParts, ref stage, m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_MICROLOOP))
                            throw new System.IO.FileFormatException($"FactorySetupShipOut: {stage}");
                        if (m_node.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase? readFW))
                            if (readFW is IFirmwareVersionParam fw_ver)
                                if (hwPlatFld.Value == 4 && fw_ver.Complete < 8199)
                                    hwPlatFld.ValueSetRequest(0);
                        break;
                    case cliNodeIds.NODEID_EC:
                        CheckCPMPartCompatible(m_node, pnFld.Value, finalPartNumber);
                        if (!LoadCPMParamsFromXML(m_node, xml, hwPlatFld, finalParts, ref stage, m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_MICROLOOP))
                            throw new System.IO.FileFormatException($"FactorySetupShipOut: {stage}");
                        break;
                    case cliNodeIds.NODEID_CP:
                        CheckMLPartCompatible(pnFld.Value, finalPartNumber);
                        if (!LoadMLParamsFromXML(m_node, xml, hwPlatFld, finalParts, ref stage))
                            throw new System.IO.FileFormatException($"FactorySetupShipOut: {stage}");
                        break;
                    case cliNodeIds.NODEID_IP_NATIVE:
                        CheckCPMPartCompatible(m_node, pnFld.Value, finalPartNumber);
                        // This node type always takes the non-HV core and power-level keys,
                        // whatever its hardware platform is.
                        if (!LoadCPMParamsFromXML(m_node, xml, hwPlatFld, finalParts, ref stage, false))
                            throw new System.IO.FileFormatException($"FactorySetupShipOut: {stage}");
                        break;
                    case cliNodeIds.NODEID_IP_HUB:
                        // Only the part count is checked for the I/O hub; the stored part number
                        // is not compared.
                        CheckIOHubPartCompatible(finalPartNumber);
                        if (!LoadIOHubParamsFromXML(m_node, xml, finalParts, ref stage))
                            throw new System.IO.FileFormatException($"FactorySetupShipOut: {stage}");
                        break;
                    default:
                        // Any other node ID aborts before anything is written to the node.
                        throw new NotSupportedException($"{nameof(FactorySetupShipOut)} does not support this node type ({m_node.NodeID})");
                }

                // Set the part number
                stage = $"Setting final part number: {finalPartNumber}";
                // Written only after all settings lookups succeeded, so a failed lookup leaves the
                // stored part number unchanged.
                m_node.SetPartNumber(finalPartNumber);
                // Refreshes the option register before its FWverMask and ShipVerSet fields are
                // written below.
                regFld.Refresh();

                // Mask FW version bit
                stage = $"Setting firmware mask field: {maskFwVersion}";
                if (regFld.TryGetField("FWverMask", out IParamField? maskFld))
                {
                    maskFld.ValueSetRequest((uint)(maskFwVersion ? 1 : 0));
                }
                else
                    throw new InvalidOperationException($"FactorySetupShipOut: {stage}");

                // Set the shipout version info
                bool shipoutSet = false;
                // All four ship-out fields must exist and the version parameter must be a firmware
                // version parameter; otherwise shipoutSet stays false and the fallback below
                // records ShipVerSet as 0.
                if (m_node.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase? fwVal))
                {
                    if (fwVal is IFirmwareVersionParam fwVer)
                    {
                        if (m_node.TryGetField(ParameterKeys.ShipoutVersion, "FwMajor", out IParamField? shipFwMajor) &&
                            m_node.TryGetField(ParameterKeys.ShipoutVersion, "FwMinor", out IParamField? shipFwMinor) &&
                            m_node.TryGetField(ParameterKeys.ShipoutVersion, "FwBuild", out IParamField? shipFwBuild) &&
                            m_node.TryGetField(ParameterKeys.ShipoutVersion, "SettingsVersion", out IParamField? shipSettingsVer))
                        {
                            stage = $"Setting shipout FW version: {fwVer.Value}";
                            // Copies the running firmware's major, minor and build numbers into
                            // the ship-out record.
                            shipFwMajor.ValueSetRequest(fwVer.Major);
                            shipFwMinor.ValueSetRequest(fwVer.Minor);
                            shipFwBuild.ValueSetRequest(fwVer.Build);

                            var fileRev = xml.FileRevision;
                            stage = $"Setting shipout settings version: {fileRev}";
                            if (fileRev is not null)
                            {
                                // The settings version comes from the database file's revision; a
                                // null revision aborts the remaining steps.
                                shipSettingsVer.ValueSetRequest((uint)fileRev);
                            }
                            else
                                throw new InvalidOperationException($"FactorySetupShipOut: {stage}");

                            stage = $"Setting shipout saved";
                            if (regFld.TryGetField("ShipVerSet", out IParamField? shipSaveFld))
                            {
                                // Marks the ship-out record as valid only after every field of it
                                // has been written.
                                shipSaveFld.ValueSetRequest(1);
                                shipoutSet = true;
                            }
                            else
                                throw new InvalidOperationException($"FactorySetupShipOut: {stage}");
                        }
                    }
                }
                // Firmware without the ship-out fields still gets ShipVerSet cleared, so a missing
                // register field fails in both branches.
                if (!shipoutSet)
                {
                    // old firmware must be updated.
                    stage = $"Setting shipout not saved, old firmware";
                    if (regFld.TryGetField("ShipVerSet", out IParamField? shipSaveFld))
                    {
                        shipSaveFld.ValueSetRequest(0);
                    }
                    else
                        throw new InvalidOperationException($"FactorySetupShipOut: {stage}");
                }

                // Restore User Defaults based on partnumber
                stage = "Restoring factory user defaults";
                // Defaults are restored after the part number is written, so the restore follows
                // the new part number.
                var restoreSettings = new RestoreFactoryDefaults(m_node, m_networkTree, true);
                // Any prompts from the restore are shown through the application's message box.
                try
                {
                    restoreSettings.Execute(App.ShowMessageBox);
                }
                finally
                {
                    restoreSettings.Dispose();
                }

                // Load "All" settings (hardware-specific)
                stage = $"Can't find All settings";
                // The "All" section is applied after the restore, so its values sit on top of the
                // restored defaults.
                if (!xml.LookupMotor("All"))
                {
                    throw new System.IO.FileFormatException($"FactorySetupShipOut: {stage}");
                }

                // Apply settings to node
                xml.LoadNodeFromElement(m_node, xml.ModelItemsElement);

                // Reset the node
                var reset = new ResetNode(m_node);
                // The reset runs last so the node restarts with everything written above;
                // WaitForExecution(10000) bounds the wait.
                try
                {
                    reset.Execute(this);
                    reset.WaitForExecution(10000);
                }
                finally
                {
                    reset.Dispose();
                }
            }
            catch (Exception ex)
            {
                // When the message does not already contain the current stage text, the stage is
                // appended after a newline as "Performing: ..."; otherwise only the message is shown.
                App.ShowMessageBox(new(
                    !ex.Message.Contains(stage, StringComparison.InvariantCultureIgnoreCase)
                        ? $"{ex.Message}\nPerforming: {stage}"
                        : ex.Message,
                    "Error During Factory Setup Ship Out!",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
            }
        }

        /// <summary>
        /// True only when PartNumberParser.IsSealed holds and the second part contains no "EC" or
        /// "IN" followed by two more characters anywhere; e.g. a second part "ECxx" makes it false
        /// even for a sealed part.
        /// </summary>
        private static bool CheckSealed(string[] partNumParts)
        {
            return PartNumberParser.IsSealed(partNumParts) &&
                !Regex.IsMatch(partNumParts[1], @"(EC|IN)..");
        }
        /// <summary>
        /// Requires exactly three parts in the new number and at least three in the stored one, and
        /// the third parts must match exactly; e.g. stored "ML-A-B" with new "ML-C-B" passes, while
        /// new "ML-C-D" throws NotSupportedException.
        /// </summary>
        private static void CheckMLPartCompatible(string currentPartNumber, string finalPartNumber)
        {
            var newParts = finalPartNumber.Split("-");
            var oldParts = currentPartNumber.Split("-");

            if (newParts.Length != 3)
                throw new FormatException($"Part number format: {ML_PART_NUMBER_FMT} bad: {finalPartNumber}");

            if (oldParts.Length < 3)
                throw new FormatException($"{nameof(FactorySetupShipOut)}: Part number in EEPROM is invalid: {currentPartNumber}");

            if (oldParts[2] != newParts[2])
                throw new NotSupportedException($"{nameof(FactorySetupShipOut)}: Specified model: {newParts[2]} is incompatible with existing model: {oldParts[2]}");
        }

        /// <summary>
        /// Only checks that the number splits into four parts; the third and fourth parts are used
        /// later as I/O hub option keys.
        /// </summary>
        private static void CheckIOHubPartCompatible(string finalPartNumber)
        {
            var newParts = finalPartNumber.Split("-");

            if (newParts.Length != 4)
                throw new FormatException($"Part number format: {IO_HUB_PART_NUMBER_FMT} bad: {finalPartNumber}");
        }

        /// <summary>
        /// The new number must have four parts and the stored one at least three; core keys must
        /// match, computed with the node's HV flag, and the shaft size must match unless the stored
        /// shaft size is "x".
        /// </summary>
        private static void CheckCPMPartCompatible(INode node, string currentPartNumber, string finalPartNumber)
        {
            var newParts = finalPartNumber.Split("-");
            var oldParts = currentPartNumber.Split("-");

            if (newParts.Length != 4)
                throw new FormatException($"Part number format: {CPM_PART_NUMBER_FMT} bad: {finalPartNumber}");

            var isHV = node.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_MICROLOOP;

            if (oldParts.Length >= 3)
            {
                if (PartNumberParser.CoreKey(oldParts, isHV) != PartNumberParser.CoreKey(newParts, isHV))
                    throw new NotSupportedException($"{nameof(FactorySetupShipOut)}: Specified model: {PartNumberParser.CoreKey(newParts, isHV)} is incompatible with existing model: {PartNumberParser.CoreKey(oldParts, isHV)}");
                // A stored shaft size of "x" accepts any new shaft size, while any other stored
                // value must equal the new one.
                if (PartNumberParser.ShaftSize(oldParts) != PartNumberParser.ShaftSize(newParts) && (PartNumberParser.ShaftSize(oldParts) != "x"))
                    throw new NotSupportedException($"{nameof(FactorySetupShipOut)}: Specified shaft option: {PartNumberParser.ShaftSize(newParts)} is incompatible with existing shaft option: {PartNumberParser.ShaftSize(oldParts)}");
            }
            else
                throw new FormatException($"{nameof(FactorySetupShipOut)}: Part number in EEPROM is invalid: {currentPartNumber}");

        }

        /// <summary>
        /// Loads ML settings in a fixed order, each step a lookup followed by a load: initial
        /// hardware items, hardware items, core, model, then the fixed "CPOpt_SCE" and "SCOpt_A"
        /// sections. A failed lookup returns false with setupStage naming it, except the HW
        /// section, which throws instead.
        /// </summary>
        private static bool LoadMLParamsFromXML(INode node, FactorySettingsDB xml, IParamField hwPlatFld, string[] partNumParts, ref string setupStage)
        {
            // The key is built from the raw platform field value, e.g. value 3 gives "HWinit3".
            string parameterDescription = $"HWinit{hwPlatFld.Value}";

            setupStage = "Can't find motor initial settings: " + parameterDescription;
            if (!xml.LookupMotor(parameterDescription))
            {
                return false;
            }

            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            setupStage = $"Loading HW {hwPlatFld.Value}";
            if (!xml.LookupMotor($"HW{hwPlatFld.Value}"))
            {
                throw new System.IO.FileFormatException($"LoadMLParamsFromXML {setupStage}");

            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Look up hardware-specific params, if available
            parameterDescription = $"HWinit{hwPlatFld.Value}";
            setupStage = $"Can't find hardware specific motor items: {parameterDescription}";
            // Repeats the HWinit lookup; a miss here returns false, and no load follows before the
            // core lookup.
            if (!xml.LookupMotor(parameterDescription))
            {
                return false;
            }

            // Look up motor core settings
            parameterDescription = partNumParts[2];
            setupStage = $"Can't find motor core HW settings: {parameterDescription}";
            if (!xml.LookupCore(parameterDescription))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Look up model settings
            parameterDescription = partNumParts[1];
            setupStage = $"Can't find model settings: {parameterDescription}";
            if (!xml.LookupMotorWithHW(parameterDescription, hwPlatFld.Value))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // Look up resolution-specific settings (if available)
            parameterDescription = $"CPOpt_SCE";
            setupStage = $"Can't find resolution based settings: {parameterDescription}";
            if (!xml.LookupMotorWithHW(parameterDescription, hwPlatFld.Value))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // Load basic vs. advanced settings
            parameterDescription = $"SCOpt_A";
            setupStage = $"Basic/Advanced settings: {parameterDescription}";
            if (!xml.LookupMotorWithHW(parameterDescription, hwPlatFld.Value))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            return true;
        }

        /// <summary>
        /// Loads CPM settings as lookup-then-load steps: initial hardware items, hardware items,
        /// core, power limits, series-resolution limits, model, firmware-specific, resolution, and
        /// basic or advanced level. Each later load can overwrite values from an earlier one, so
        /// the order sets which value wins; any failed lookup returns false with setupStage naming
        /// it.
        /// </summary>
        private bool LoadCPMParamsFromXML(INode node, FactorySettingsDB xml, IParamField hwPlatFld, string[] partNumParts, ref string setupStage, bool isHV)
        {
            // Sealed parts use hardware section 4 for the HW, model, resolution and software-level
            // lookups, while HWinit below still uses the raw platform value.
            uint configHwId = CheckSealed(partNumParts) ? 4u : hwPlatFld.Value;
            // Only these two node types get the basic or advanced settings step at the end.
            bool isCpmNode = node.NodeType is cliIInfo._nodeTypes.CLEARPATH_SC or cliIInfo._nodeTypes.CLEARPATH_SC_ADV;
            // Look up hardware settings
            string parameterDescription = $"HWinit{hwPlatFld.Value}";
            setupStage = "Can't find motor initial settings: " + parameterDescription;
            if (!xml.LookupMotor(parameterDescription))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            parameterDescription = $"HW{configHwId}";
            setupStage = $"Can't find hardware specific motor items: {parameterDescription}";
            if (!xml.LookupMotor(parameterDescription))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Look up motor core settings
            parameterDescription = PartNumberParser.CoreKey(partNumParts, isHV);
            setupStage = $"Can't find motor core HW settings: {parameterDescription}";
            // A null or blank core key fails the step before any lookup is made.
            if (string.IsNullOrWhiteSpace(parameterDescription) ||
                !xml.LookupCore(parameterDescription))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Power Limits
            parameterDescription = PartNumberParser.CoreKey(partNumParts, isHV);
            setupStage = $"Can't find model power limits: {parameterDescription}";
            // Power level and the SK-model flag both come from the part number and narrow the core
            // lookup.
            if (string.IsNullOrWhiteSpace(parameterDescription) ||
                !xml.LookupCoreWithPowerLevel(
                    parameterDescription,
                    PartNumberParser.GetPowerLevel(partNumParts, isHV), PartNumberParser.IsModelSK(partNumParts)))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Power Series-Res Limits. Setting these values must happen after setting power limits as they are overwritten.
            parameterDescription = PartNumberParser.CoreKey(partNumParts, isHV);
            setupStage = $"Can't find model power series-res limits: {parameterDescription}";
            // Needs a non-null series-resolution key and a successful lookup; either failing
            // returns false.
            if (parameterDescription is not null)
            {
                string? seriesRes = PartNumberParser.SeriesEncResKey(partNumParts);
                if (seriesRes is not null &&
                    xml.LookupCoreWithPowerLevelSeriesRes(
                        parameterDescription,
                        PartNumberParser.GetPowerLevel(partNumParts, isHV),
                        PartNumberParser.IsModelSK(partNumParts),
                        seriesRes))
                {
                    // Success
                }
                else
                    return false;
            }
            else
                return false;

            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Look up model settings
            parameterDescription = PartNumberParser.ModelKey(partNumParts);
            setupStage = $"Can't find model settings: {parameterDescription}";
            if (string.IsNullOrWhiteSpace(parameterDescription) ||
                !xml.LookupMotorWithHW(parameterDescription, configHwId))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // Look up firmware-specific settings (if available). This must happen after general and specific settings are loaded.
            if (m_node.TryGetParamBase(ParameterKeys.ShipoutVersion, out IParameterBase? readFW))
            {
                if (readFW is IShipoutVersionParam fwVer)
                {
                    parameterDescription = PartNumberParser.ModelKey(partNumParts);
                    // Index is 1 for firmware major 2 or above and 0 otherwise; e.g. FwMajor 1
                    // gives 0 and FwMajor 3 gives 1.
                    int fwVerIndex = fwVer.FwMajor >= 2 ? 1 : 0; // Index zero is before v2.
                    setupStage = $"Can't find firmware specific settings: {parameterDescription}";
                    if (string.IsNullOrWhiteSpace(parameterDescription) ||
                        !xml.LookupMotorWithFW(parameterDescription, fwVerIndex))
                    {
                        return false;
                    }
                    xml.LoadNodeFromElement(node, xml.ModelItemsElement);
                }
            }

            // Look up resolution-specific settings (if available)
            parameterDescription = PartNumberParser.EncResKey(partNumParts);
            setupStage = $"Can't find resolution based settings: {parameterDescription}";
            if (string.IsNullOrWhiteSpace(parameterDescription) ||
                !xml.LookupMotorWithHW(parameterDescription, configHwId))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // Load basic vs. advanced settings
            if (isCpmNode)
            {
                parameterDescription = PartNumberParser.SwLevelKey(partNumParts);
                setupStage = $"Basic/Advanced settings: {parameterDescription}";
                if (string.IsNullOrWhiteSpace(parameterDescription) ||
                    !xml.LookupMotorWithHW(parameterDescription, configHwId))
                {
                    return false;
                }
                xml.LoadNodeFromElement(node, xml.ModelItemsElement);
            }

            return true;
        }

        /// <summary>
        /// I/O hub settings always use hardware section 6, then the fixed model key "IPHU", then
        /// two option sections keyed from the part number's fourth and third parts; any failed
        /// lookup returns false with setupStage naming it.
        /// </summary>
        private static bool LoadIOHubParamsFromXML(INode node, FactorySettingsDB xml, string[] partNumParts, ref string setupStage)
        {
            // Look up hardware settings
            uint configHwId = 6; // assume to be HW6
            string parameterDescription = $"HWinit{configHwId}";
            setupStage = "Can't find motor initial settings: " + parameterDescription;
            if (!xml.LookupMotor(parameterDescription))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            parameterDescription = $"HW{configHwId}";
            setupStage = $"Can't find hardware specific motor items: {parameterDescription}";
            if (!xml.LookupMotor(parameterDescription))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            // Look up model settings
            parameterDescription = "IPHU";
            setupStage = $"Can't find model settings: {parameterDescription}";
            if (!xml.LookupMotorWithHW(parameterDescription, configHwId))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // Apply supported specs settings
            parameterDescription = "CPOpt_IH" + partNumParts[3];
            setupStage = $"Supported I/O settings: {parameterDescription}";
            if (string.IsNullOrWhiteSpace(parameterDescription) ||
                !xml.LookupMotorWithHW(parameterDescription, configHwId))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // Apply supported specs settings
            parameterDescription = "CPOpt_IH" + partNumParts[2];
            setupStage = $"Supported motors setting: {parameterDescription}";
            if (string.IsNullOrWhiteSpace(parameterDescription) ||
                !xml.LookupMotorWithHW(parameterDescription, configHwId))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            return true;
        }

        /// <summary>
        /// Passed to RestoreFactoryDefaults during ship-out; it is not checked for null.
        /// </summary>
        private readonly INetworkTree m_networkTree;
        private readonly INode m_node;
        private readonly INodeAccessLevel m_accessLevel;
        /// <summary>
        /// Source of IsEnabled; null when the node has no "Enabled" field in its real-time status.
        /// </summary>
        private readonly IParamField? m_enabledField;
        /// <summary>
        /// Read once in the constructor to seed PartNumber; ship-out fetches the parameter again
        /// instead of using this field.
        /// </summary>
        private readonly IParameter<string?>? m_partNumber;
        private bool m_disposed;

        #region IDisposable Support

        /// <summary>
        /// Only the first call unsubscribes the two handlers; later calls do nothing because
        /// m_disposed is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_enabledField?.ValueChanged.RemoveHandler(Enabled_ValueChanged);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization for this instance, whose Dispose(bool) releases only managed
            // event subscriptions.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
