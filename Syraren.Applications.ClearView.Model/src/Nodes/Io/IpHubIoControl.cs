/*
 * Builds up to thirteen configurable I/O points for a hub from its parameter table, one for each
 * pin whose mode field exists. For each pin it collects, per config, the bit field, supporting
 * parameter, PWM carrier and overload field that config uses. These maps go, with the shared
 * config-to-number table, to a ConfigurableIoPoint. Per-pin parameter keys are computed as a first
 * key plus the pin index. Nothing is built unless both the digital input and digital output value
 * bit-field parameters exist. A pin whose required analog or PWM parameters are missing is skipped
 * entirely.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.IpHubControl;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.SignalProcessing;
using Syraren.Utilities.WeakEvents;
using Math = System.Math;

using cliReturnCodes = sFndCLIWrapper.cliReturnCodes;
using ParameterKeys = sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Parses parameters for the expected behavior of the Hub PIO pins. This will
    /// respect parameter enums such as RestrictedIO.
    /// </summary>
    public class IpHubIoControl : IoControlBase
    {
        #region Constants
        /// <summary>
        /// First keys of per-pin parameter runs: pin i uses first key + i, so pin 3 reads its
        /// digital-in filter from key 596.
        /// </summary>
        private const int DIG_IN_FILT_FIRST_KEY = 593;
        private const int PWM_OUT_FIRST_KEY = 607;
        private const int AN_IN_FIRST_KEY = 619;
        private const int AN_IN_FILT_FIRST_KEY = 632;
        /// <summary>
        /// Low and high thresholds interleave, so pin i uses 819 + 2i and 820 + 2i; pin 2 gets 823
        /// and 824.
        /// </summary>
        private const int DIGILOG_LOW_FIRST_KEY = 819;
        private const int DIGILOG_HIGH_FIRST_KEY = 820;

        /// <summary>
        /// Pin i is named by casting 100 + i to IoPointName, so pin 7 becomes value 107.
        /// </summary>
        private const int IO_POINT_FIRST_NAME = 100;
        /// <summary>
        /// The one pin index that takes the analog-output branch instead of the digital and PWM
        /// output configs.
        /// </summary>
        private const int ANALOG_OUT_PIN = 12;
        #endregion

        public IpHubIoControl(IParameterTable paramTable, cliNodeIds nodeID)
        {
            // Availability depends only on the node type; points are still built for other node
            // types when their parameters exist.
            Available = nodeID == cliNodeIds.NODEID_IP_HUB;
            if (paramTable.TryGetBitFieldParam(ParameterKeys.kGPIO_InState, out INodeBitFieldParam digiInParam) &&
                paramTable.TryGetBitFieldParam(ParameterKeys.kGPIO_GPOState, out INodeBitFieldParam pwmOutParam))
            {
                var restrictedIoFeature = false;
                // The flag becomes true only when the RestrictedIO field exists and reads 0, and
                // every analog and PWM config below is added only while it is true.
                if (paramTable.TryGetField(ParameterKeys.OptionRegister, "RestrictedIO", out var restIoField))
                {
                    // restricted IO supports fewer IO modes.
                    restrictedIoFeature = restIoField.Value == 0;
                }

                // A single map between configs and their numeric mode values, shared by every
                // point so each can translate its mode field in both directions.
                var configuredDict = new TwoWayReadOnlyDict<IoPointConfig, uint>(new Dictionary<IoPointConfig, uint>
                {
                    { IoPointConfig.NpnDigitalIn, (uint)IOConfigNumber.enNpnDigitalIn },
                    { IoPointConfig.PnpDigitalIn, (uint)IOConfigNumber.enPnpDigitalIn },
                    { IoPointConfig.PushPullDigitalOut, (uint)IOConfigNumber.enPushPullDigitalOut },
                    { IoPointConfig.OpenDigitalOut, (uint)IOConfigNumber.enOpenDigitalOut },
                    { IoPointConfig.PushPullPwmDigitalOut, (uint)IOConfigNumber.enPushPullPwmDigitalOut },
                    { IoPointConfig.OpenPwmDigitalOut, (uint)IOConfigNumber.enOpenPwmDigitalOut },
                    { IoPointConfig.AnalogIn, (uint)IOConfigNumber.enAnalogIn },
                    { IoPointConfig.AnalogOut, (uint)IOConfigNumber.enAnalogOut },
                    { IoPointConfig.IoLink, (uint)IOConfigNumber.enIOLink }
                });

                for (var i = 0; i < 13; ++i)
                {
                    // Pins 0 to 5 read their mode from one parameter and pins 6 to 12 from
                    // another; a pin without a mode field gets no point.
                    if (paramTable.TryGetField(i > 5 ? ParameterKeys.kIoModes1 : ParameterKeys.kIoModes0, $"I/O {i} Mode", out var modeParam))
                    {
                        var digiInName = $"I/O {i}";
                        // Per-pin maps keyed by config. One config may appear in several maps, and
                        // configs that share a pin bit refer to the same field.
                        var supportedConfigs = new Dictionary<IoPointConfig, IParameterBase>();
                        var configBits = new Dictionary<IoPointConfig, IParamField>();
                        var supportingParams = new Dictionary<IoPointConfig, IParameter<double>>();
                        var carrierFields = new Dictionary<IoPointConfig, IParamField>();
                        var overloadedBits = new Dictionary<IoPointConfig, IParamField>();
                        if (digiInParam.TryGetField(digiInName, out var bitDigiIn))
                        {
                            // The digital-in filter key is tried first and the analog-in filter
                            // key second, so pin 4 tries 597 and then 636. Without either, the pin
                            // gets no digital-in configs even though its bit exists.
                            if (paramTable.TryGetParam<double>((ParameterKeys)(DIG_IN_FILT_FIRST_KEY + i), out INodeParameter<double> digiInFiltParam) ||
                                paramTable.TryGetParam<double>((ParameterKeys)(AN_IN_FILT_FIRST_KEY + i), out digiInFiltParam))
                            {
                                // npn, pnp use the same bit in this parameter.
                                configBits.Add(IoPointConfig.NpnDigitalIn, bitDigiIn);
                                supportingParams.Add(IoPointConfig.NpnDigitalIn, digiInFiltParam);

                                configBits.Add(IoPointConfig.PnpDigitalIn, bitDigiIn);
                                supportingParams.Add(IoPointConfig.PnpDigitalIn, digiInFiltParam);
                            }
                        }

                        // When the flag is set, a pin missing either its analog-in value (619 + i)
                        // or its analog filter (632 + i) is dropped with continue, losing every
                        // config gathered for it so far.
                        if (restrictedIoFeature)
                        {
                            // Analog is only supported without restricted IO.
                            if (!paramTable.TryGetParam<double>((ParameterKeys)(AN_IN_FIRST_KEY + i), out INodeParameter<double> analogParam) ||
                                !paramTable.TryGetParam<double>((ParameterKeys)(AN_IN_FILT_FIRST_KEY + i), out INodeParameter<double> anFiltParam))
                                continue;

                            // since analog and analog out only use 1 pin, these do not have a configBit and only exist as supporting params. 
                            supportedConfigs.Add(IoPointConfig.AnalogIn, analogParam);
                            // The analog value becomes the config's supported parameter and the
                            // analog filter its supporting parameter.
                            supportingParams.Add(IoPointConfig.AnalogIn, anFiltParam);
                        }

                        // Analog Out is only supported on Analog Out 0, without restricted IO.
                        if (i != ANALOG_OUT_PIN)
                        {
                            // A pin with no bit in the PWM output parameter is skipped entirely,
                            // including any digital-in configs already collected.
                            if (!pwmOutParam.TryGetField(digiInName, out var bitOut))
                                continue;

                            // Push-pull and open outputs share the same output bit.
                            configBits.Add(IoPointConfig.PushPullDigitalOut, bitOut);
                            configBits.Add(IoPointConfig.OpenDigitalOut, bitOut);

                            // overload exists regardless of restricted IO
                            if (paramTable.TryGetField(ParameterKeys.kParamIoOvrldStatus, $"I/O {i} Overloaded", out var overloadedField))
                            {
                                // The per-pin overload status field is added whatever the flag's
                                // value.
                                overloadedBits.Add(IoPointConfig.PushPullDigitalOut, overloadedField);
                                overloadedBits.Add(IoPointConfig.OpenDigitalOut, overloadedField);
                            }

                            // pwm settings with restricted IO.
                            if (restrictedIoFeature)
                            {
                                // With the flag set, a missing PWM parameter (607 + i) drops the
                                // whole pin.
                                if (!paramTable.TryGetParam<uint>((ParameterKeys)(PWM_OUT_FIRST_KEY + i), out INodeParameter<uint> pwmParam))
                                    continue;

                                supportedConfigs.Add(IoPointConfig.PushPullPwmDigitalOut, pwmParam);
                                supportedConfigs.Add(IoPointConfig.OpenPwmDigitalOut, pwmParam);

                                // Two pins share each carrier field, capped at carrier 4: pins 0
                                // and 1 use carrier 0, pin 9 gives 4, and pin 11 gives min(5, 4) =
                                // 4.
                                if (paramTable.TryGetField(ParameterKeys.kPwmCarrier, $"PWM Carrier {Math.Min(i / 2, 4)}", out var carrierField))
                                {
                                    carrierFields.Add(IoPointConfig.PushPullPwmDigitalOut, carrierField);
                                    carrierFields.Add(IoPointConfig.OpenPwmDigitalOut, carrierField);
                                }

                                if (paramTable.TryGetField(ParameterKeys.StatusRegister, "OutputDriverOverload", out var pwmOvrField))
                                {
                                    // PWM configs report overload from the driver-wide field, not
                                    // from the per-pin status used by plain outputs.
                                    overloadedBits.Add(IoPointConfig.PushPullPwmDigitalOut, pwmOvrField);
                                    overloadedBits.Add(IoPointConfig.OpenPwmDigitalOut, pwmOvrField);
                                }
                            }
                        }
                        else
                        {
                            // only supported for Analog out 0 and without restricted IO, but since
                            // it doesn't use configBits, no viable config. Still expose supporting
                            // parameters.
                            if (restrictedIoFeature)
                            {
                                // With the flag set, the analog-output pin is dropped when its
                                // filter parameter is missing; otherwise the filter is stored as
                                // the AnalogOut config's parameter.
                                if (!paramTable.TryGetParam<double>(ParameterKeys.kParamAOut0Filter, out INodeParameter<double> anOut0Filter))
                                    continue;

                                supportedConfigs.Add(IoPointConfig.AnalogOut, anOut0Filter);
                            }
                        }


                        // These lookups are optional: each out variable stays null when its
                        // parameter is missing and is passed to the point as it is.
                        paramTable.TryGetField(ParameterKeys.StatusRegister, "OutputOverloaded", out var dioOverloadField); 
                        paramTable.TryGetParam<double>((ParameterKeys)(DIGILOG_LOW_FIRST_KEY + i * 2), out INodeParameter<double> digiLogLowParam);
                        paramTable.TryGetParam<double>((ParameterKeys)(DIGILOG_HIGH_FIRST_KEY + i * 2), out INodeParameter<double> digiLogHighParam);
                        paramTable.TryGetField(ParameterKeys.kParamIoOvtStatus, $"I/O {i} Overvoltage", out var overvoltageParam);

                        var ioPointName = (IoPointName)(IO_POINT_FIRST_NAME + i);
                        // The point receives all the per-pin maps, any of which may be empty,
                        // along with the optional fields, which may be null.
                        m_ioPoints.Add(ioPointName, new ConfigurableIoPoint(ioPointName, modeParam, configuredDict, supportedConfigs, configBits, 
                            supportingParams, carrierFields, overloadedBits, dioOverloadField, overvoltageParam, digiLogLowParam, digiLogHighParam));
                    }
                }
            }
        }

        /// <summary>
        /// This control holds no extra handlers, so disposal only delegates to the base, which
        /// disposes every point.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                base.Dispose(disposing);

                m_disposed = true;
            }
        }
    }
}
