/*
 * Turns a node's parameter description into a typed parameter object that reads and writes its
 * value through a provider wrapped around the node. CreateParam switches on the value type
 * reported by paramInfo and hands off to a generic numeric builder, a string builder, a bit-field
 * builder or one of three version builders. Any other value type goes to the double builder.
 * Numeric and string parameters are refreshed right after they are built, so failures can surface
 * during creation. Bit-field parameters get their named fields from GenerateFieldList, which picks
 * a field-definition set by parameter key after refreshing the node's firmware version code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using FieldDefinitions = Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;

using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Class for creating parameters from a node
    /// </summary>
    internal class NodeParamGenerator : INodeParamGenerator
    {
        // CreateParam implementation
        public IParameterBase CreateParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            // Only the reported value type chooses the builder here; the parameter key matters
            // only inside the string and bit-field builders, which reject or leave bare any key
            // they do not know.
            switch (paramInfo.ParamValueType)
            {
                // Redirect to the correct instantiator function for the parameter type
                case cliParamValueTypes.valtDouble:
                    // Double, Int32 and UInt32 share one generic builder; T only changes the type
                    // that CliNodeParam and Parameter hold the value as.
                    return CreateParam<double>(node, paramInfo, writeAccessProvider);

                case cliParamValueTypes.valtInt32:
                    return CreateParam<int>(node, paramInfo, writeAccessProvider);

                case cliParamValueTypes.valtUInt32:
                    return CreateParam<uint>(node, paramInfo, writeAccessProvider);

                case cliParamValueTypes.valtString:
                    // String values are not read from the parameter register by number;
                    // CreateStringParam maps the key to a property of node.Info instead.
                    return CreateStringParam(node, paramInfo, writeAccessProvider);

                case cliParamValueTypes.valtBitField:
                    return CreateBitFieldParam(node, paramInfo, writeAccessProvider);
                case cliParamValueTypes.valtVerFirmware:
                    return CreateFirmwareVersionParam(node, paramInfo, writeAccessProvider);
                case cliParamValueTypes.valtVerHardware:
                    return CreateHardwareVersionParam(node, paramInfo, writeAccessProvider);
          
                case cliParamValueTypes.valtVerShipOut:
                    return CreateShipoutVersionParam(node, paramInfo, writeAccessProvider);

                default:
                    // Any value type not listed above goes through the static ParamCreatorFallback
                    // delegate, which is CreateParam<double>. An unlisted type is therefore read
                    // as a double, and if that read fails the caller gets the same wrapped
                    // ArgumentException as a listed double parameter.
                    return ParamCreatorFallback(node, paramInfo, writeAccessProvider);
            }
        }

        // Delegate for default template
        private delegate IParameterBase ParamCreator(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider);

        //Default value creator
        static readonly ParamCreator ParamCreatorFallback = CreateParam<double>;
        /// <summary>
        /// Creates parameters from a node and a paramInfo.
        /// </summary>
        static IParameter<T> CreateParam<T>(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
            where T : IComparable, IConvertible
        {
            // ArgumentException, OverflowException and two specific cnException error codes are
            // all rethrown as an ArgumentException naming paramInfo and the parameter number, with
            // the original kept as the inner exception. A cnException with any other error code is
            // not caught and reaches the caller unchanged.
            try
            {
                //Creates the parameters through the best suitable provider
                IParameter<T> param = new Parameter<T>(new CliNodeParam<T>(node, paramInfo), paramInfo, writeAccessProvider);
                // Refresh runs inside the try block, so an exception it throws for one of the
                // handled cases is converted by the handlers below rather than reaching the caller
                // in its raw form.
                param.Refresh();

                return param;
            }
            catch (ArgumentException e)
            {
                //Parameter params do not match a method or constructor
                throw new ArgumentException($"Parameter #{paramInfo.ParamNum} creation failed.",
                    nameof(paramInfo), e);
            }
            catch (OverflowException e)
            {
                // Parameter exists within node but does not currently have a T quantity.
                // check if this foundation version has implemented this parameter
                throw new ArgumentException($"Parameter #{paramInfo.ParamNum} creation failed.",
                    nameof(paramInfo), e);
            }
            catch (cnException e) when ((int)e.ErrorCode == unchecked((int)0x80040101) 
                                        || (int)e.ErrorCode == unchecked((int)0x80040102))
            {
                // Parameter exists within node but does not currently have a T quantity.
                // check if this foundation version has implemented this parameter
                throw new ArgumentException($"Parameter #{paramInfo.ParamNum} creation failed.",
                    nameof(paramInfo), e);
            }
        }

        static IParameterBase CreateStringParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            // Each case wraps a different property of node.Info in a CliNodeString, so the key
            // alone decides which node string backs the parameter.
            CliNodeString module;
            switch (paramInfo.Key)
            {
                case ParameterKeys.cpmParamHwDesc:
                    module = new CliNodeString(node.Info.Model);
                    break;

                case ParameterKeys.cpmParamNodeUserDesc:
                    module = new CliNodeString(node.Info.UserDesc);
                    break;

                case ParameterKeys.cpmParamNodeUserID:
                    module = new CliNodeString(node.Info.UserID);
                    break;

                case ParameterKeys.cpmParamCtrlFileName:
                    module = new CliNodeString(node.Info.MotorFilename);
                    break;
                default:
                    // Keys without a string source end in an ArgumentException whose message
                    // carries the enum name. Enum.GetName returns null for a value with no defined
                    // name, which leaves the name blank in the message.
                    string enumName = Enum.GetName(typeof(ParameterKeys), paramInfo.Key);
                    throw new ArgumentException("Specified parameter " + enumName + " is not defined a string type.",
                        nameof(paramInfo));
            }

            IParameter<string> param = new Parameter<string>(module, paramInfo, writeAccessProvider);
            // Unlike CreateParam<T>, this refresh is not inside a try block, so anything it throws
            // reaches the caller unwrapped.
            param.Refresh();

            return param;
        }

        static IParameterBase CreateBitFieldParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            // get string information about each bit
            IDictionary<string, IParamField> fieldDict = new Dictionary<string, IParamField>();

            // The parameter is built before its fields because each ParamField takes the owning
            // parameter as its first argument; fieldDict is handed to the constructor while still
            // empty and is filled afterwards.
            BitFieldParam param = new BitFieldParam(new CliBitFieldProvider(node.Info.Ex, paramInfo), paramInfo, fieldDict, writeAccessProvider);

            // A null result means no field-definition set exists for this key, and the parameter
            // is returned with no entries added to fieldDict.
            IReadOnlyCollection<FieldDefinitions.FieldDefinition> fields = GenerateFieldList(paramInfo.Key, node);

            if (fields != null)
            {
                foreach (var field in fields)
                {
                    // Dictionary.Add throws ArgumentException on a repeated key, so a definition
                    // set that repeats a field name makes creation of the whole parameter fail.
                    fieldDict.Add(field.Name, 
                        new ParamField(param, field.Name, field.WordIndex, field.Section, field.States, field.Visibility));
                }
            }
            // No Refresh is called here, in contrast to the numeric and string builders.
            return param;
        }

        static IParameterBase CreateHardwareVersionParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            // The hardware, firmware and ship-out version builders differ only in the wrapper
            // class; all three read through a CliBitFieldProvider over node.Info.Ex and are
            // returned without a refresh.
            return new HardwareRevisionParam(new CliBitFieldProvider(node.Info.Ex, paramInfo), paramInfo, writeAccessProvider);
        }

        // use same method as HW but apply everything to the FW-specific parameter type
        static IParameterBase CreateFirmwareVersionParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            return new FirmwareVersionParam(new CliBitFieldProvider(node.Info.Ex, paramInfo), paramInfo, writeAccessProvider);
        }

        static IParameterBase CreateShipoutVersionParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
        {
            return new ShipoutVersionParam(new CliBitFieldProvider(node.Info.Ex, paramInfo), paramInfo, writeAccessProvider);
        }

        /// <summary>
        /// Internal static, so code outside this class can obtain the same field list for a key
        /// without building a parameter. It returns null when the key has no definition set.
        /// </summary>
        internal static IReadOnlyCollection<FieldDefinitions.FieldDefinition> GenerateFieldList(ParameterKeys key, cliINode node)
        {
            // Refresh this parameter so that we can be sure each definition fields fit the firmware
            node.Info.FirmwareVersionCode.Refresh();

            FieldDefinitions.IRegisterFields definitions;
            // Several keys share one definition class. Classes that take the node may vary their
            // fields with it; the others are built without it.
            switch (key)
            {
                //	0x95	149		Cpm.params.outcfg
                //	0xB3	179		Cpm.status.commanded	
                //	0xB4	180		Cpm.status.event	
                //	0xB5	181		Cpm.status.motion	
                //	0xB6	182		Cpm.status.state	
                //	0xA8	168		Cpm.tune.config
                //	0xAB	171		Cpm.config.app
                //	0x3E	62		Cpm.config.options
                //	0xAA	170		Cpm.config.hw
                case ParameterKeys.cpmParamIoPointOutputMask:
                case ParameterKeys.cpmStatusIOStateOutputs:
                case ParameterKeys.cpmStatusOutput:
                case ParameterKeys.cpmParamIoPointOutputConfig:
                    // Four output-related keys, covering masks, status and configuration, share
                    // the CpmOutFields layout.
                    definitions = new FieldDefinitions.CpmOutFields(node);
                    break;
                case ParameterKeys.cpmXpsFeature1:
                case ParameterKeys.cpmXpsFeature3:
                case ParameterKeys.cpmXpsFeature6:
                case ParameterKeys.cpmXpsFeature7:
                case ParameterKeys.cpmXpsFeature9:
                case ParameterKeys.cpmXpsFeature10:
                case ParameterKeys.cpmXpsFeature13:
                case ParameterKeys.cpmXpsFeature14:
                    // XpsFeatFields is built with true for this group of feature keys and with
                    // false for the group below; the flag is the only difference between the two
                    // groups.
                    definitions = new FieldDefinitions.XpsFeatFields(node, true);
                    break;
                case ParameterKeys.cpmXpsFeature2:
                case ParameterKeys.cpmXpsFeature4:
                case ParameterKeys.cpmXpsFeature5:
                case ParameterKeys.cpmXpsFeature8:
                case ParameterKeys.cpmXpsFeature11:
                case ParameterKeys.cpmXpsFeature12:
                case ParameterKeys.cpmXpsFeature15:
                    definitions = new FieldDefinitions.XpsFeatFields(node, false);
                    break;
                case ParameterKeys.cpmStatusCommandedState:
                case ParameterKeys.cpmStatusEvent:
                case ParameterKeys.cpmStatusNmtState:
                case ParameterKeys.cpmStatusStateCode:
                case ParameterKeys.cpmStatusWarnings:
                case ParameterKeys.cpmStatusMMStatus:
                    // Six status keys share CpmStatusRegFields, which is built without the node.
                    definitions = new FieldDefinitions.CpmStatusRegFields();
                    break;
                case ParameterKeys.cpmParamNvParamsTune:
                    definitions = new FieldDefinitions.CpmTuneConfigRegFields();
                    break;
                case ParameterKeys.cpmParamNvParamsApp:
                    definitions = new FieldDefinitions.CpmAppConfigFields(node);
                    break;
                case ParameterKeys.cpmParamOptions:
                    definitions = new FieldDefinitions.CpmOptionFields();
                    break;
                case ParameterKeys.cpmParamNvParamsHw:
                    definitions = new FieldDefinitions.CpmHwConfigFields(node);
                    break;
                case ParameterKeys.cpmStatusStopCode:
                    definitions = new FieldDefinitions.CpmStopFields();
                    break;

                // 0xCF 207 Cpm.params.calofs
                case ParameterKeys.cpmParamRAS_Config:
                    // RASConFields takes no node, so the same field list is produced for every
                    // node.
                    definitions = new FieldDefinitions.RASConFields();
                    break;

                // 0x1AC	428		Cpm.realtime.pwm.status
                case ParameterKeys.cpmPwmStatus:
                    definitions = new FieldDefinitions.PowerStatusFields();
                    break;

                // 0x1CE	462		Cpm.params.eventShutdowns
                case ParameterKeys.cpmParamShutdownStatus:
                    // EventShutdownMaskFields receives the node, so its field list is built per
                    // node.
                    definitions = new FieldDefinitions.EventShutdownMaskFields(node);
                    break;

                // 0xAF 175	Cpm.params.alertreg
                // 0xB0 176	Cpm.params.estop
                // 0xB1 177	Cpm.params.outcfg
                // 0xB2 178	Cpm.params.runningStatusRegister
                // 0x1B2 434	Cpm.params.motionstatusmask
                // 0xB8 184	Cpm.status.alert

                case ParameterKeys.cpmParamAlertMask:
                case ParameterKeys.cpmParamEStopMask:
                case ParameterKeys.cpmParamOutputStateMask:
                case ParameterKeys.cpmParamRunningStatusMask:
                case ParameterKeys.cpmParamMotionStatusMask:
                case ParameterKeys.cpmStatusAlerts:
                    // Six mask and alert-status keys share AlertRegFields, built from the node, so
                    // they expose the same field names.
                    definitions = new FieldDefinitions.AlertRegFields(node);
                    break;

                // 0x19D	413		Cpm.params.inputActions.control
                case ParameterKeys.cpmParamInputActionsControl:
                    definitions = new FieldDefinitions.InputActionsFields();
                    break;

                // 0x11D	285		cpm.params.psd.setflags
                // 0x11E	286		cpm.params.psd.runtimeflags
                case ParameterKeys.cpmParamPSDSetupBitmap:
                    // The setup and runtime bitmaps use separate definition classes, each built
                    // from the node.
                    definitions = new FieldDefinitions.SetFlagsFields(node);
                    break;
                case ParameterKeys.cpmParamPSDRuntimeBitmap:
                    definitions = new FieldDefinitions.RuntimeFlagsFields(node);
                    break;

                // 0x166    358         Cpm.params.drivemode    Drive mode configuration
                case ParameterKeys.cpmParamDrivePowerMode:
                    definitions = new FieldDefinitions.DriveModeFields();
                    break;

                // 0x23		35			Cpm.diag.iostate	Diagnostic I/O state
                case ParameterKeys.cpmDiagIOStateInputs:
                    // The diagnostic input state and the test-point input types below use
                    // different classes, TestPointIoFields and TestPointIo1Fields.
                    definitions = new FieldDefinitions.TestPointIoFields(node);
                    break;

                // 0x206	518	
                case ParameterKeys.cpmTP1IOInputTypes:
                    definitions = new FieldDefinitions.TestPointIo1Fields(node);
                    break;

                //0x202     514     Cpm.params.moveoptions  Move Options
                case ParameterKeys.cpmParamMoveOptions:
                    // The class name is spelled MoveOptionsFIelds and must be referenced exactly
                    // so.
                    definitions = new FieldDefinitions.MoveOptionsFIelds(node);
                    break;

                // 0x1FF 511 Cpm.status.motorhohstatus Motor status register
                case ParameterKeys.cpmStatusMotorStatus:
                    definitions = new FieldDefinitions.MLMotorStatusRegFields(node);
                    break;
                //0x207     519     Cpmparams.testpointIOinputs[x].actions
                // Input Map Register
                case ParameterKeys.cpmTP1IOInputActions:
                    // InputMapRegisterFields is built without the node, unlike the test-point
                    // input types case above.
                    definitions = new FieldDefinitions.InputMapRegisterFields();
                    break;

                // 0x209	521	Cpm.servoProc.controlWord	Control Word
                case ParameterKeys.cpmServoProcControlWord:
                    definitions = new FieldDefinitions.ControlWordFields();
                    break;

                default:
                    // Keys with no definition set return null here without calling GetFields, and
                    // CreateBitFieldParam then adds no fields.
                    return null;
            }

            // GetFields on the chosen definition set produces the collection handed back to the
            // caller, which is the list CreateBitFieldParam turns into ParamField entries.
            if (definitions == null)
                return null;
            else 
                return definitions.GetFields();
        }
    }
}
