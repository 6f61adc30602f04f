/*
 * Turns one parameter description read from a node into a parameter object, picking the class from
 * the reported value type and, for bit-field registers, a field layout from the parameter key. The
 * public CreateParam is the only entry point: it hands off to private static builders, and any
 * value type without its own case is built as a double. The numeric and string builders call
 * Refresh before returning, and the numeric builder turns the failures that mean a parameter
 * cannot be built into ArgumentException. The bit-field builder must create the parameter before
 * its fields, because each field refers back to it, and it takes the field definitions from
 * GenerateFieldList, which also refreshes the node's firmware version code first.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using FieldDefinitions = Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Helper class for creating node parameter objects from a node's parameter information.
    /// </summary>
    class NodeParamGenerator : INodeParamGenerator
    {
        /// <summary>
        /// Shared signature of the private builders, so a generic builder can be stored as a
        /// delegate. CreateParam&lt;double&gt; returns INodeParameter&lt;double&gt;, which converts
        /// by reference to INodeParameterBase, so its method group fits this delegate type.
        /// </summary>
        private delegate INodeParameterBase ParamCreator(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        );

        /// <summary>
        /// Used when more specific parameter types are not identified
        /// </summary>
        private static readonly ParamCreator ParamCreatorFallback = CreateParam<double>;

        /// <summary>
        /// Creates the parameter object described by the given parameter information.
        /// </summary>
        /// <param name="node">The cliNode being read from</param>
        /// <param name="paramInfo">The specific parameter information from the node</param>
        /// <param name="writeAccessProvider">The WriteAccessProvider to give to the new param</param>
        /// <returns>The constructed paramater object.</returns>
        public INodeParameterBase CreateParam(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        )
        {
            // Dispatch on the value type the node reports for this parameter. Each branch returns
            // a newly built object or lets the builder's exception pass through, since nothing is
            // caught at this level.
            switch (paramInfo.ParamValueType)
            {
                case sFndCLIWrapper.cliParamValueTypes.Double:
                    // The three numeric branches differ only in the T given to the generic
                    // builder. Each of double, int and uint meets its IConvertible and IComparable
                    // constraint.
                    return CreateParam<double>(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.Integer:
                    return CreateParam<int>(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.UnsignedInteger:
                    return CreateParam<uint>(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.String:
                    // String parameters are then told apart by parameter key rather than by value
                    // type. A cvtString parameter whose key is not listed in CreateStringParam
                    // makes this call throw ArgumentException.
                    return CreateStringParam(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.BitField:
                    // Bit-field parameters get a field layout chosen by key. A key with no layout
                    // still yields a parameter, just one with no fields.
                    return CreateBitFieldParam(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.FirmwareVersion:
                    // The three version codes each have a class of their own built over
                    // node.Info.Ex. Unlike the numeric and string builders, these builders do not
                    // call Refresh.
                    return CreateFirmwareVersionParam(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.HardwareVersion:
                    return CreateHardwareVersionParam(node, paramInfo, writeAccessProvider);

                case sFndCLIWrapper.cliParamValueTypes.ShipoutVersion:
                    return CreateShipoutVersionParam(node, paramInfo, writeAccessProvider);

                default:
                    // Reached for any value type not matched above. Calling the delegate does the
                    // same as calling CreateParam<double> directly.
                    return ParamCreatorFallback(node, paramInfo, writeAccessProvider);
            }
        }

        /// <summary>
        /// Builds a numeric parameter over node.Info.Ex and reads it once through Refresh before
        /// returning, so a failed build and a failed first read surface the same way. The failures
        /// treated as "cannot build this parameter" are rethrown as ArgumentException with
        /// parameter name "paramInfo", the parameter number in the message and the original
        /// exception as InnerException, so callers need to catch only ArgumentException for them.
        /// Example: if building parameter number 17 throws OverflowException, the caller receives
        /// ArgumentException "Parameter #17 creation failed." wrapping that OverflowException.
        /// </summary>
        private static INodeParameter<T> CreateParam<T>(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        ) where T: IConvertible, IComparable
        {
            try
            {
                var param = new NodeParameter<T>(node.Info.Ex, paramInfo, writeAccessProvider);
                // Refresh sits inside the try, so exceptions from the first read are wrapped by
                // the same handlers as exceptions from the constructor.
                param.Refresh();
                return param;
            }
            catch (ArgumentException argEx)
            {
                // argEx is kept as InnerException, so its message and stack trace stay reachable
                // under the new exception.
                throw new ArgumentException(string.Format("Parameter #{0} creation failed.",
                    paramInfo.ParamNum), "paramInfo", argEx);
            }
            catch (OverflowException argEx)
            {
                // OverflowException derives from ArithmeticException rather than
                // ArgumentException, so it needs a handler of its own to get the same wrapping.
                throw new ArgumentException(string.Format("Parameter #{0} creation failed.",
                    paramInfo.ParamNum), "paramInfo", argEx);
            }
            catch (sFndCLIWrapper.cnException cnEx)
            {
                // Only these two device error codes count as a parameter that cannot be built. Any
                // other cnException keeps its type.
                switch (cnEx.ErrorCode)
                {
                    case sFndCLIWrapper.cliCNErrCode.MN_ERR_PARAM_RANGE:
                    case sFndCLIWrapper.cliCNErrCode.ecParamNotSupported:
                        throw new ArgumentException(string.Format("Parameter #{0} creation failed.",
                            paramInfo.ParamNum), "paramInfo", cnEx);
                    default:
                        // A bare throw rethrows the same cnException with its original stack
                        // trace, so errors with other codes reach the caller unwrapped.
                        throw;
                }
            }
        }

        /// <summary>
        /// paramInfo.Key chooses which string property of node.Info backs the parameter, because
        /// the value type alone does not say which one to use. Each branch passes that property's
        /// object together with paramInfo and the write-access provider, and the single Refresh
        /// after the switch runs for whichever branch was taken.
        /// </summary>
        private static INodeParameterBase CreateStringParam(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        )
        {
            // Assigned in every branch that does not throw, which the compiler needs before the
            // Refresh call below.
            INodeParameterBase stringParam;

            switch (paramInfo.Key)
            {
                case sFndCLIWrapper.ParameterKeys.PartNumber:
                    stringParam = new NodeParameterString(node.Info.Model, paramInfo, writeAccessProvider);
                    break;
                case sFndCLIWrapper.ParameterKeys.UserDesc:
                    stringParam = new NodeParameterString(node.Info.UserDesc, paramInfo, writeAccessProvider);
                    break;
                case sFndCLIWrapper.ParameterKeys.MotorName:
                    stringParam = new NodeParameterString(node.Info.UserID, paramInfo, writeAccessProvider);
                    break;
                case sFndCLIWrapper.ParameterKeys.MotorFilename:
                    stringParam = new NodeParameterString(node.Info.MotorFilename, paramInfo, writeAccessProvider);
                    break;
                case sFndCLIWrapper.ParameterKeys.kDomainName:
                    stringParam = new NodeParameterString(node.Info.DomainName, paramInfo, writeAccessProvider);
                    break;
                case sFndCLIWrapper.ParameterKeys.kHostname:
                    stringParam = new NodeParameterString(node.Info.HostName, paramInfo, writeAccessProvider);
                    break;
                default:
                    // Enum.GetName returns null when the key has no named constant, and the
                    // concatenation then leaves an empty gap where the name would be. The
                    // exception names "paramInfo", like the ones thrown from CreateParam<T>.
                    var name = Enum.GetName(typeof(sFndCLIWrapper.ParameterKeys), paramInfo.Key);
                    throw new ArgumentException("Specified parameter " + name + " is not defined a string type.", "paramInfo");
            }

            // Called once after the switch, so no string branch needs its own call.
            stringParam.Refresh();
            
            return stringParam;
        }


        /// <summary>
        /// Creates the bit-field parameter first and then fills its field dictionary, because every
        /// ParamField takes the owning bitFieldParam as its first argument and cannot exist before
        /// it. The dictionary instance passed to the constructor is the same one filled in the
        /// loop, keyed by field name.
        /// </summary>
        private static INodeParameterBase CreateBitFieldParam(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider)
        {
            // Starts empty and is passed to the constructor on the next line. Entries are added
            // only once both the parameter and the field list exist.
            IDictionary<string, IParamField> fields = new Dictionary<string, IParamField>();
            var bitFieldParam = new NodeBitFieldParam(node.Info.Ex, paramInfo, writeAccessProvider, fields);
            // Returns null when the key has no layout. The parameter is then returned with an
            // empty dictionary instead of failing.
            var fieldList = GenerateFieldList(paramInfo.Key, node);

            if (fieldList != null)
            {
                foreach (var field in fieldList)
                {
                    // Dictionary.Add throws ArgumentException if two definitions in one layout
                    // share a name, so field names must be unique within a register layout. Each
                    // ParamField receives the word index, section, states and visibility from its
                    // definition.
                    fields.Add(field.Name, new ParamField(bitFieldParam, field.Name, field.WordIndex, field.Section, field.States, field.Visibility));
                }

            }


            return bitFieldParam;
        }
        /// <summary>
        /// Builds a hardware version parameter over node.Info.Ex and returns it as built. Any
        /// constructor exception reaches the caller unwrapped, because this method has no handlers.
        /// </summary>
        private static INodeParameterBase CreateHardwareVersionParam(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        )
        {
            var retVal = new HardwareRevisionParam(node.Info.Ex, paramInfo, writeAccessProvider);
            return retVal;
        }

        /// <summary>
        /// Same shape as the hardware builder, for the firmware version code: no Refresh and no
        /// exception wrapping here.
        /// </summary>
        private static INodeParameterBase CreateFirmwareVersionParam(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        )
        {
            var retVal = new FirmwareVersionParam(node.Info.Ex, paramInfo, writeAccessProvider);
            return retVal;
        }

        /// <summary>
        /// Same shape again, for the ship-out version code.
        /// </summary>
        private static INodeParameterBase CreateShipoutVersionParam(
            sFndCLIWrapper.cliINode node,
            sFndCLIWrapper.cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider
        )
        {
            var retVal = new ShipoutVersionParam(node.Info.Ex, paramInfo, writeAccessProvider);
            return retVal;
        }

        /// <summary>
        /// Maps a bit-field parameter key to the layout class describing its fields and returns
        /// that layout's field list, or null when the key has no layout. Several keys often share
        /// one layout class, for example the numbered copies of a hub or motor register. Layouts
        /// constructed with node receive the node, while the others are built without it. It is
        /// internal and static, so other code in the assembly can get a key's fields without
        /// building a parameter.
        /// </summary>
        internal static IReadOnlyCollection<FieldDefinitions.FieldDefinition> GenerateFieldList(sFndCLIWrapper.ParameterKeys key, sFndCLIWrapper.cliINode node)
        {
            // Runs before the switch for every key, including keys that end in the default branch
            // and keys whose layouts take no node.
            node.Info.FirmwareVersionCode.Refresh();
            FieldDefinitions.IRegisterFields fields;
            switch (key)
            {
                #region Exception Handling
                // These four fall-through labels share one layout built from the node.
                case sFndCLIWrapper.ParameterKeys.OutputRegister:
                case sFndCLIWrapper.ParameterKeys.kCpmExceptionFlags:
                case sFndCLIWrapper.ParameterKeys.kCipaMotionExceptionFlags3:
                case sFndCLIWrapper.ParameterKeys.kCipaMotionExceptionFlags4:
                    {
                        fields = new FieldDefinitions.CpmOutFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.XpsFeatTrigger:
                case sFndCLIWrapper.ParameterKeys.XpsFeatNodeStop:
                case sFndCLIWrapper.ParameterKeys.XpsFeatPosTorqueFoldback:
                case sFndCLIWrapper.ParameterKeys.XpsFeatNegTorqueFoldback:
                case sFndCLIWrapper.ParameterKeys.XpsFeatInPosLimit:
                case sFndCLIWrapper.ParameterKeys.XpsFeatInNegLimit:
                case sFndCLIWrapper.ParameterKeys.XpsFeatAtHome:
                case sFndCLIWrapper.ParameterKeys.kCpmGenericExceptionFlags:
                case sFndCLIWrapper.ParameterKeys.kIpGenericConversionIoRuntimeWarning:
                case sFndCLIWrapper.ParameterKeys.kIpGenericConversionIoComErrors:
                case sFndCLIWrapper.ParameterKeys.kIpNativeRuntimeWarningFlags:
                case sFndCLIWrapper.ParameterKeys.kBasicFeatureConversionIo:
                case sFndCLIWrapper.ParameterKeys.kSnapFeatureSetRuntimeWarningFlags:
                case sFndCLIWrapper.ParameterKeys.kDigInXfrPortWarningFlags:
                case sFndCLIWrapper.ParameterKeys.kDigInXfrLinkWarningFlags:
                    {
                        // The keys in this group and in the next share XpsFeatFields and differ
                        // only in its boolean argument: true here, false below.
                        fields = new FieldDefinitions.XpsFeatFields(node, true);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kCipaMotionExceptionFlags1:
                case sFndCLIWrapper.ParameterKeys.kIpGenericExceptionFlags:
                case sFndCLIWrapper.ParameterKeys.kIpGenericConversionIoTapErrors:
                case sFndCLIWrapper.ParameterKeys.kIpGenericConversionErrors:
                case sFndCLIWrapper.ParameterKeys.kBasicFeatureConversion:
                case sFndCLIWrapper.ParameterKeys.kSnapFeatureSetRuntimeErrorFlags:
                case sFndCLIWrapper.ParameterKeys.kCipaMotionExceptionFlags2:
                    {
                        // The false variant of the same layout class, for the second group of
                        // keys.
                        fields = new FieldDefinitions.XpsFeatFields(node, false);
                        break;
                    }
                #endregion Exception Handling

                #region Runtime Flags Setting / Viewing
                case sFndCLIWrapper.ParameterKeys.StatusRegister:
                case sFndCLIWrapper.ParameterKeys.Status1Rt:
                case sFndCLIWrapper.ParameterKeys.Status1Accum:
                case sFndCLIWrapper.ParameterKeys.Status1SwAccum:
                case sFndCLIWrapper.ParameterKeys.Status1AttnRise:
                case sFndCLIWrapper.ParameterKeys.Status1AttnMask:
                case sFndCLIWrapper.ParameterKeys.kHL_Inputs:
                case sFndCLIWrapper.ParameterKeys.kEMERGENCY:
                    {
                        // The status register keys here use StatusRegFields. The alert
                        // registers further down, such as AlertRegister and WarnRtRegister,
                        // use AlertRegFields instead, so the same register family is shown with
                        // two different layouts.
                        fields = new FieldDefinitions.StatusRegFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.ConfigTune:
                    {
                        fields = new FieldDefinitions.CpmTuneConfigRegFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.ConfigApp:
                    {
                        fields = new FieldDefinitions.CpmAppConfigFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.OptionRegister:
                    {
                        fields = new FieldDefinitions.CpmOptionFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.ConfigHardware:
                    {
                        fields = new FieldDefinitions.CpmHwConfigFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.StopType:
                    {
                        // This layout and several below, such as RASConFields and
                        // PowerStatusFields, take no node argument, so what they are given does
                        // not depend on the node.
                        fields = new FieldDefinitions.CpmStopFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.CmdTuneRegister:
                    {
                        fields = new FieldDefinitions.RASConFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PowerStatus:
                    {
                        fields = new FieldDefinitions.PowerStatusFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.EventShutdownMask:
                    {
                        fields = new FieldDefinitions.EventShutdownMaskFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.AlertRegister:
                case sFndCLIWrapper.ParameterKeys.AlertRegisterMask:
                case sFndCLIWrapper.ParameterKeys.AlertAccumRegister:
                case sFndCLIWrapper.ParameterKeys.WarnRtRegister:
                case sFndCLIWrapper.ParameterKeys.WarnRegisterMask:
                case sFndCLIWrapper.ParameterKeys.WarnAccumRegister:
                    {
                        // The alert and warning registers.
                        fields = new FieldDefinitions.AlertRegFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.InputActions:
                    {
                        fields = new FieldDefinitions.InputActionsFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.SetFlags:
                    {
                        // SetFlagsFields and RuntimeFlagsFields below are both built from the
                        // node, unlike InputActionsFields just above.
                        fields = new FieldDefinitions.SetFlagsFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.RuntimeFlags:
                    {
                        fields = new FieldDefinitions.RuntimeFlagsFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.DriveModes:
                    {
                        fields = new FieldDefinitions.DriveModeFields();
                        break;
                    }
                #endregion Runtime Flags Setting / Viewing

                #region IO
                case sFndCLIWrapper.ParameterKeys.TestPointIo:
                    {
                        fields = new FieldDefinitions.TestPointIoFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.TestPointIo1:
                    {
                        fields = new FieldDefinitions.TestPointIo1Fields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.ParamMoveOptions:
                    {
                        fields = new FieldDefinitions.MoveOptionsFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.MlMotorStatusRegister:
                    {
                        fields = new FieldDefinitions.MLMotorStatusRegFields(node);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.InputMapReg:
                    {
                        fields = new FieldDefinitions.InputMapRegisterFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kEcControlWord:
                    {
                        fields = new FieldDefinitions.EcControlWordFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PNID_IP_CONTROLWORD:
                    {
                        fields = new FieldDefinitions.IpNativeControlwordFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PNID_IP_STATUSWORD:
                    {
                        fields = new FieldDefinitions.IpNativeStatuswordFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.InputStim:
                    {
                        fields = new FieldDefinitions.InputStimFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.TouchProbeFunction:
                    {
                        fields = new FieldDefinitions.TouchProbeFunctionFields();
					    break;
                    }
                case sFndCLIWrapper.ParameterKeys.TouchProbeStatus:
                    {
                        fields = new FieldDefinitions.TouchProbeStatusFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.IP_ASM_OVERRIDE_CONTROL:
                    {
                        fields = new FieldDefinitions.IpNativeAsmOverrideFields();
                        break;
                    }
                
                case sFndCLIWrapper.ParameterKeys.kGPIO_InState:
                    {
                        // kGPIO_InState and kGPIO_GPOState use the same layout type and differ
                        // only in the second constructor argument, 13 here and 12 below.
                        fields = new FieldDefinitions.IoPointFields(0, 13);
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kGPIO_GPOState:
                    {
                        fields = new FieldDefinitions.IoPointFields(0, 12);
                        break;
                    }

                case sFndCLIWrapper.ParameterKeys.kIoModes0:
                    {
                        // IoModesFields holds two nested layout classes: LowerFields serves
                        // kIoModes0 and UpperFields serves kIoModes1.
                        fields = new FieldDefinitions.IoModesFields.LowerFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kIoModes1:
                    {
                        fields = new FieldDefinitions.IoModesFields.UpperFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kPwmCarrier:
                    {
                        fields = new FieldDefinitions.PwmCarrierFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kMotorInputsShow0:
                case sFndCLIWrapper.ParameterKeys.kMotorInputsShow1:
                case sFndCLIWrapper.ParameterKeys.kMotorInputsShow2:
                case sFndCLIWrapper.ParameterKeys.kMotorInputsShow3:
                    {
                        // The four motor input keys share one parameterless layout.
                        fields = new FieldDefinitions.IpMotorIoConfigFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryFlags0:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryTimestamp0:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryFlags1:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryTimestamp1:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryFlags2:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryTimestamp2:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryFlags3:
                case sFndCLIWrapper.ParameterKeys.kMotorWarnHistoryTimestamp3:
                    {
                        // The flags key and the timestamp key of each history slot share
                        // IpMotorWarnHistoryFields, so a timestamp register is shown with the same
                        // field layout as its flags register.
                        fields = new FieldDefinitions.IpMotorWarnHistoryFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryFlags0:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryTimestamp0:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryFlags1:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryTimestamp1:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryFlags2:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryTimestamp2:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryFlags3:
                case sFndCLIWrapper.ParameterKeys.kMotorErrHistoryTimestamp3:
                    {
                        // Same pairing for the error history: flags and timestamp keys of all four
                        // slots use IpMotorErrHistoryFields.
                        fields = new FieldDefinitions.IpMotorErrHistoryFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M0STATUSWORD:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M1STATUSWORD:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M2STATUSWORD:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M3STATUSWORD:
                    {
                        // The four numbered statusword keys share one layout.
                        fields = new FieldDefinitions.IpMotorStatuswordFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M0COMMERRINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M1COMMERRINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M2COMMERRINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M3COMMERRINFO:
                    {
                        // For each of the four hub groups here and below, the unnumbered key and
                        // the keys numbered 1 to 3 share one layout.
                        fields = new FieldDefinitions.IpHubCommunicationErrorFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M0SERIALERRINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M1SERIALERRINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M2SERIALERRINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M3SERIALERRINFO:
                    {
                        fields = new FieldDefinitions.IpHubSerialErrorFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M0RECVINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M1RECVINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M2RECVINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M3RECVINFO:
                    {
                        fields = new FieldDefinitions.IpHubRecvQueueInfoFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M0SENDINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M1SENDINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M2SENDINFO:
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_M3SENDINFO:
                    {
                        fields = new FieldDefinitions.IpHubSendQueueInfoFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_PKTINFO:
                    {
                        fields = new FieldDefinitions.IpHubPacketInfoFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.PK_IPHUB_ETHERNETERRINFO:
                    {
                        fields = new FieldDefinitions.EthernetErrorFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kEcStatusword:
                    {
                        fields = new FieldDefinitions.EcStatuswordFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kParamIoOvrldStatus:
                    {
                        fields = new FieldDefinitions.IoOverloadsFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kParamIoOvtStatus:
                    {
                        fields = new FieldDefinitions.IoOvervoltageFields();
                        break;
                    }
                case sFndCLIWrapper.ParameterKeys.kErrorRecoveryStatus:
                    {
                        fields = new FieldDefinitions.ErrorRecoveryStatusFields();
                        break;
                    }

                #endregion IO

                default:
                    // An unlisted key logs a warning with its name and returns null, which
                    // CreateBitFieldParam treats as a register with no fields. The warning is
                    // logged each time such a parameter is built.
                    TekLogger.LogWarn($"Fields for {key} not found");
                    return null;
            }

            if (fields == null)
            {
                return null;
            }
            // Only the list from GetFields is returned, and the layout object itself is not kept.
            return fields.GetFields();
        }
    }
}
