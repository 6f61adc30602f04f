/*
 * Presents a node's current exceptions to the view: a short text, a critical flag, four warning
 * indicators (torque saturation, bus voltage saturation, drive or stator high temperature, motor
 * encoder over speed) and a flag saying whether any details are available. The short text comes
 * from the latest captured event while that event has not decayed, and otherwise from the set bits
 * of the alert register. The constructor creates the register parameter and the bit field views,
 * subscribes to their changes and to the event collection, creates one one-shot timer per
 * indicator and then primes every value. A bit that turns on shows its indicator at once, while a
 * bit that turns off leaves the indicator visible until its 4000 ms timer elapses. Every change
 * re-evaluates ExceptionDetailsAvailable, and the short text is rebuilt under a lock because its
 * triggers can arrive on different threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Timers;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Shows a node's alert bits and latest event, keeping each warning indicator on screen for a
    /// short time after its bit clears.
    /// </summary>
    public class CurrentExceptionsVM : ObservableObject, IRebindToActiveNode
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor, which throws when the node is null, so it is never null
        /// afterwards.
        /// </summary>
        [NotNull]
        private readonly INode m_node;

        /// <summary>
        /// True when at least one alert register field is set; combined with the four Visible flags
        /// in ExceptionDetailsAvailable.
        /// </summary>
        private bool m_exceptionDetailsAvailable;

        // Alert register field views
        private readonly IParameterVM m_alertRegisterParam;
        /// <summary>
        /// Holds the text behind ShortExceptionsCurrent; the MemberNotNull attributes tell nullable
        /// analysis it is assigned once UpdateAlertRegister or UpdateShortExceptionsCurrent
        /// returns.
        /// </summary>
        private string m_shortExceptionsValue; // backing field

        // torque saturation
        private readonly IFieldVM m_torqueSatWarnField;
        /// <summary>
        /// Visible is what the view shows; it goes true with Active but only goes false when the
        /// timer elapses while Active is still false.
        /// </summary>
        private bool m_torqueSatVisible;
        private bool m_torqueSatActive;
        /// <summary>
        /// One-shot timer that hides the torque saturation indicator 4000 ms after the bit clears.
        /// </summary>
        private readonly Timer m_torqueSatTimer;
        // voltage saturation
        private readonly IFieldVM m_voltSatWarnField;
        private bool m_voltSatVisible;
        private bool m_voltSatActive;
        private readonly Timer m_voltSatTimer;
        // drive/stator high temperature
        private readonly IFieldVM m_driveOverTempWarnField;
        private readonly IFieldVM m_statorOverTempWarnField;
        /// <summary>
        /// One flag pair serves both the drive and the stator temperature bits.
        /// </summary>
        private bool m_highTempVisible;
        private bool m_highTempActive;
        private readonly Timer m_highTempTimer;
        // motor encoder over speed
        private readonly IFieldVM m_encoderOverSpeedWarnField;
        private bool m_overSpeedVisible;
        private bool m_overSpeedActive;
        private readonly Timer m_overSpeedTimer;

        // current event capturing
        private readonly object m_lock = new object();
        private readonly IEventCollection m_eventCollection;
        /// <summary>
        /// The most recent event of Event severity; replaced and disposed when a newer one arrives
        /// and released on Dispose.
        /// </summary>
        private EventCapture m_event;

        #endregion

        #region Constructor

        /// <summary>
        /// Binds to the network tree's active node at the moment of construction, using the shared
        /// factory and event collection instances.
        /// </summary>
        public CurrentExceptionsVM() : this(
            ClearView.Instance.NetworkTree.ActiveNode
           ,ParamVMFactory.Instance
           ,FieldVMFactory.Instance
           ,EventCollection.Instance)
        {
        }

        /// <summary>Construct a new ViewModel for the given <see cref="INode"/>
        /// using the supplied <see cref="ParameterVM"/> and
        /// <see cref="FieldVM"/> factories.</summary>
        /// <param name="node">The node for whcih to construct this ViewModel.</param>
        /// <param name="parameterFactory">The parameter ViewModel factory.</param>
        /// <param name="fieldFactory">The field ViewModel factory.</param>
        /// <param name="eventCollection">The <see cref="IEventCollection"/> from
        /// which to retrieve Current exceptions events.</param>
        public CurrentExceptionsVM(
            INode node
           , IParamVMFactory parameterFactory
           , IFieldVMFactory fieldFactory
           , IEventCollection eventCollection)
        {
            // Assigns and null-checks in one step; a null node ends construction before any
            // handler is attached.
            if(null == (m_node = node))
                throw new ArgumentException(nameof(node));

            m_eventCollection = eventCollection;
            // From here on, new events of Event severity replace m_event and rebuild the short
            // text.
            m_eventCollection.NewEvent.AddHandler(EventCollection_NewEvent);

            // For CML this is an obsolete Alerts register, for EtherCAT it
            // is mapped from the new (CAn) servo registers
            (_, m_alertRegisterParam) = parameterFactory.TryCreate(m_node
                , sFndCLIWrapper.ParameterKeys.AlertReg
                , ParamNameFormatEnum.Long);

            // Create views for all of the relevant alert bits
            m_torqueSatWarnField = fieldFactory.Create(m_node
                , sFndCLIWrapper.ParameterKeys.AlertReg_Conditions
                , "TrqSat");

            // Each field view is created from the same alert condition register key and selected
            // by a different bit name.
            m_voltSatWarnField = fieldFactory.Create(m_node
                , sFndCLIWrapper.ParameterKeys.AlertReg_Conditions
                , "BusVoltSat");
            m_driveOverTempWarnField = fieldFactory.Create(m_node
                , sFndCLIWrapper.ParameterKeys.AlertReg_Conditions
                , "DriveTempHigh");

            m_statorOverTempWarnField = fieldFactory.Create(m_node
                , sFndCLIWrapper.ParameterKeys.AlertReg_Conditions
                , "StatorTempHigh");

            m_encoderOverSpeedWarnField = fieldFactory.Create(m_node
                , sFndCLIWrapper.ParameterKeys.AlertReg_Conditions
                , "MtrEncOverspeed");

            // Listen for changes
            m_alertRegisterParam.ValueChanged.AddHandler(UpdateAlertRegister);
            // Each handler re-reads its field's boolean value; these changes do not rebuild the
            // short text, only the alert register handler does.
            m_torqueSatWarnField.ValueChanged.AddHandler(UpdateTorqueSat);
            m_voltSatWarnField.ValueChanged.AddHandler(UpdateVoltSat);
            // Both temperature fields share UpdateHighTemp, so a change in either bit re-evaluates
            // the combined OR.
            m_driveOverTempWarnField.ValueChanged.AddHandler(UpdateHighTemp);
            m_statorOverTempWarnField.ValueChanged.AddHandler(UpdateHighTemp);
            m_encoderOverSpeedWarnField.ValueChanged.AddHandler(UpdateOverSpeed);

            // Create timers to display bits for a few seconds after getting cleared
            // instead of disappearing immediately
            m_torqueSatTimer = new Timer() { Interval = 4000, Enabled = true, AutoReset = false };
            m_torqueSatTimer.Elapsed += HideTorqueSat;
            m_voltSatTimer = new Timer() { Interval = 4000, Enabled = true, AutoReset = false };
            m_voltSatTimer.Elapsed += HideVoltSat;
            m_highTempTimer = new Timer() { Interval = 4000, Enabled = true, AutoReset = false };
            m_highTempTimer.Elapsed += HideHighTemp;
            m_overSpeedTimer = new Timer() { Interval = 4000, Enabled = true, AutoReset = false };
            m_overSpeedTimer.Elapsed += HideOverSpeed;

            // Prime the values
            UpdateAlertRegister(this, EventArgs.Empty);
            // Priming runs each update once with EventArgs.Empty so the Active and Visible flags
            // and the short text match the current register state before any change arrives.
            UpdateTorqueSat(this, EventArgs.Empty);
            UpdateVoltSat(this, EventArgs.Empty);
            UpdateHighTemp(this, EventArgs.Empty);
            UpdateOverSpeed(this, EventArgs.Empty);
        }
        #endregion

        #region TorqueSat methods

        public bool TorqueSatVisible
        {
            get => m_torqueSatVisible;
            private set
            {
                // SetProperty returns true only when the value changed, and only then is a change
                // of the derived ExceptionDetailsAvailable raised.
                if (SetProperty(ref m_torqueSatVisible, value))
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
            }
        }
        public bool TorqueSatActive
        {
            get => m_torqueSatActive;
            private set => SetProperty(ref m_torqueSatActive, value);
        }
        /// <summary>
        /// Copies the bit into TorqueSatActive; when set it shows the indicator and stops any
        /// pending hide, when cleared it starts the hide timer instead of hiding at once.
        /// </summary>
        private void UpdateTorqueSat(object sender, EventArgs args)
        {
            TorqueSatActive = m_torqueSatWarnField.ValueBool;
            if (TorqueSatActive)
            {
                TorqueSatVisible = true;
                m_torqueSatTimer.Stop();
            }
            else
            {
                m_torqueSatTimer.Start();
            }

            UpdateDetailedExceptionsAlert();
        }
        /// <summary>
        /// Runs on a timer thread after the delay; the Active check keeps the indicator visible if
        /// the bit was set again in the meantime.
        /// </summary>
        private void HideTorqueSat(object sender, EventArgs args)
        {
            if (!TorqueSatActive)
                TorqueSatVisible = false;
            UpdateDetailedExceptionsAlert();
        }
        #endregion

        #region VoltSat methods

        public bool VoltSatVisible
        {
            get => m_voltSatVisible;
            private set
            {
                if (SetProperty(ref m_voltSatVisible, value))
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
            }
        }
        public bool VoltSatActive
        {
            get => m_voltSatActive;
            private set => SetProperty(ref m_voltSatActive, value);
        }
        /// <summary>
        /// Same pattern as UpdateTorqueSat for the bus voltage saturation bit.
        /// </summary>
        private void UpdateVoltSat(object sender, EventArgs args)
        {
            VoltSatActive = m_voltSatWarnField.ValueBool;
            if (VoltSatActive)
            {
                VoltSatVisible = true;
                m_voltSatTimer.Stop();
            }
            else
            {
                m_voltSatTimer.Start();
            }

            UpdateDetailedExceptionsAlert();
        }
        /// <summary>
        /// Hides the voltage indicator only if the bit is still clear when the timer elapses.
        /// </summary>
        private void HideVoltSat(object sender, EventArgs args)
        {
            if (!VoltSatActive)
                VoltSatVisible = false;
            UpdateDetailedExceptionsAlert();
        }
        #endregion

        #region HighTemp methods

        public bool HighTempVisible
        {
            get => m_highTempVisible;
            private set
            {
                if (SetProperty(ref m_highTempVisible, value))
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
            }
        }
        public bool HighTempActive
        {
            get => m_highTempActive;
            private set => SetProperty(ref m_highTempActive, value);
        }
        private void UpdateHighTemp(object sender, EventArgs args)
        {
            // Example: drive bit false and stator bit true gives HighTempActive true, so the
            // indicator shows until both bits are clear and the timer has elapsed.
            HighTempActive = m_driveOverTempWarnField.ValueBool
                || m_statorOverTempWarnField.ValueBool;
            if (HighTempActive)
            {
                HighTempVisible = true;
                m_highTempTimer.Stop();
            }
            else
            {
                m_highTempTimer.Start();
            }

            UpdateDetailedExceptionsAlert();
        }
        /// <summary>
        /// Hides the temperature indicator only if neither temperature bit was set again before the
        /// timer elapsed.
        /// </summary>
        private void HideHighTemp(object sender, EventArgs args)
        {
            if (!HighTempActive)
                HighTempVisible = false;
            UpdateDetailedExceptionsAlert();
        }
        #endregion

        #region OverSpeed methods

        public bool OverSpeedVisible
        {
            get => m_overSpeedVisible;
            private set
            {
                if (SetProperty(ref m_overSpeedVisible, value))
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
            }
        }
        public bool OverSpeedActive
        {
            get => m_overSpeedActive;
            private set => SetProperty(ref m_overSpeedActive, value);
        }
        /// <summary>
        /// Same pattern as UpdateTorqueSat for the motor encoder over speed bit.
        /// </summary>
        private void UpdateOverSpeed(object sender, EventArgs args)
        {
            OverSpeedActive = m_encoderOverSpeedWarnField.ValueBool;
            if (OverSpeedActive)
            {
                OverSpeedVisible = true;
                m_overSpeedTimer.Stop();
            }
            else
            {
                m_overSpeedTimer.Start();
            }

            UpdateDetailedExceptionsAlert();
        }
        /// <summary>
        /// Hides the over speed indicator only if the bit is still clear when the timer elapses.
        /// </summary>
        private void HideOverSpeed(object sender, EventArgs args)
        {
            if (!OverSpeedActive)
                OverSpeedVisible = false;
            UpdateDetailedExceptionsAlert();
        }

        #endregion

        #region public viewmodel properties

        /// <summary>
        /// The text the view shows for the current exceptions: either the captured event's message
        /// or a comma separated list of set alert descriptions.
        /// </summary>
        public string ShortExceptionsCurrent
        {
            get => m_shortExceptionsValue;
            [MemberNotNull(nameof(m_shortExceptionsValue))]
            private set => SetProperty(ref m_shortExceptionsValue, value);
        }

        /// <summary>
        /// Starts true, and stays true whenever the text comes from the alert register rather than
        /// from an event.
        /// </summary>
        private bool m_isCurrentExceptionCritical = true;
        public bool IsCurrentExceptionCritical
        {
            get => m_isCurrentExceptionCritical;
            set => SetProperty(ref m_isCurrentExceptionCritical, value);
        }

        /// <summary>
        /// Runs on any alert register change and rebuilds both the short text and the details flag.
        /// </summary>
        [MemberNotNull(nameof(m_shortExceptionsValue))]
        private void UpdateAlertRegister(object sender, EventArgs args)
        {
            UpdateShortExceptionsCurrent();
            UpdateDetailedExceptionsAlert();
        }
        [MemberNotNull(nameof(m_shortExceptionsValue))]
        private void UpdateShortExceptionsCurrent()
        {
            // lock is re-entrant on the same thread, so the call from EventCollection_NewEvent,
            // which already holds m_lock, does not deadlock.
            lock (m_lock)
            {
                // Get the new value
                string newValue = string.Empty;
                bool isNewExceptionCritical = true;

                // Short exception strings have different orders for EtherCAT and other platforms, regardless
                // of the order, there are some faults that should take priority over others
                if (null != m_event
                    && m_event.Decay != EventDecay.Decayed)
                {
                    // Default to the description of the event
                    if (m_event.Event is ExceptionEvent exceptionEvent)
                    {
                        // Only this exception type is matched against the regex; for it, the named
                        // shortMsg group replaces the full message when the pattern matches.
                        if (exceptionEvent.Exception is sFndCLIWrapper.cnException cnEx)
                        {
                            // Try and use the short message if available
                            Match match = EventCapture.CnErrorMessageRegex.Match(cnEx.Message);
                            if (match.Success)
                            {
                                newValue = match.Groups["shortMsg"].Value;
                            }
                        }
                    }

                    // Falls back to the event's full message when the type did not match, the
                    // regex failed or the captured group is blank.
                    if (string.IsNullOrWhiteSpace(newValue))
                    {
                        newValue = m_event.Event.Message;
                    }
                    // Criticalness is an indication on how the message box should be displayed, we
                    // just display events as notifications
                    isNewExceptionCritical = m_event.Decay == EventDecay.Active;
                }
                else
                {
                    // With no live event, each set field of the alert register adds its bit's
                    // short description; for example set bits described as "A" and "B" give "A,
                    // B", and no set bits give an empty string.
                    IList<string> validDescriptions = new List<string>();
                    foreach (IFieldVM f in m_alertRegisterParam.GetAllFields())
                    {
                        if (f.ValueBool)
                        {
                            var err = new Model.Nodes.ErrorObject(m_node, f.LeastSignificantBit);
                            validDescriptions.Add(err.ShortDescription);
                        }
                    }
                    newValue = string.Join(", ", validDescriptions);
                }

                ShortExceptionsCurrent = newValue;
                IsCurrentExceptionCritical = isNewExceptionCritical;
            }
        }

        /// <summary>
        /// Raised as changed by UpdateDetailedExceptionsAlert and by every Visible setter, since
        /// its value depends on all of them.
        /// </summary>
        public bool ExceptionDetailsAvailable
        {
            get
            {
                return m_exceptionDetailsAvailable
                    || TorqueSatVisible
                    || VoltSatVisible
                    || OverSpeedVisible
                    || HighTempVisible;
            }
        }
        /// <summary>
        /// Stops scanning at the first set field, stores the result and always raises the change
        /// notification, even when the value is unchanged.
        /// </summary>
        private void UpdateDetailedExceptionsAlert()
        {
            var exceptionDetailsAvailable = false;
            foreach (IFieldVM field in m_alertRegisterParam.GetAllFields())
            {
                if (field.ValueBool)
                {
                    exceptionDetailsAvailable = true;
                    break;
                }
            }

            m_exceptionDetailsAvailable = exceptionDetailsAvailable;
            OnPropertyChanged(nameof(ExceptionDetailsAvailable));
        }
        #endregion

        #region Event Capture methods

        /// <summary>
        /// Each new Event severity entry becomes the captured event; entries of other severities
        /// are ignored.
        /// </summary>
        private void EventCollection_NewEvent(
            object sender,
            EventEventArgs e)
        {
            // Only deal with eventsd
            if (e.Event.Severity != EventSeverity.Event)
                return;

            lock (m_lock)
            {
                // The old capture is detached before it is disposed, so its decay changes no
                // longer rebuild the text.
                m_event?.DecayChanged.RemoveHandler(EventCapture_DecayChanged);
                m_event?.Dispose();
                m_event = new EventCapture(e.Event);

                // update exceptions
                UpdateShortExceptionsCurrent();

                // Listen for decays
                m_event.DecayChanged.AddHandler(EventCapture_DecayChanged);
            }
        }

        /// <summary>
        /// Rebuilds the text when the captured event's decay changes, so it turns non critical
        /// while decaying and reverts to the alert register list once Decayed.
        /// </summary>
        private void EventCapture_DecayChanged(
            object sender,
            EventArgs e)
        {
            UpdateShortExceptionsCurrent();
        }

        #endregion
        #region IDisposable Support

        /// <summary>Releases managed and unmanaged resources associated with this
        /// <see cref="ObservableObject"/>.</summary>
        /// <param name="disposing">
        /// <see langword="true"/> to release managed and unmanaged resources;
        /// or <see langword="false"/> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes repeated Dispose calls do nothing after the first.
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Handlers are detached before the objects are disposed, so no late change
                    // notification reaches a disposed view model.
                    m_alertRegisterParam.ValueChanged.RemoveHandler(UpdateAlertRegister);
                    m_torqueSatWarnField.ValueChanged.RemoveHandler(UpdateTorqueSat);
                    m_voltSatWarnField.ValueChanged.RemoveHandler(UpdateVoltSat);
                    m_driveOverTempWarnField.ValueChanged.RemoveHandler(UpdateHighTemp);
                    m_statorOverTempWarnField.ValueChanged.RemoveHandler(UpdateHighTemp);
                    m_encoderOverSpeedWarnField.ValueChanged.RemoveHandler(UpdateOverSpeed);

                    m_eventCollection.NewEvent.RemoveHandler(EventCollection_NewEvent);
                    m_alertRegisterParam.Dispose();
                    m_torqueSatWarnField.Dispose();
                    m_voltSatWarnField.Dispose();
                    m_driveOverTempWarnField.Dispose();
                    m_statorOverTempWarnField.Dispose();
                    m_encoderOverSpeedWarnField.Dispose();
                    // The captured event is detached, disposed and cleared under no lock, after
                    // the event collection handler has been removed so no new capture can be
                    // created.
                    m_event?.DecayChanged.RemoveHandler(EventCapture_DecayChanged);
                    m_event?.Dispose();
                    m_event = null;
                    // Detaching Elapsed first means any later elapse invokes no Hide handler on
                    // this disposed object.
                    m_torqueSatTimer.Elapsed -= HideTorqueSat;
                    m_torqueSatTimer.Dispose();
                    m_voltSatTimer.Elapsed -= HideVoltSat;
                    m_voltSatTimer.Dispose();
                    m_highTempTimer.Elapsed -= HideHighTemp;
                    m_highTempTimer.Dispose();
                    m_overSpeedTimer.Elapsed -= HideOverSpeed;
                    m_overSpeedTimer.Dispose();
                }
            }
        }
        #endregion
    }
}
