/*
 * Maps brake control for a fieldbus node onto a digital output parameter and an AutoBrake setting.
 * Brake 0 is bit 0 of byte 2 of the raw output value. Brake 1 is bit 1 of that byte, unless
 * AutoBrake is 1, in which case it reports Auto. The constructor looks up parameters that may be
 * missing and forwards their changes, along with access-level changes, as one BrakeControlChanged
 * event. Edits are allowed only while Available holds, and they go out as set requests.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Utilities.WeakEvents;
using static sFndCLIWrapper.cliIBrakeControl;

namespace Syraren.Applications.ClearView.Model.Nodes.Brakes
{
    /// <summary>
    /// Definition of an EtherCAT brake control object.
    /// </summary>
    internal class EcOutputControl : IBrakeControl
    {
        #region Members
        /// <summary>
        /// Holds the raw output bytes. It is null when the lookup fails, and then reads return null
        /// and Available is false.
        /// </summary>
        private readonly IEcParameter<double> m_digitalOutputs;
        private readonly IParamField m_autoBrakeField;
        /// <summary>
        /// This field is optional and is written only when brake 1 is switched to Auto. It is not
        /// watched for changes.
        /// </summary>
        private readonly IParamField m_ioBState;
        private readonly INodeAccessLevel m_nodeAccessLevel;
        private readonly WeakEvent<EventArgs> m_brakeControlChanged = new WeakEvent<EventArgs>();
        #endregion

        #region Ctor
        /// <summary>
        /// Instantiates an instance of this class.
        /// </summary>
        /// <param name="ecParamCollection"></param>
        /// <param name="paramCollection"></param>
        /// <param name="accessLevel"></param>
        public EcOutputControl(IEcParamCollection ecParamCollection, IParamCollection paramCollection, INodeAccessLevel accessLevel)
        {
            // A failed lookup is tolerated here, because every later use checks for null, either
            // directly or through Available.
            ecParamCollection.TryGetParam(
                0x60FEu,
                1u,
                out m_digitalOutputs);
            m_digitalOutputs?.ValueChanged.AddHandler(ControlChanged);

            paramCollection.TryGetField(
                ParameterKeys.Settings,
                "AutoBrake",
                out m_autoBrakeField);
            paramCollection.TryGetField(
                ParameterKeys.Settings,
                "IO B State",
                out m_ioBState);
            m_autoBrakeField?.ValueChanged.AddHandler(ControlChanged);

            m_nodeAccessLevel = accessLevel;
            // The access level feeds Available, so its changes are forwarded too and listeners can
            // re-check whether editing is allowed. accessLevel must not be null.
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(ControlChanged);
        }

        /// <summary>
        /// One handler serves all three sources. It drops the source's sender and args and passes
        /// this object on instead.
        /// </summary>
        private void ControlChanged(object sender, EventArgs args)
        {
            m_brakeControlChanged.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region IBrakeControl Members

        /// <summary>
        /// Returns an interface for subscribing to the BrakeControlChanged event.
        /// </summary>
        public IWeakEvent<EventArgs> BrakeControlChanged => m_brakeControlChanged;

        /// <summary>
        /// Gets a value indicating whether the brake control is available.
        /// </summary>
        public bool Available => m_digitalOutputs != null && m_digitalOutputs.WriteAccess && m_autoBrakeField != null &&
                    m_autoBrakeField.WriteAccess && m_nodeAccessLevel.Current >= Defs.AccessLevel.Configurator;

        public _BrakeControls? GetControlState(BrakeNumber brakeNum)
        {
            // Reading does not require Available, so the state is still reported when access is
            // too low to edit.
            if (m_digitalOutputs == null || m_autoBrakeField == null)
                return null;

            var digOut = m_digitalOutputs.ValueRaw;
            // Both brake bits sit in byte index 2, so shorter data gives no state.
            if (digOut == null || digOut.Length < 3)
                return null;

            switch (brakeNum)
            {
                case BrakeNumber.Brake_0: return (digOut[2] & 0x01) == 1 ? _BrakeControls.OutputOn : _BrakeControls.OutputOff;
                // Any brake other than Brake_0 is read as brake 1, and AutoBrake = 1 wins over the
                // output bit. For example, with AutoBrake at 0, byte 0x03 gives Engage, because
                // 0x03 & 0x02 = 2.
                default: return m_autoBrakeField.Value == 1U ? _BrakeControls.Auto : (digOut[2] & 0x02) == 2 ? _BrakeControls.Engage : _BrakeControls.Disengage;
            }
        }

        public void SetControlState(BrakeNumber brakeNum, _BrakeControls brakeControl)
        {
            if (!Available)
                return;

            if (GetControlState(brakeNum) != brakeControl)
            {
                // The raw bytes are changed and then sent back whole, so the other bits in them
                // are carried along.
                var digOut = m_digitalOutputs.ValueRaw;
                if (digOut.Length >= 3)
                {
                    switch (brakeNum)
                    {
                        case BrakeNumber.Brake_0:
                            switch (brakeControl)
                            {
                                case _BrakeControls.OutputOn: digOut[2] |= 0x01; break;
                                // The AND with 0xFE clears bit 0 and keeps bits 1 to 7. For
                                // example, 0x03 becomes 0x02.
                                case _BrakeControls.OutputOff: digOut[2] &= 0xFE; break;
                            }
                            break;

                        case BrakeNumber.Brake_1:
                            switch (brakeControl)
                            {
                                case _BrakeControls.Auto:
                                    // Auto leaves the output bits as they are. It requests
                                    // AutoBrake = 1, and also IO B State = 1 when that field
                                    // exists.
                                    m_autoBrakeField.ValueSetRequest(1U);
                                    m_ioBState?.ValueSetRequest(1U);
                                    break;

                                case _BrakeControls.Engage:
                                    m_autoBrakeField.ValueSetRequest(0U);
                                    // Auto-braking is turned off first, so that the manual bit
                                    // decides the state that is read back.
                                    digOut[2] |= 0x02;
                                    break;

                                case _BrakeControls.Disengage:
                                    m_autoBrakeField.ValueSetRequest(0U);
                                    // The AND with 0xFD clears bit 1 and keeps bits 0 and 2 to 7.
                                    // For example, 0x03 becomes 0x01.
                                    digOut[2] &= 0xFD;
                                    break;
                            }
                            break;
                    }

                    ((IEcParameterBase)m_digitalOutputs).ValueSetRequest(digOut);
                }

                // Raised whenever the state differed from the requested one, right after the set
                // requests are made.
                m_brakeControlChanged.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Dispose methods overriding the Dispose method of the base class.
        private bool m_disposed;

        /// <summary>
        /// Releases resources.
        /// Derived classes that need to perform additional resource
        /// cleanup should override this Dispose implementation.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    m_digitalOutputs?.ValueChanged.RemoveHandler(ControlChanged);
                    m_autoBrakeField?.ValueChanged.RemoveHandler(ControlChanged);
                    // Unhooks from every source subscribed in the constructor, so those sources no
                    // longer call into this object.
                    m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(ControlChanged);
                    m_brakeControlChanged.Dispose();
                }

                m_disposed = true;
            }
        }

        #endregion

        #region Dispose methods required by interface IDisposable.
        /// <summary>
        /// Calls the protected Dispose(bool disposing) method, then
        /// uses the GC class to request that this instance not be
        /// finalized.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
