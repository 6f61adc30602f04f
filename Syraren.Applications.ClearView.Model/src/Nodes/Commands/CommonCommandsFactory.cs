/*
 * Builds the standard command set for one node. A single SimpleMotion around the node's motion
 * object is shared by every motion command. The alert and stop status clear commands are built
 * once, so the same instances serve both their own keys and ExceptionsClear. Commands that depend
 * on optional parameters or fields go through generator helpers, which fall back to an Invalid
 * command when parameters are missing or construction throws; one unavailable command therefore
 * does not abort the whole set. ReadEeprom and WriteEeprom are added only for one HwPlatform
 * value.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class CommonCommandsFactory : ICommonCommandsFactory
    {
        #region Implementation of ICommonCommandsFactory

        public Dictionary<CommandKeysEnum, INodeCommand> CreateCommonCommands(INodeAccessLevel accessLevel,
                                                                              IParamCollection paramCollection,
                                                                              sFndCLIWrapper.cliINode clinode)
        {
            // Shared by JogStart, JogStop, EStop, NodeStop, the position commands and the motion
            // generator, so they all drive the same motion wrapper.
            ISimpleMotion simpleMotion = new SimpleMotion(clinode.Motion);

            // Kept in locals because each instance is registered under its own key and also passed
            // to ExceptionsClear.
            INodeCommand alertsClear = new AlertsClear(clinode.Status, accessLevel);
            INodeCommand stopStatusClear = new StopStatusClear(clinode.Motion, accessLevel);

            // A collection initializer calls Add for each entry, so a repeated key would throw
            // ArgumentException.
            var commands = new Dictionary<CommandKeysEnum, INodeCommand>
            {
                { CommandKeysEnum.JogStart, JogStartGenerate(accessLevel, paramCollection, simpleMotion) },
                { CommandKeysEnum.JogStop, new JogStop(accessLevel, simpleMotion) },
                { CommandKeysEnum.AlertsClear, alertsClear },
                { CommandKeysEnum.StopStatusClear, stopStatusClear },
                { CommandKeysEnum.ExceptionsClear, new ExceptionsClear(stopStatusClear, alertsClear) },
                { CommandKeysEnum.ExceptionHistoryClear, new ExceptionHistoryClear(clinode, accessLevel) },
                { CommandKeysEnum.EStop, new EStop(simpleMotion) },
                { CommandKeysEnum.EnableRequestToggle, FieldToggleGenerate(paramCollection, ParameterKeys.EnableReq, "EnableReq") },
                { CommandKeysEnum.EnableRequestSet, FieldSetGenerate(paramCollection, ParameterKeys.EnableReq, "EnableReq") },
                { CommandKeysEnum.EnableRequestClear, FieldClearGenerate(paramCollection, ParameterKeys.EnableReq, "EnableReq") },
                { CommandKeysEnum.CmdTool, new CmdTool(clinode) },
                { CommandKeysEnum.PositionZero, new ZeroPosition(paramCollection, simpleMotion, accessLevel) },
                { CommandKeysEnum.ResetRmsPeak, new ResetRmsPeak(paramCollection) },
                { CommandKeysEnum.ResetNode, new ResetNode(clinode, accessLevel) },
                { CommandKeysEnum.ResetNet, new ResetNet(clinode, accessLevel) },
                { CommandKeysEnum.MotionGenerator, MotionGeneratorGenerate(accessLevel, paramCollection, simpleMotion) },
                { CommandKeysEnum.RestoreFactoryDefaults, new RestoreFactoryDefaults(clinode, paramCollection, accessLevel) },
                { CommandKeysEnum.RestoreTuningDefaults, new RestoreTuningDefaults(clinode, accessLevel) },
                { CommandKeysEnum.NodeStop, new NodeStop(accessLevel, simpleMotion) },
                { CommandKeysEnum.AddToPosition, new AddToPosition(simpleMotion, accessLevel) },
                { CommandKeysEnum.AbsolutePositionMove, new AbsolutePositionMove(simpleMotion, accessLevel) },
                { CommandKeysEnum.RelativePositionMove, new RelativePositionMove(simpleMotion, accessLevel) },
                { CommandKeysEnum.SyncPosition, new SyncPosition(paramCollection, simpleMotion, accessLevel) },
				{ CommandKeysEnum.SetAsHome, new SetAsHome(paramCollection, simpleMotion, accessLevel) },
			};
            // ReadEeprom and WriteEeprom are added only when the Info register has a HwPlatform
            // field whose value is 3u. Otherwise those keys are absent and lookups for them return
            // null.
            if (paramCollection.TryGetField(ParameterKeys.Info, "HwPlatform", out IParamField hwPlatform) && hwPlatform.Value == 3u) {
                commands.Add(CommandKeysEnum.ReadEeprom, new ReadEeprom(clinode, accessLevel));
				commands.Add(CommandKeysEnum.WriteEeprom, new WriteEeprom(clinode, accessLevel));
            }
            return commands;
        }

        #region Duplicate additions to the command collection
        private INodeCommand JogStartGenerate(INodeAccessLevel accessLevel, IParamCollection paramCollection, ISimpleMotion simpleMotion)
        {
            // The conditions short-circuit in order. The four jog limit parameters must exist,
            // StatusRt must be a bit field, and its Ready, Homing and MoveBufAvail fields must
            // exist; otherwise JogStart is replaced by Invalid.
            if (paramCollection.TryGetParam(ParameterKeys.JogVelLimit, out IParameter<double> jogVelLimit)
                && paramCollection.TryGetParam(ParameterKeys.JogDistLimit, out IParameter<double> jogDistLimit)
                && paramCollection.TryGetParam(ParameterKeys.JogAccelLimit, out IParameter<double> jogAccelLimit)
                && paramCollection.TryGetParam(ParameterKeys.JogDecelLimit, out IParameter<double> jogDecelLimit)
                && paramCollection[ParameterKeys.StatusRt] is IBitFieldParam statusRt
                && statusRt.TryGetField("Ready", out IParamField readyField)
                && statusRt.TryGetField("Homing", out IParamField homingField)
                && statusRt.TryGetField("MoveBufAvail", out IParamField moveBufAvailField))
            {
                // The result is not checked, so when VerifyTriggerFlags is absent JogStart
                // receives whatever TryGetParam left in the out variable.
                paramCollection.TryGetParam(ParameterKeys.VerifyTriggerFlags, out IParameter<uint> moveBufferAvailableCounter);
                return new JogStart(accessLevel,
                                    simpleMotion,
                                    readyField,
                                    homingField,
                                    moveBufAvailField,
                                    jogVelLimit,
                                    jogDistLimit,
                                    jogAccelLimit,
                                    jogDecelLimit,
                                    moveBufferAvailableCounter);
            }

            // Returned when any required jog parameter or field is missing, so the JogStart key is
            // present in the dictionary either way.
            return new Invalid();
        }
        
        private INodeCommand MotionGeneratorGenerate(INodeAccessLevel accessLevel, IParamCollection paramCollection, ISimpleMotion simpleMotion)
        {
            // Any exception from the MotionGenerator constructor is swallowed and turned into
            // Invalid, so the rest of the command set can still be built.
            try
            {
                return new MotionGenerator(accessLevel, paramCollection, simpleMotion);
            }
            catch (Exception)
            {
                return new Invalid();
            }
        }

        /// <summary>
        /// Generator helpers for the three EnableReq commands; each resolves one field of a bit
        /// field register.
        /// </summary>
        private INodeCommand FieldToggleGenerate(IParamCollection paramCollection, ParameterKeys reg, string fieldKey)
        {
            try
            {
                // The register must be a bit field containing the named field, and a missing field
                // yields Invalid. An exception from the indexer is caught below with the same
                // result.
                if (paramCollection[reg] is IBitFieldParam bfp && bfp.TryGetField(fieldKey, out IParamField pf))
                {
                    return new FieldToggle(pf);
                }
                return new Invalid();
            }
            catch (Exception)
            {
                return new Invalid();
            }
        }
        private INodeCommand FieldSetGenerate(IParamCollection paramCollection, ParameterKeys reg, string fieldKey)
        {
            try
            {
                // Same lookup as the toggle generator, producing FieldSet on success.
                if (paramCollection[reg] is IBitFieldParam bfp && bfp.TryGetField(fieldKey, out IParamField pf))
                {
                    return new FieldSet(pf);
                }
                return new Invalid();
            }
            catch (Exception)
            {
                return new Invalid();
            }
        }
        private INodeCommand FieldClearGenerate(IParamCollection paramCollection, ParameterKeys reg, string fieldKey)
        {
            try
            {
                // Same lookup again; FieldClear later writes zero to the field found here.
                if (paramCollection[reg] is IBitFieldParam bfp && bfp.TryGetField(fieldKey, out IParamField pf))
                {
                    return new FieldClear(pf);
                }
                return new Invalid();
            }
            catch (Exception)
            {
                return new Invalid();
            }
        }
		#endregion
        #endregion
    }
}
