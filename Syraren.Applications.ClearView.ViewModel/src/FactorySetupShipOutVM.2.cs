/*
 * Drives the factory setup and ship-out of the active node from the UI. It checks the requested
 * part number against the node type, the access level and the part number already stored in the
 * node. It then loads settings from the factory settings XML database in stages and writes the new
 * part number and the ship-out version fields. Finally it restores factory defaults, applies the
 * "All" section and saves to EEPROM. Handlers on the access level and the power-stage Enabled
 * field keep the command's CanExecute current, and Dispose removes them. Any failure ends in an
 * error message box that names the last recorded step.
 */
using System;
using System.Text.RegularExpressions;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class FactorySetupShipOutVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Hardware code used by LoadCPMParamsFromXML in place of the HwPlatform field value for
        /// the HW, model, resolution and SW-level lookups, when the part number pattern there
        /// selects it.
        /// </summary>
        private const uint HwCodeSealedCp = 4;

        private readonly INetworkTree m_networkTree;
        private readonly INode m_node;
        private readonly INodeAccessLevel m_nodeAccessLevel;

        public FactorySetupShipOutVM()
            : this(ClearView.Instance.NetworkTree, ClearView.Instance.NetworkTree.ActiveNode)
        {
        }

        
        /// <summary>
        /// Only node is checked for null; networkTree is only passed on to RestoreFactoryDefaults.
        /// The Enabled field and the personality register are optional: if either is missing,
        /// m_enabledField stays null (so IsEnabled is false) or PartNumber stays null.
        /// </summary>
        internal FactorySetupShipOutVM(INetworkTree networkTree, INode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            m_networkTree = networkTree;

            m_node = node;
            // The access level object is kept so that Dispose removes the handler from the same
            // instance it was added to.
            m_nodeAccessLevel = m_node.NodeAccessLevel;
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

            if (m_node.TryGetField(ParameterKeys.PWRSTG_STATUS_REG, "Enabled", out m_enabledField))
            {
                m_enabledField.ValueChanged.AddHandler(EnabledChanged);
            }

            // Seeds the editable PartNumber with the part number already stored in the node, so
            // the user starts from the current value.
            if (m_node.TryGetParam(ParameterKeys.PERSONALITY_REG, out m_partNumber))
            {
                PartNumber = m_partNumber.Value;
            }

            // PartNumber and MaskFwVersion are read when the command executes, not when it is
            // built, so later edits from the UI are used.
            FactorySetupShipOutCommand = new RelayCommand(() =>
                FactorySetupShipOut(PartNumber, MaskFwVersion),
                () => HasFactoryAccess && IsEnabled == false);
        }

        /// <summary>
        /// Access level changes can flip HasFactoryAccess, so both the property and the command's
        /// CanExecute are re-raised.
        /// </summary>
        private void AccessLevelChanged(object s, EventArgs e)
        {
            OnPropertyChanged("HasFactoryAccess");
            FactorySetupShipOutCommand.NotifyCanExecuteChanged();
        }

        public bool HasFactoryAccess
        {
            // Enables the command at Factory level or above; FactorySetupShipOut itself then
            // requires the level to be exactly Factory.
            get { return (m_nodeAccessLevel.Current >= cliNodeAccessLevel.Factory); }
        }

        /// <summary>
        /// The power-stage Enabled bit feeds CanExecute, so the command is re-evaluated whenever
        /// that field changes.
        /// </summary>
        void EnabledChanged(object s, EventArgs e)
        {
            OnPropertyChanged("IsEnabled");
            FactorySetupShipOutCommand.NotifyCanExecuteChanged();
        }

        public bool IsEnabled
        {
            get
            {
                // Only a value of exactly 1 counts as enabled; a missing field or any other value
                // gives false.
                return (m_enabledField != null) && (m_enabledField.Value == 0x01);
            }
        }

        public string PartNumber { get; set; }

        public bool MaskFwVersion { get; set; }

        public IRelayCommand FactorySetupShipOutCommand { get; }

        /// <summary>
        /// This is the Factory set up/ship out just save motor data.
        /// used on manufacturing floor - look up part number settings file and download to motor
        /// </summary>
        /// <param name="finalPartNumber">final part number description for Motor</param>
        /// <param name="maskFwVersion">value of the firmware version mask field</param>
        private void FactorySetupShipOut(string finalPartNumber, bool maskFwVersion)
        {
            // built up item to have exception details and numbers
            string statusDetailed = string.Empty;
            // Every failure below, including a failed load stage, is raised as an Exception and
            // reported by the single catch block; the method returns normally only after the "All"
            // settings are saved.
            try
            {
                // first a few general checks have to be made about the node, hardware platform and access level
                if (string.IsNullOrWhiteSpace(finalPartNumber))
                {
                    throw new Exception("A valid part number is required!");
                }
                // Upper-casing happens before the split and before SetPartNumber, so the XML
                // lookups and the stored part number both see the upper-case form.
                finalPartNumber = finalPartNumber.ToUpper();

                if ((m_node.NodeType != cliIInfo._nodeTypes.SC) && (m_node.NodeType != cliIInfo._nodeTypes.Classic))
                {
                    throw new Exception("FactorySetupShipOut is only valid on SC or Classic node");
                }

                bool isAdvanced = (m_node.NodeType == cliIInfo._nodeTypes.SC) || (m_node.NodeType == cliIInfo._nodeTypes.Classic);

                // The option register is kept past the checks because it is refreshed and its
                // FWverMask and ShipVerSet fields are written later; fieldHwPlatform goes to the
                // loaders.
                IBitFieldParam optionRegister;
                IParamField fieldHwPlatform;
                if (!m_node.TryGetBitFieldParam(ParameterKeys.OP_INFO_REG, out optionRegister)
                    || !optionRegister.TryGetField("HwPlatform", out fieldHwPlatform))
                {
                    statusDetailed = "Missing HW Platform field!";
                    throw new Exception("FactorySetupShipOut: " + statusDetailed);
                }
                // isEMS is passed to the CPM loader as its isHV argument and so changes how the
                // core key and power level are parsed.
                bool isEMS = m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.EMS;
                bool isML = m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ML;

                // A level above Factory also fails here, even though HasFactoryAccess would have
                // enabled the command.
                if (m_nodeAccessLevel.Current != cliNodeAccessLevel.Factory)
                {
                    statusDetailed = "Cannot set model options without factory access.";
                    throw new Exception("FactorySetupShipOut: " + statusDetailed);
                }

                // Ok motor is valid to get done with an setup saved in xml database
                string[] partNumParts = finalPartNumber.Split('-');

                // check to see that the model is compatible with previous model (some components can't be changed once motor is built)
                if (isML)
                {
                    // statusDetailed is set before the length check so that both this throw and
                    // any throw from the compatibility check report the expected format.
                    statusDetailed = "Part number format: ML-<model>-<core> bad: " + finalPartNumber;
                    // ML numbers need exactly three dash-separated parts, e.g. "ML-A-B" splits
                    // into 3; the third part is later used as the core key and the second as the
                    // model.
                    if (partNumParts.Length != 3)
                    {
                        throw new Exception("FactorySetupShipOut: " + statusDetailed);
                    }
                    // The return value is not used; incompatibility is reported by the exception
                    // thrown inside.
                    CheckMLPartCompatible(m_node, partNumParts, finalPartNumber);
                }
                else
                {
                    statusDetailed = "Part number format: CPM-<model>-<core>-<resolution><shaft><seal>"
                                     + (isAdvanced ? "<advanced>" : string.Empty) + " bad: " + finalPartNumber;
                    // CPM numbers need exactly four parts, e.g. "CPM-A-B-C" splits into 4, which
                    // PartNumberParser then decodes into core, model, resolution and options.
                    if (partNumParts.Length != 4)
                    {
                        throw new Exception("FactorySetupShipOut: " + statusDetailed);
                    }
                    CheckCPMPartCompatible(m_node, partNumParts);
                }

                // Ok now can start the process of downloading the setup from the xml, first section might be CP or ML
                FactorySettingsDB factorySettings = new FactorySettingsDB();
                statusDetailed = "Can't open factory settings XML file!";
                // The database is opened by the constructor; if it is not ready, no settings have
                // been written yet.
                if (!factorySettings.IsReady)
                {
                    throw new Exception("FactorySetupShipOut: " + statusDetailed);
                }
                // Step 1 start with initial motor settings
                if (isML && (!LoadMLParamsFromXML(m_node, factorySettings, fieldHwPlatform, partNumParts, ref statusDetailed)))
                {
                    throw new Exception("FactorySetupShipOut: " + statusDetailed);
                }

                if (!isML && (!LoadCPMParamsFromXML(m_node, factorySettings, fieldHwPlatform, partNumParts, ref statusDetailed, isEMS)))
                {
                    throw new Exception("FactorySetupShipOut: " + statusDetailed);
                }

                statusDetailed = "Setting final part number: " + finalPartNumber;
                // The part number is written only after all model-specific sections have loaded.
                m_node.SetPartNumber(finalPartNumber);
                // Refresh the BitField because it was reread after the SetPartNumber call
                optionRegister.Refresh();

                statusDetailed = $"Setting firmware mask field: {maskFwVersion}";
                // Everything from here to the final save is inside this if. If the FWverMask field
                // is missing, control falls to the throw at the end with the firmware mask step as
                // the reported status.
                if (optionRegister.TryGetField("FWverMask", out IParamField fieldMaskFw))
                {
                    fieldMaskFw.ValueSetRequest(maskFwVersion ? 1u : 0);
                    
                    // check for HW required or doesn't exist - requires old firmware, set ShipVerSet = 0;
                    if (m_node.TryGetParamBase(ParameterKeys.FIRMWARE_READ_ONLY_VER_REG, out IParameterBase paramBase)
                        && (paramBase is IFirmwareVersionParam fwVerParam)
                        && m_node.TryGetField(ParameterKeys.SHIPOUT_VERSION_REG, "FwMajor", out IParamField fieldFwMajor)
                        && m_node.TryGetField(ParameterKeys.SHIPOUT_VERSION_REG, "FwMinor", out IParamField fieldFwMinor)
                        && m_node.TryGetField(ParameterKeys.SHIPOUT_VERSION_REG, "FwBuild", out IParamField fieldFwBuild)
                        && m_node.TryGetField(ParameterKeys.SHIPOUT_VERSION_REG, "SettingsVersion", out IParamField fieldFwSettingsVersion))
                    {
                        statusDetailed = "Setting shipout FW version: " + fwVerParam.Value;
                        fieldFwMajor.ValueSetRequest(fwVerParam.Major);
                        fieldFwMinor.ValueSetRequest(fwVerParam.Minor);
                        fieldFwBuild.ValueSetRequest(fwVerParam.Build);
                        // The file revision is optional in the database; without it the ship-out
                        // version cannot be completed, so the operation stops before ShipVerSet is
                        // written.
                        uint? uiSettingsVer = factorySettings.FileRevision;
                        statusDetailed = $"Setting shipout settings version: {uiSettingsVer}";
                        if (!uiSettingsVer.HasValue)
                        {
                            throw new Exception("FactorySetupShipOut: " + statusDetailed);
                        }
                        fieldFwSettingsVersion.ValueSetRequest(uiSettingsVer.Value);
                        statusDetailed = "Setting shipout saved";

                        // this must be last since it is a flag that is check last
                        if (!optionRegister.TryGetField("ShipVerSet", out IParamField fieldShipOutVer))
                        {
                            throw new Exception("FactorySetupShipOut: " + statusDetailed);
                        }
                        fieldShipOutVer.ValueSetRequest(0x01);

                    }

                    else
                    {
                        // On this path ShipVerSet is cleared to 0 instead of being left at its
                        // previous value.
                        statusDetailed = "Setting shipout not saved, old firmware";
                        if (!optionRegister.TryGetField("ShipVerSet", out IParamField fieldShipOutVer))
                        {
                            throw new Exception("FactorySetupShipOut: " + statusDetailed);
                        }
                        fieldShipOutVer.ValueSetRequest(0x00);
                    }

                    // Factory set defaults before going on to loading model settings
                    statusDetailed = "Restoring factory user defaults";
                    // Defaults are restored after the part number and ship-out fields are written
                    // and before the "All" section is applied. App.ShowMessageBox is passed in for
                    // that command's own messages.
                    new RestoreFactoryDefaults(EventCollection.Instance, m_node, m_networkTree, true).Execute(App.ShowMessageBox);

                    statusDetailed = "Can't find All settings";
                    // The "All" section is applied last, on top of the restored defaults. If the
                    // save command is not available, the ?. skips the EEPROM save without an
                    // error.
                    if (factorySettings.LookupMotor("All"))
                    {
                        factorySettings.LoadNodeFromElement(m_node, factorySettings.ModelItemsElement);
                        m_node.CommandShepherd.TryGetCommand(CommandKeysEnum.SaveSettingsToEEProm)?.Execute();
                        return;
                    }
                }
                // Reached only when the "All" section or the FWverMask field is missing;
                // statusDetailed says which step it was.
                throw new Exception("FactorySetupShipOut: " + statusDetailed);
            }
            catch (Exception eX)
            {
                // The current step is appended only when the message does not already contain it.
                // For example, the "FactorySetupShipOut: " + statusDetailed throws are shown once,
                // while an exception from CheckMLPartCompatible gets "\nPerforming: Part number
                // format: ..." added.
                App.ShowMessageBox(new MessageBoxParamGroup((!eX.Message.Contains(statusDetailed) ? eX.Message + "\nPerforming: " + statusDetailed : eX.Message), 
                    "Error During Factory Setup Ship Out!",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error,
                    System.Windows.MessageBoxResult.OK));
            }
        }

        /// <summary>
        /// The ML models vary based on part model (SD1100 vs MD1000), so make sure that 
        /// in a Factory Setup/Shipout operation that all the pieces of the P/N match
        /// </summary>
        /// <param name="finalPartNumber">Used for error reporting</param>
        private bool CheckMLPartCompatible(INode m_node, string[] partNumParts, string finalPartNumber)
        {
            // The stored part number must have exactly five dash-separated parts, and its third
            // part must equal the third part of the new number. Any mismatch throws, so the method
            // either returns true or throws.
            if (!m_node.TryGetParam(ParameterKeys.PERSONALITY_REG, out IParameter<string> existingPartNumber))
            {
                throw new Exception(string.Format("FactorySetupShipOut: Node did not contain {0} param!",
                    ParameterKeys.PERSONALITY_REG));
            }
            // Splits the stored number so its third segment can be compared with the third segment
            // of the new number.
            string[] partNumOfNodeParts = existingPartNumber.Value.Split('-');
            if (partNumParts.Length < 2)
            {
                throw new Exception(string.Format(
                    "FactorySetupShipOut: New part number: {0} is an incorrect part number format.", finalPartNumber));
            }
            if (partNumOfNodeParts.Length != 5)
            {
                throw new Exception("FactorySetupShipOut: Part number in EEPROM is invalid: "
                    + existingPartNumber.Value);
            }
            // The third segment is compared as an exact, case-sensitive string, e.g. "X1" against
            // "x1" is rejected.
            if (partNumOfNodeParts[2] != partNumParts[2])
            {
                throw new Exception("FactorySetupShipOut: Specified model: "
                                    + partNumParts[2] + " is incompatible with existing model: "
                                    + partNumOfNodeParts[2]);
            }
            return true;
        }

        /// <summary>
        /// The CP models vary based on part model (increased torque - 38PLM vs 23PLH), so make sure that 
        /// in a Factory Setup/Shipout operation that all the pieces of the P/N match
        /// </summary>
        private bool CheckCPMPartCompatible(INode m_node, string[] partNumParts)
        {
            // Compares the core key and shaft size of the stored and new part numbers using
            // PartNumberParser. As in the ML check, the result is either true or an exception.
            if (!m_node.TryGetParam(ParameterKeys.PERSONALITY_REG, out IParameter<string> existingPartNumber))
            {
                throw new Exception(string.Format("FactorySetupShipOut: Node did not contain {0} param!",
                    ParameterKeys.PERSONALITY_REG));
            }

            // The HwPlatform field is looked up only so that a node without it is rejected; isEMS
            // is taken from the node's HardwarePlatform property.
            if (!m_node.TryGetBitFieldParam(ParameterKeys.OP_INFO_REG, out IBitFieldParam optionRegister)
                || !optionRegister.TryGetField("HwPlatform", out IParamField fieldHwPlatform))
            {
                throw new Exception("CheckCPMPartCompatible: Missing HW Platform field!");
            }
            bool isEMS = m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.EMS;

            string[] partNumOfNodeParts = existingPartNumber.Value.Split('-');
            // A stored number with fewer than three segments cannot be decoded, so the node is
            // rejected instead of being compared.
            if (partNumOfNodeParts.Length >= 3)
            {
                // The same isEMS flag is used for both keys, so stored and new numbers are decoded
                // the same way.
                if (PartNumberParser.CoreKey(partNumOfNodeParts, isEMS) != PartNumberParser.CoreKey(partNumParts, isEMS))
                {
                    throw new Exception(
                        "FactorySetupShipOut: Specified model: "
                        + PartNumberParser.CoreKey(partNumParts, isEMS) 
                        + " is incompatible with existing model: "
                        + PartNumberParser.CoreKey(partNumOfNodeParts, isEMS));
                }
                // A stored shaft size of "x" accepts any new shaft size; any other stored value
                // must match exactly.
                if ((PartNumberParser.ShaftSize(partNumOfNodeParts) != PartNumberParser.ShaftSize(partNumParts))
                    && (PartNumberParser.ShaftSize(partNumOfNodeParts) != "x"))
                {
                    throw new Exception("FactorySetupShipOut: Specified shaft option: "
                                        + PartNumberParser.ShaftSize(partNumParts) 
                                        + " is incompatible with existing shaft option: "
                                        + PartNumberParser.ShaftSize(partNumOfNodeParts));
                }
            }
            else
            {
                throw new Exception("FactorySetupShipOut: Part number in EEPROM is invalid: "
                    + existingPartNumber.Value);
            }
            return true;
        }

        /// <summary>
        /// Applies factory XML sections to the node in a fixed order: hardware init, hardware,
        /// core, model, resolution and Basic/Advanced option. Each Lookup call selects a section,
        /// and the following LoadNodeFromElement writes its items to the node. A missing section
        /// returns false with setupStage naming it; the one exception is the HW section, which
        /// throws.
        /// </summary>
        private bool LoadMLParamsFromXML(INode m_node, FactorySettingsDB xml, 
            IParamField hwPlatFld, string[] partNumParts, ref string setupStage)
        {
            // Section names are built from the platform field value, e.g. a value of 3 gives
            // "HWinit3" here and "HW3" below.
            string motorName = $"HWinit{hwPlatFld.Value}";
            setupStage = "Can't find motor initial settings: " + motorName;
            if (!xml.LookupMotor(motorName))
            {
                return false;
            }

            xml.LoadNodeFromElement(m_node, xml.FactoryItemsElement);
            setupStage = $"Loading HW {hwPlatFld.Value}";
            if (!xml.LookupMotor($"HW{hwPlatFld.Value}"))
            {
                // The message starts with the loader name and ends with setupStage, so the
                // caller's catch shows it once.
                throw new Exception($"LoadMLParamsFromXML {setupStage}");
            }
            xml.LoadNodeFromElement(m_node, xml.FactoryItemsElement);

            setupStage = "Can't find hardware specific motor items: " + motorName;
            if (!xml.LookupMotor(motorName))
            {
                return false;
            }

            // True when 3 char model was used
            motorName = partNumParts[2];
            setupStage = "Can't find motor core HW settings: " + motorName;
            if (!xml.LookupCore(motorName))
            {
                return false;
            }
            xml.LoadNodeFromElement(m_node, xml.FactoryItemsElement);

            motorName = partNumParts[1];
            setupStage = "Can't find model settings: " + motorName;
            if (!xml.LookupMotorWithHW(motorName, hwPlatFld.Value))
            {
                return false;
            }
            xml.LoadNodeFromElement(m_node, xml.ModelItemsElement);

            // The last two sections use fixed names, still matched against the hardware platform.
            motorName = @"CPOpt_SCE";
            setupStage = "Can't find resolution based settings: " + motorName;
            if (!xml.LookupMotorWithHW(motorName, hwPlatFld.Value))
            {
                return false;
            }
            xml.LoadNodeFromElement(m_node, xml.ModelItemsElement);

            motorName = @"SCOpt_A";
            setupStage = "Basic/Advanced settings: " + motorName;
            if (!xml.LookupMotorWithHW(motorName, hwPlatFld.Value))
            {
                return false;
            }
            xml.LoadNodeFromElement(m_node, xml.ModelItemsElement);
            return true;
        }

        /// <summary>
        /// Applies CPM factory XML sections in order: hardware init, hardware, core, core power
        /// limits, series-resolution limits, model, optional firmware-specific settings, resolution
        /// and, for SC or Classic nodes, the Basic/Advanced level. Keys come from PartNumberParser.
        /// An empty key or a missing section returns false, and setupStage names the failing step.
        /// </summary>
        private bool LoadCPMParamsFromXML(INode node,
                                          FactorySettingsDB xml,
                                          IParamField hwPlatFld,
                                          string[] partNumParts,
                                          ref string setupStage,
                                          bool isHV)
        {
            // hwCode starts as the platform value and is swapped for HwCodeSealedCp when the core
            // segment matches three digits, any character and J, F or H, and the model segment
            // does not contain "EC" plus two characters. IsMatch is unanchored, so a core such as
            // "123XH" matches and a model containing "EC20" blocks the swap.
            uint hwCode = hwPlatFld.Value;
            if (Regex.IsMatch(partNumParts[2], "[0-9]{3}.[JFH]") && !Regex.IsMatch(partNumParts[1], @"EC.."))
            {
                // EC20 models must have rope option so don't sneak with serial NS
                hwCode = HwCodeSealedCp;
            }
            bool isAdvanced = (node.NodeType == cliIInfo._nodeTypes.SC) || (node.NodeType == cliIInfo._nodeTypes.Classic);

            // The init section always uses the raw platform value; the sections after it use
            // hwCode, which may be the substituted code.
            string motorName = $"HWinit{hwPlatFld.Value}";
            setupStage = "Can't find motor initial settings: " + motorName;
            if (!xml.LookupMotor(motorName))
            {
                return false;
            }

            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);
            motorName = $"HW{hwCode}";
            setupStage = "Can't find hardware specific motor items: " + motorName;
            if (!xml.LookupMotor(motorName))
            {
                return false;
            }
            
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            motorName = PartNumberParser.CoreKey(partNumParts, isHV);
            setupStage = "Can't find motor core HW settings: " + motorName;
            if (string.IsNullOrWhiteSpace(motorName) || !xml.LookupCore(motorName))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            motorName = PartNumberParser.CoreKey(partNumParts, isHV);
            setupStage = "Can't find model power limits: " + motorName;
            // The power level and the SK flag are parsed from the same parts, with isHV changing
            // how the power level is read.
            if (string.IsNullOrWhiteSpace(motorName) || !xml.LookupCoreWithPowerLevel(motorName, PartNumberParser.GetPowerLevel(partNumParts, isHV), PartNumberParser.IsModelSK(partNumParts)))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            motorName = PartNumberParser.CoreKey(partNumParts, isHV);
            setupStage = "Can't find model power series-res limits: " + motorName;
            if (!xml.LookupCoreWithPowerLevelSeriesRes(motorName, PartNumberParser.GetPowerLevel(partNumParts, isHV), PartNumberParser.IsModelSK(partNumParts), PartNumberParser.SeriesEncResKey(partNumParts)))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.FactoryItemsElement);

            motorName = PartNumberParser.ModelKey(partNumParts);
            setupStage = "Can't find model settings: " + motorName;
            if (string.IsNullOrWhiteSpace(motorName) || !xml.LookupMotorWithHW(motorName, hwCode))
            {
                return false;
            }
            
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // This reads the ship-out version still stored in the node, because
            // FactorySetupShipOut writes the new one only after the loaders run. A node without
            // this register skips the firmware-specific section.
            if (m_node.TryGetParamBase(ParameterKeys.SHIPOUT_VERSION_REG, out IParameterBase paramBase)
                && (paramBase is IShipoutVersionParam fwVerParam))
            {
                motorName = PartNumberParser.ModelKey(partNumParts);
                // Picks firmware section 0 for a stored major version below 2 and 1 otherwise,
                // e.g. FwMajor 1 gives 0 and FwMajor 3 gives 1.
                int fwIndex = (fwVerParam.FwMajor < 2) ? 0 : 1; 
                setupStage = "Can't find firmware specific settings: " + motorName;
                if (string.IsNullOrWhiteSpace(motorName) || !xml.LookupMotorWithFW(motorName, fwIndex))
                {
                    return false;
                }
                xml.LoadNodeFromElement(node, xml.ModelItemsElement);
            }

            motorName = PartNumberParser.EncResKey(partNumParts);
            setupStage = "Can't find resolution based settings: " + motorName;
            if (string.IsNullOrWhiteSpace(motorName) || !xml.LookupMotorWithHW(motorName, hwCode))
            {
                return false;
            }
            xml.LoadNodeFromElement(node, xml.ModelItemsElement);

            // The Basic/Advanced level comes from the part number and is applied only to SC and
            // Classic nodes.
            if (isAdvanced)
            {
                motorName = PartNumberParser.SwLevelKey(partNumParts);
                setupStage = "Basic/Advanced settings: " + motorName;
                if (string.IsNullOrWhiteSpace(motorName) || !xml.LookupMotorWithHW(motorName, hwCode))
                {
                    return false;
                }
                xml.LoadNodeFromElement(node, xml.ModelItemsElement);
            }
            return true;
        }


        /// <summary>
        /// Runs once, guarded by IsDisposed. On explicit disposal it detaches both change handlers
        /// (the Enabled one only if the field was found) and disposes the command.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);

                    m_enabledField?.ValueChanged.RemoveHandler(EnabledChanged);

                    FactorySetupShipOutCommand.Dispose();
                }
            }
        }


        /// <summary>
        /// Both fields are assigned through out arguments in the constructor and may stay null when
        /// the node lacks the parameter.
        /// </summary>
        private readonly IParamField m_enabledField;
        private readonly IParameter<string> m_partNumber;
    }
}
