/*
 * Turns a drive node's alert register and accumulated-warning register into a comma-separated
 * short summary and a newline-separated full list, unless a recent drive message has not yet
 * decayed, in which case that message's text is shown instead. Register and field ValueChanged
 * events, new drive messages and message decay changes all feed the same Update methods, which
 * share m_lock and the current DriveMessageDisplay. Five warning groups are kept out of the lists
 * and get their own Active and Visible flags. Active follows the field, while Visible turns on at
 * once and turns off only when a one-shot 4 s timer elapses after the field clears.
 * ExceptionDetailsAvailable combines those flags with a scan of the remaining register bits, and
 * Dispose detaches every handler, timer and parameter object created in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class CurrentExceptionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly INode m_node;
        /// <summary>
        /// Result of the last register scan in UpdateDetailedExceptionsAlert; it is read only
        /// through ExceptionDetailsAvailable.
        /// </summary>
        private bool m_exceptionDetailsAvailable;
        private readonly IParameterVM m_alertRegisterParam;
        private readonly IParameterVM m_warningAccumReg;
        /// <summary>
        /// Guards the short and full text rebuilds and the swap of m_driveMessageDisplay. Monitor
        /// locks are reentrant, so MessageLogger_NewDriveMessage can call the Update methods while
        /// it already holds this lock.
        /// </summary>
        private readonly object m_lock = new object(); 
        /// <summary>
        /// Starts true and is rewritten by every text rebuild. It is true on the register path, and
        /// on the drive-message path it is true only while Decay is below Shading.
        /// </summary>
        private bool m_isCurrentExceptionCritical = true;
        private string m_shortExceptionsValue;
        private string m_fullExceptionsValue;
        
        private readonly IFieldVM m_torqueSatWarnField;
        private bool m_torqueSatVisible;
        private bool m_torqueSatActive;
        /// <summary>
        /// For each warning group, Active mirrors the field right now, while Visible stays true
        /// until this one-shot timer elapses after the field clears.
        /// </summary>
        private readonly System.Timers.Timer m_torqueSatTimer;

        private readonly IFieldVM m_voltSatWarnField;
        private bool m_voltSatVisible;
        private bool m_voltSatActive;
        private readonly System.Timers.Timer m_voltSatTimer;

        private readonly IFieldVM m_voltLowWarnField;
        private bool m_voltLowVisible;
        private bool m_voltLowActive;
        private readonly System.Timers.Timer m_voltLowTimer;

        private readonly IFieldVM m_driveOverTempWarnField;
        /// <summary>
        /// Both temperature fields share one Active/Visible pair and one timer, and the group
        /// counts as active while either field is set.
        /// </summary>
        private readonly IFieldVM m_statorOverTempWarnField;
        private bool m_highTempVisible;
        private bool m_highTempActive;
        private readonly System.Timers.Timer m_highTempTimer;

        private readonly IFieldVM m_encoderOverSpeedWarnField;
        private bool m_overSpeedVisible;
        private bool m_overSpeedActive;
        private readonly System.Timers.Timer m_overSpeedTimer;

        /// <summary>
        /// Latest drive message, replaced on each NewDriveMessage event. While its Decay is not
        /// Decayed, its text overrides the register-derived text.
        /// </summary>
        private DriveMessageDisplay m_driveMessageDisplay;
        private bool m_disposed;

        /// <summary>
        /// Binds to the application's currently active node and the shared factories.
        /// </summary>
        public CurrentExceptionsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        public CurrentExceptionsVM(INode node, IParamVMFactory parameterFactory, IFieldVMFactory fieldFactory)
        {
            // A null node throws ArgumentException before any handler is attached.
            if (node == null)
            {
                throw new ArgumentException("Node cannot be null.", nameof(node));
            }
            m_node = node;

            // Every drive message logged after this point replaces m_driveMessageDisplay; the
            // handler is removed again in Dispose.
            MessageWindowLogger.NewDriveMessageEvent.AddHandler(MessageLogger_NewDriveMessage);

            // Accel Alert register
            (_, m_alertRegisterParam) = parameterFactory.TryCreate(m_node, ParameterKeys.AlertRegister, ParamNameFormat.DisplayLong);

            // Accel Warning Accum register
            (_, m_warningAccumReg) = parameterFactory.TryCreate(m_node, ParameterKeys.WarnAccumRegister, ParamNameFormat.DisplayLong);

            // Accel Warning Accum fields
            m_torqueSatWarnField = fieldFactory.Create(m_node, ParameterKeys.WarnAccumRegister, "TrqSat");
            // All five warning fields are bits of the WARNINGACCUM register that SkipWarning
            // filters out of the lists, so they surface only through their own flags.
            m_voltSatWarnField = fieldFactory.Create(m_node, ParameterKeys.WarnAccumRegister, "BusVoltSat");
            m_driveOverTempWarnField = fieldFactory.Create(m_node, ParameterKeys.WarnAccumRegister, "DriveTempHigh");
            m_statorOverTempWarnField = fieldFactory.Create(m_node, ParameterKeys.WarnAccumRegister, "StatorTempHigh");
            m_encoderOverSpeedWarnField = fieldFactory.Create(m_node, ParameterKeys.WarnAccumRegister, "MtrEncOverspeed");            
            
            // Events
            m_alertRegisterParam.ValueChanged.AddHandler(AlertReg_ValueChanged);
            // Both registers share one handler, so a change in either one rebuilds both texts and
            // the details flag.
            m_warningAccumReg.ValueChanged.AddHandler(AlertReg_ValueChanged);

            // Torque saturation
            m_torqueSatWarnField.ValueChanged.AddHandler(TorqueSat_ValueChanged);
            m_voltSatWarnField.ValueChanged.AddHandler(VoltSat_ValueChanged);
            m_driveOverTempWarnField.ValueChanged.AddHandler(HighTempWarn_ValueChanged);
            m_statorOverTempWarnField.ValueChanged.AddHandler(HighTempWarn_ValueChanged);
            m_encoderOverSpeedWarnField.ValueChanged.AddHandler(OverSpeedWarn_ValueChanged);

            // Enabled = true starts each timer immediately, and AutoReset = false makes it raise
            // Elapsed once. Visible therefore drops 4000 ms after the timer starts, unless the
            // warning returns first and Stop is called.
            m_torqueSatTimer = new System.Timers.Timer { Interval = 4000.0, Enabled = true, AutoReset = false };
            m_torqueSatTimer.Elapsed += HideTorqueSat;
            m_voltSatTimer = new System.Timers.Timer { Interval = 4000.0, Enabled = true, AutoReset = false };
            m_voltSatTimer.Elapsed += HideVoltSat;

            m_highTempTimer = new System.Timers.Timer { Interval = 4000.0, Enabled = true, AutoReset = false };
            m_highTempTimer.Elapsed += HideHighTemp;

            m_overSpeedTimer = new System.Timers.Timer { Interval = 4000.0, Enabled = true, AutoReset = false };
            m_overSpeedTimer.Elapsed += HideOverSpeed;
            
            // Runs each handler once so the texts and flags reflect the values at construction
            // instead of waiting for the first change. The timers must already exist here because
            // these handlers call Stop or Start on them.
            AlertReg_ValueChanged(this, EventArgs.Empty);
            TorqueSat_ValueChanged(this, EventArgs.Empty);
            VoltSat_ValueChanged(this, EventArgs.Empty);
            HighTempWarn_ValueChanged(this, EventArgs.Empty);
            OverSpeedWarn_ValueChanged(this, EventArgs.Empty);

            // DC link undervolt
            if (m_node.NodeID == cliNodeIds.NODEID_EC)
            {
                // Only EtherCAT nodes get the undervoltage field and timer. On other nodes both
                // stay null, which is why VoltLow_ValueChanged and Dispose check for null.
                m_voltLowWarnField = fieldFactory.Create(m_node, ParameterKeys.WarnAccumRegister, "BusVoltageUnderOperatingV");
                m_voltLowWarnField.ValueChanged.AddHandler(VoltLow_ValueChanged);
                m_voltLowTimer = new System.Timers.Timer { Interval = 4000.0, Enabled = true, AutoReset = false };
                m_voltLowTimer.Elapsed += HideVoltLow;
                VoltLow_ValueChanged(this, EventArgs.Empty);
            }
            else
            {
                // These already default to false; the assignments keep the VoltLow flags
                // explicitly off on nodes without the field.
                m_voltLowVisible = false;
                m_voltLowActive = false;
            }
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        public bool TorqueSatVisible
        {
            get => m_torqueSatVisible;
            private set
            {
                // ExceptionDetailsAvailable is computed, so its change is raised here only when
                // SetProperty reports that this flag actually flipped.
                if (SetProperty(ref m_torqueSatVisible, value))
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
            }
        }

        public bool TorqueSatActive
        {
            get => m_torqueSatActive;
            // Tracks the field directly, with no delay, unlike TorqueSatVisible.
            private set => SetProperty(ref m_torqueSatActive, value);
        }

        /// <summary>
        /// When the bit sets, Active and Visible become true and any pending hide is cancelled.
        /// When it clears, Active becomes false at once, and Visible stays true until the timer's
        /// Elapsed calls HideTorqueSat.
        /// </summary>
        private void TorqueSat_ValueChanged(object sender, EventArgs args)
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
        /// The timer has no synchronizing object, so this runs on a thread-pool thread and the
        /// change notifications raised here come from that thread.
        /// </summary>
        private void HideTorqueSat(object sender, EventArgs args)
        {
            if (!TorqueSatActive)
                TorqueSatVisible = false;
            UpdateDetailedExceptionsAlert();
        }

        public bool VoltLowVisible
        {
            get => m_voltLowVisible;
            private set
            {
                if (SetProperty(ref m_voltLowVisible, value))
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
            }
        }

        public bool VoltLowActive
        {
            get => m_voltLowActive;
            private set => SetProperty(ref m_voltLowActive, value);
        }

        private void VoltLow_ValueChanged(object sender, EventArgs args)
        {
            // The null checks cover the case where the field and timer were never created; the
            // warning then reads as inactive.
            VoltLowActive = m_voltLowWarnField?.ValueBool ?? false;
            if (VoltLowActive)
            {
                VoltLowVisible = true;
                m_voltLowTimer?.Stop();
            }
            else
            {
                m_voltLowTimer?.Start();
            }
            UpdateDetailedExceptionsAlert();
        }

        /// <summary>
        /// Wired to a timer only on EtherCAT nodes.
        /// </summary>
        private void HideVoltLow(object sender, EventArgs args)
        {
            if (!VoltLowActive)
                VoltLowVisible = false;
            UpdateDetailedExceptionsAlert();
        }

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
        /// Uses the same pattern as torque saturation (show at once, hide after the delay) for bus
        /// voltage saturation.
        /// </summary>
        private void VoltSat_ValueChanged(object sender, EventArgs args)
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

        private void HideVoltSat(object sender, EventArgs args)
        {
            if (!VoltSatActive)
                VoltSatVisible = false;
            UpdateDetailedExceptionsAlert();
        }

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

        /// <summary>
        /// For example, if the drive temperature bit is set and the stator bit is clear, Active is
        /// true. The shared timer starts only when both fields read false.
        /// </summary>
        private void HighTempWarn_ValueChanged(object sender, EventArgs args)
        {
            HighTempActive = m_driveOverTempWarnField.ValueBool || m_statorOverTempWarnField.ValueBool;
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

        private void HideHighTemp(object sender, EventArgs args)
        {
            if (!HighTempActive)
                HighTempVisible = false;
            UpdateDetailedExceptionsAlert();
        }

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
        /// Uses the same show-at-once, hide-after-delay pattern for encoder overspeed.
        /// </summary>
        private void OverSpeedWarn_ValueChanged(object sender, EventArgs args)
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
        /// After hiding, the register scan is rerun, which raises ExceptionDetailsAvailable again.
        /// </summary>
        private void HideOverSpeed(object sender, EventArgs args)
        {
            if (!OverSpeedActive)
                OverSpeedVisible = false;
            UpdateDetailedExceptionsAlert();
        }

        /// <summary>
        /// Holds comma-separated short descriptions, or the current drive message's short text, and
        /// is rebuilt by UpdateShortExceptionsCurrent.
        /// </summary>
        public string ShortExceptionsCurrent
        {
            get => m_shortExceptionsValue;
            [MemberNotNull(nameof(m_shortExceptionsValue))]
            private set => SetProperty(ref m_shortExceptionsValue, value);
        }

        /// <summary>
        /// Holds newline-separated full descriptions and is never left empty, because an empty
        /// result is replaced with a placeholder line.
        /// </summary>
        public string FullExceptionsCurrent
        {
            get => m_fullExceptionsValue;
            [MemberNotNull(nameof(m_fullExceptionsValue))]
            private set => SetProperty(ref m_fullExceptionsValue, value);
        }
        
        /// <summary>
        /// This is the only public setter here. Every text rebuild overwrites it, so a value set
        /// from outside lasts only until the next rebuild.
        /// </summary>
        public bool IsCurrentExceptionCritical
        {
            get { return m_isCurrentExceptionCritical; }
            set { SetProperty(ref m_isCurrentExceptionCritical, value); }
        }

        /// <summary>
        /// MemberNotNull tells nullable analysis that both text fields are assigned once this
        /// returns, through the two Update methods it runs.
        /// </summary>
        [MemberNotNull(nameof(m_shortExceptionsValue))]
        [MemberNotNull(nameof(m_fullExceptionsValue))]
        private void AlertReg_ValueChanged(object sender, EventArgs args)
        {
            UpdateShortExceptionsCurrent();
            UpdateFullExceptionsCurrent();
            UpdateDetailedExceptionsAlert();
        }
        
        /// <summary>
        /// Builds the short line. A present, undecayed drive message wins. Otherwise set alert bits
        /// are added first, then set warning bits that SkipWarning does not filter and that are not
        /// already listed. Entries are keyed by AlertBit, so the SortedDictionary orders them by
        /// bit.
        /// </summary>
        [MemberNotNull(nameof(m_shortExceptionsValue))]
        private void UpdateShortExceptionsCurrent()
        {
            lock(m_lock)
            {
                var shortMessage = string.Empty;
                var isCritical = true;
                // A Decayed message falls through to the register path, so the text returns to
                // register content once the message fully decays.
                if (m_driveMessageDisplay != null && m_driveMessageDisplay.Decay != EventDecay.Decayed)
                {
                    // The regex's shortMsg group is preferred. With no match, or a blank group,
                    // the whole exception message is used.
                    var match = DriveMessageDisplay.CnErrorMessageRegex.Match(m_driveMessageDisplay.Exception.Message);
                    if (match.Success)
                    {
                        shortMessage = match.Groups["shortMsg"].Value;
                    }

                    if (string.IsNullOrWhiteSpace(shortMessage))
                    {
                        shortMessage = m_driveMessageDisplay.Exception.Message;
                    }

                    // The message counts as critical only while its decay stage is below HalfLife
                    // in the enum order.
                    isCritical = m_driveMessageDisplay.Decay < EventDecay.HalfLife;
                }
                else
                {
                    var exceptions = new SortedDictionary<int, string>();
                    var fields = m_alertRegisterParam.GetAllFields();
                    foreach (var field in fields)
                    {
                        if (!field.ValueBool)
                            continue;

                        var alert = new ErrorObject(m_node, field.LeastSignificantBit);
                        // Bits whose ErrorObject has an empty FullDescription are left out of the
                        // text.
                        if (alert.FullDescription.Length == 0)
                            continue;

                        exceptions.Add(alert.AlertBit, alert.ShortDescription);
                    }

                    fields = m_warningAccumReg.GetAllFields();
                    foreach (var field in fields)
                    {
                        if (SkipWarning(field.LeastSignificantBit))
                            continue;

                        if (!field.ValueBool)
                            continue;

                        var warning = new ErrorObject(m_node, field.LeastSignificantBit);
                        // The ContainsKey check keeps Add from throwing when a warning shares an
                        // AlertBit with an alert already listed; in that case the alert text is
                        // kept.
                        if (warning.FullDescription.Length == 0 || exceptions.ContainsKey(warning.AlertBit))
                            continue;

                        exceptions.Add(warning.AlertBit, warning.ShortDescription);
                    }

                    // Example: alert bits 2 and 9 set with short texts X and Y, plus an unfiltered
                    // warning at bit 40 with text Z, gives "X, Y, Z". If nothing is set, the
                    // result is an empty string.
                    shortMessage = string.Join(", ", exceptions.Values);
                }

                ShortExceptionsCurrent = shortMessage;
                IsCurrentExceptionCritical = isCritical;
            }
        }

        /// <summary>
        /// Mirrors UpdateShortExceptionsCurrent, but uses full descriptions, tags each with its
        /// bit, prefixes warnings and joins with newlines.
        /// </summary>
        [MemberNotNull(nameof(m_fullExceptionsValue))]
        private void UpdateFullExceptionsCurrent()
        {
            lock(m_lock)
            {
                var fullMessage = string.Empty;
                var isCritical = true;

                if (m_driveMessageDisplay != null && m_driveMessageDisplay.Decay != EventDecay.Decayed)
                {              
                    var match = DriveMessageDisplay.CnErrorMessageRegex.Match(m_driveMessageDisplay.Exception.Message);
                    if (match.Success)
                    {
                        // The drive-message path uses the same shortMsg group as the short line,
                        // so both properties show the same text for a message.
                        fullMessage = match.Groups["shortMsg"].Value;
                    }

                    if (string.IsNullOrWhiteSpace(fullMessage))
                    {
                        fullMessage = m_driveMessageDisplay.Exception.Message;
                    }

                    isCritical = m_driveMessageDisplay.Decay < EventDecay.HalfLife;
                }
                else
                {
                    var exceptions = new SortedDictionary<int, string>();

                    var fields = m_alertRegisterParam.GetAllFields();
                    foreach (var field in fields)
                    {
                        if (!field.ValueBool)
                            continue;

                        var alert = new ErrorObject(m_node, field.LeastSignificantBit);
                        if (alert.FullDescription.Length == 0)
                            continue;

                        // Example entries: an alert at bit 5 becomes "[5] " followed by its full
                        // description, and a warning at bit 40 becomes "Warning: [40] " followed
                        // by its description.
                        exceptions.Add(alert.AlertBit, $"[{alert.AlertBit}] {alert.FullDescription}");
                    }

                    var warningFields = m_warningAccumReg.GetAllFields();
                    foreach (var field in warningFields)
                    {
                        if (SkipWarning(field.LeastSignificantBit))
                            continue;

                        if (!field.ValueBool)
                            continue;

                        var warning = new ErrorObject(m_node, field.LeastSignificantBit);
                        if (warning.FullDescription.Length == 0 || exceptions.ContainsKey(warning.AlertBit))
                            continue;

                        exceptions.Add(warning.AlertBit, $"Warning: [{warning.AlertBit}] {warning.FullDescription}");
                    }

                    fullMessage = string.Join("\n", exceptions.Values);
                }
                FullExceptionsCurrent = fullMessage;

                // An empty list is replaced by a placeholder, so FullExceptionsCurrent never stays
                // empty; SetProperty may then raise a second change.
                if (FullExceptionsCurrent == "")
                    FullExceptionsCurrent = "<No exception conditions present>";

                // Both rebuild methods derive this value the same way, so this write repeats the
                // one just made by the short rebuild.
                IsCurrentExceptionCritical = isCritical;
            }
        }
        
        /// <summary>
        /// True when the last register scan found a describable bit or any timed warning is still
        /// visible, so details stay available during the 4 s hide delay.
        /// </summary>
        public bool ExceptionDetailsAvailable => m_exceptionDetailsAvailable || TorqueSatVisible || VoltSatVisible || OverSpeedVisible || HighTempVisible || VoltLowVisible;

        /// <summary>
        /// Scans without m_lock and stops at the first set bit with a non-empty FullDescription.
        /// The alert register is checked first, and warnings only if no alert matched. Unlike the
        /// text rebuild, this scan ignores the drive message.
        /// </summary>
        private void UpdateDetailedExceptionsAlert()
        {
            // Check alert regsiter
            var available = false;
            var fields = m_alertRegisterParam.GetAllFields();
            foreach (var field in fields)
            {
                // An ErrorObject is built for every field before ValueBool is tested, whether the
                // bit is set or not.
                var detail = new ErrorObject(m_node, field.LeastSignificantBit);
                if (field.ValueBool && detail.FullDescription.Length > 0)
                {
                    available = true;
                    break;
                }
            }

            // Check alert register warnings
            if (!available)
            {                
                fields = m_warningAccumReg.GetAllFields();
                foreach (var field in fields)
                {
                    if (SkipWarning(field.LeastSignificantBit))
                        continue;

                    var detail = new ErrorObject(m_node, field.LeastSignificantBit);
                    if (field.ValueBool && detail.FullDescription.Length > 0)
                    {
                        available = true;
                        break;
                    }
                }
            }

            m_exceptionDetailsAvailable = available;
            // Raised on every call, whether or not the value changed.
            OnPropertyChanged(nameof(ExceptionDetailsAvailable));
        }


        /// <summary>
        /// Lists the bits that have their own timed Active/Visible indicators. Returning true keeps
        /// them out of the short and full lists and out of the details scan, so they are not shown
        /// twice. Bit 81 is filtered on every node, although only the EtherCAT node creates its
        /// indicator.
        /// </summary>
        internal static bool SkipWarning(int warningBit)
        {
            switch (warningBit)
            {
                case 61: // TrqSat
                case 70: // BusVoltSat
                case 74: // DriveTempHigh
                case 75: // StatorTempHigh
                case 80: // MtrEncOverspeed                
                case 81: // DCBusVoltUnderOperating
                    return true;           
            }
            return false;
        }
               
        /// <summary>
        /// Replaces the tracked message under m_lock. The old message's DecayChanged handler is
        /// removed and the message is disposed, so it no longer triggers rebuilds; then both texts
        /// are rebuilt from the new message.
        /// </summary>
        private void MessageLogger_NewDriveMessage(object sender, NewDriveMessageEventArgs args)
        {
            lock (m_lock)
            {
                // Make sure to unsubscribe to last message's events if any
                m_driveMessageDisplay?.DecayChanged.RemoveHandler(EventCapture_DecayChanged);
                m_driveMessageDisplay?.Dispose();
                
                m_driveMessageDisplay = new DriveMessageDisplay(args.CnException);
                UpdateShortExceptionsCurrent();
                UpdateFullExceptionsCurrent();
                // Attached after the rebuild, so every later decay change re-runs both text
                // updates.
                m_driveMessageDisplay.DecayChanged.AddHandler(EventCapture_DecayChanged);
            }  
        }

        /// <summary>
        /// Rebuilds only the texts, because ExceptionDetailsAvailable does not depend on the
        /// message. Once Decay reaches Decayed, the texts fall back to register content.
        /// </summary>
        private void EventCapture_DecayChanged(object sender, EventArgs e)
        {
            UpdateShortExceptionsCurrent();
            UpdateFullExceptionsCurrent();
        }
        
        /// <summary>
        /// Applies overload for Dispose design pattern.
        /// </summary>
        /// <param name="disposing">True if it was a desired action, false if it was
        /// through a destructor</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing.
            if (m_disposed)
                return;
            if (disposing)
            {
                // Handlers are removed before the objects that raise them are disposed.
                m_alertRegisterParam.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
                m_warningAccumReg.ValueChanged.RemoveHandler(AlertReg_ValueChanged);

                m_torqueSatWarnField.ValueChanged.RemoveHandler(TorqueSat_ValueChanged);
                m_voltSatWarnField.ValueChanged.RemoveHandler(VoltSat_ValueChanged);
                m_driveOverTempWarnField.ValueChanged.RemoveHandler(HighTempWarn_ValueChanged);
                m_statorOverTempWarnField.ValueChanged.RemoveHandler(HighTempWarn_ValueChanged);
                m_encoderOverSpeedWarnField.ValueChanged.RemoveHandler(OverSpeedWarn_ValueChanged);

                MessageWindowLogger.NewDriveMessageEvent.RemoveHandler(MessageLogger_NewDriveMessage);

                m_alertRegisterParam.Dispose();
                m_warningAccumReg.Dispose();

                m_torqueSatWarnField.Dispose();
                m_voltSatWarnField.Dispose();
                m_driveOverTempWarnField.Dispose();
                m_statorOverTempWarnField.Dispose();
                m_encoderOverSpeedWarnField.Dispose();

                // The tracked message is detached and disposed the same way as on replacement, and
                // then cleared.
                m_driveMessageDisplay?.DecayChanged.RemoveHandler(EventCapture_DecayChanged);
                m_driveMessageDisplay?.Dispose();
                m_driveMessageDisplay = null;
                
                // Each Elapsed handler is detached before its timer is disposed.
                m_torqueSatTimer.Elapsed -= HideTorqueSat;
                m_torqueSatTimer.Dispose();
                m_voltSatTimer.Elapsed -= HideVoltSat;
                m_voltSatTimer.Dispose();
                m_highTempTimer.Elapsed -= HideHighTemp;
                m_highTempTimer.Dispose();
                m_overSpeedTimer.Elapsed -= HideOverSpeed;
                m_overSpeedTimer.Dispose();

                // The undervoltage field and timer exist only on EtherCAT nodes, matching the
                // constructor's check.
                if (m_node.NodeID == cliNodeIds.NODEID_EC)
                {
                    m_voltLowWarnField?.ValueChanged.RemoveHandler(VoltLow_ValueChanged);
                    m_voltLowWarnField?.Dispose();
                    if(m_voltLowTimer!=null)
                        m_voltLowTimer.Elapsed -= HideVoltLow;
                    m_voltLowTimer?.Dispose();
                }
            }

            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Asks the runtime to skip finalization, since cleanup has already been done here.
            GC.SuppressFinalize(this);
        }
    }
}
