/*
 * Maps one motor's I/O-assignment bitfield parameter on a node to six named fields (limits, home,
 * stop, capture, brake) and their matching polarity fields. The constructor looks everything up in
 * one short-circuit chain and throws if any required piece is missing, so a built instance always
 * has all six fields and a valid motor index. Each field's ValueChanged passes through
 * MotorConfigFieldHandler into the internal MotorConfigChanged event, tagged with the motor and
 * field. Dispose detaches those six handlers.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
#nullable disable

namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    public class IpMotorIoConfigVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Exact field names looked up in the bitfield; if any of the six is not found,
        /// construction throws.
        /// </summary>
        public const string FIELD_NAME_POS_LIM = "Positive Limit";
        public const string FIELD_NAME_NEG_LIM = "Negative Limit";
        public const string FIELD_NAME_HOME_SWITCH = "Home Switch";
        public const string FIELD_NAME_STOP_SWITCH = "Stop Switch";
        public const string FIELD_NAME_POSN_CAPT = "Position Capture";
        public const string FIELD_NAME_BRAKE_OUTPUT = "Brake Output";

        /// <summary>
        /// Maps each required field to its polarity field; a value is null where the bitfield had
        /// no matching polarity entry.
        /// </summary>
        private readonly IReadOnlyDictionary<IParamField, IParamField> m_polarityFields;
        private readonly IList<IParamField> m_allFields;

        public IReadOnlyCollection<cliNodeIds> AllowedNodes
        {
            get
            {
                return new List<cliNodeIds>()
                    { cliNodeIds.NODEID_IP_HUB };
            }
        }
        public uint MotorIndex { get; }

        /// <summary>
        /// Returns null both for a field that is not one of the six and for one whose polarity was
        /// not found. A null argument makes Dictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        public IParamField GetFieldPolarity(IParamField field)
        {
            m_polarityFields.TryGetValue(field, out IParamField polarity);
            return polarity;
        }

        private bool m_disposed = false;
        private readonly WeakEvent<ValueChangedEventArgs<IoPointUsage>> m_configChangedEvent = new WeakEvent<ValueChangedEventArgs<IoPointUsage>>();

        public IParamField PosLim { get; }
        private void PosLim_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            MotorConfigFieldHandler(PosLim);
        }

        public IParamField NegLim { get; }
        private void NegLim_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            MotorConfigFieldHandler(NegLim);
        }

        public IParamField HomeSwitch { get; }
        private void HomeSwitch_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            MotorConfigFieldHandler(HomeSwitch);
        }

        public IParamField StopSwitch { get; }
        private void StopSwitch_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            MotorConfigFieldHandler(StopSwitch);
        }

        public IParamField PosnCapture { get; }
        private void PosnCapture_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            MotorConfigFieldHandler(PosnCapture);
        }

        public IParamField Brake { get; }
        private void Brake_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            MotorConfigFieldHandler(Brake);
        }
        public IReadOnlyList<IParamField> AllFields
        {
            // The cast works because m_allFields is always a List, which also implements
            // IReadOnlyList. The order is PosLim, NegLim, HomeSwitch, StopSwitch, PosnCapture,
            // Brake.
            get => (IReadOnlyList<IParamField>)m_allFields;
        }

        /// <summary>
        /// Raised for a change in any of the six fields; the sender is the changed field, and the
        /// new value carries Motor and Field.
        /// </summary>
        internal IWeakEvent<ValueChangedEventArgs<IoPointUsage>> MotorConfigChanged => m_configChangedEvent;

        public IpMotorIoConfigVM(INode node, ParameterKeys motorConfigKey)
        {
            // The conditions run left to right and stop at the first failure, so the out values
            // used below are all assigned only when the whole chain is true.
            if (node is not null
                && node.TryGetBitFieldParam(motorConfigKey, out IBitFieldParam bitfield)
                && bitfield.TryGetField(FIELD_NAME_POS_LIM, out IParamField posLim)
                && bitfield.TryGetField(FIELD_NAME_NEG_LIM, out IParamField negLim)
                && bitfield.TryGetField(FIELD_NAME_HOME_SWITCH, out IParamField homeSwitch)
                && bitfield.TryGetField(FIELD_NAME_STOP_SWITCH, out IParamField stopSwitch)
                && bitfield.TryGetField(FIELD_NAME_POSN_CAPT, out IParamField posnCapture)
                && bitfield.TryGetField(FIELD_NAME_BRAKE_OUTPUT, out IParamField brakeOut)

                && bitfield.Description.Length >= 2
                && int.TryParse(bitfield.Description.Substring(bitfield.Description.Length - 1), out int motorIndexInt)
                && Enum.IsDefined(typeof(MotorNum), motorIndexInt))
            {
                // The index comes from the description's last character parsed as an int: the key
                // name kMotorInputsShow2 gives 2, which is kept only if MotorNum defines that
                // value. A one-character description or a non-digit fails the chain.
                MotorIndex = (uint)motorIndexInt;
                PosLim = posLim;
                NegLim = negLim;
                HomeSwitch = homeSwitch;
                StopSwitch = stopSwitch;
                PosnCapture = posnCapture;
                Brake = brakeOut;

                // Polarity lookups are optional: their results are ignored, and a missing one
                // leaves null in the dictionary.
                bitfield.TryGetField("PosLimitPolarity", out IParamField posLimPolarity);
                bitfield.TryGetField("NegLimitPolarity", out IParamField negLimPolarity);
                bitfield.TryGetField("HomeSwitchPolarity", out IParamField homeSwitchPolarity);
                bitfield.TryGetField("StopSwitchPolarity", out IParamField stopSwitchPolarity);
                bitfield.TryGetField("PositionCapturePolarity", out IParamField posnCapturePolarity);
                bitfield.TryGetField("BrakeOutputPolarity", out IParamField brakeOutputPolarity);
                // The six required fields become keys and must be distinct, because the collection
                // initializer throws ArgumentException on a repeated key.
                m_polarityFields = new Dictionary<IParamField, IParamField>()
                {
                    { posLim, posLimPolarity },
                    { negLim, negLimPolarity },
                    { homeSwitch, homeSwitchPolarity },
                    { stopSwitch, stopSwitchPolarity },
                    { posnCapture, posnCapturePolarity },
                    { brakeOut, brakeOutputPolarity },
                };

                // Handlers are attached only after every property is assigned, so a handler never
                // reads a null field property.
                posLim.ValueChanged.AddHandler(PosLim_ValueChanged);
                negLim.ValueChanged.AddHandler(NegLim_ValueChanged);
                homeSwitch.ValueChanged.AddHandler(HomeSwitch_ValueChanged);
                stopSwitch.ValueChanged.AddHandler(StopSwitch_ValueChanged);
                posnCapture.ValueChanged.AddHandler(PosnCapture_ValueChanged);
                brakeOut.ValueChanged.AddHandler(Brake_ValueChanged);
                m_allFields = new List<IParamField>()
                {
                    posLim, negLim, homeSwitch, stopSwitch, posnCapture, brakeOut
                };
            }
            else
            {
                // Any failed step, not only a null node, ends here with ArgumentNullException
                // naming node.
                throw new ArgumentNullException(nameof(node), "Node did not contain necessary IpMotorIoConfig fields");
            }
        }

        private void MotorConfigFieldHandler(IParamField field)
        {
            // The cast to MotorNum is valid because the constructor checked Enum.IsDefined. The
            // old value is always default(IoPointUsage), so listeners learn only the new usage.
            m_configChangedEvent.Invoke(field, new ValueChangedEventArgs<IoPointUsage>(new IoPointUsage()
            { Motor = (MotorNum)MotorIndex, Field = field }, default(IoPointUsage)));
        }

        /// <summary>
        /// Detaches the six handlers added in the constructor; the properties are non-null, because
        /// construction would have thrown otherwise.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    PosLim.ValueChanged.RemoveHandler(PosLim_ValueChanged);
                    NegLim.ValueChanged.RemoveHandler(NegLim_ValueChanged);
                    HomeSwitch.ValueChanged.RemoveHandler(HomeSwitch_ValueChanged);
                    StopSwitch.ValueChanged.RemoveHandler(StopSwitch_ValueChanged);
                    PosnCapture.ValueChanged.RemoveHandler(PosnCapture_ValueChanged);
                    Brake.ValueChanged.RemoveHandler(Brake_ValueChanged);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
