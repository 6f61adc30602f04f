/*
 * Every value change of the nine register parameters and four move-ack parameters, and every
 * expiry of a per-slot one-shot timer, runs AlertReg_ValueChanged. That handler rebuilds the short
 * and detailed exception text under a lock, then recomputes ExceptionDetailsAvailable. Memory of
 * each exception sits in two parallel lists indexed by slot: m_timers keeps a cleared exception
 * listed for 4 seconds, and m_flip records the last state so only new occurrences are logged.
 * Slots 0 to 255 are eight 32-wide warning and error blocks, 256 to 271 the alert register, and
 * 272 to 275 the move acks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Display properties notify through ObservableObject's SetProperty; ExceptionDetailsAvailable
    /// is an auto-property, so its change notice is raised by hand.
    /// </summary>
    public class CurrentMotorExceptionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Builds a new single-item list on every access; the only id it holds is
        /// cliNodeIds.NODEID_IP_HUB.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_IP_HUB };

        /// <summary>
        /// Binds to the network tree's active node and the shared factory instances; the main
        /// constructor throws ArgumentException when that node is not an IIpHubNode.
        /// </summary>
        public CurrentMotorExceptionsVM() :
            this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Maps move-ack codes to text. MoveAckAdd falls back to "Move type ack error" for any code
        /// from 100 to 255 that is missing here, such as 111 to 119 or 130 and up.
        /// </summary>
        protected readonly IDictionary<int, string> m_moveErrorDescriptions = new Dictionary<int, string>
        {
            { 100, "Move Type does not exist" },
            { 101, "Move Type is not supported by this motor model" },
            { 102, "Motor is shutdown" },
            { 103, "Motor is disabled" },
            { 104, "Motor is in a limit switch" },
            { 105, "Move Command exceeds software limit" },
            { 106, "Stop all motion Controlword bit turned on" },
            { 107, "Stop switch input active" },
            { 108, "Invalid motion parameters" },
            { 109, "Motor unreachable" },
            { 110, "Unable to adjust position while homing" },
            { 120, "A slave motor is disabled/shutdown" },
            { 121, "Gear ratio numerator or denominator can't be 0" },
            { 122, "Invalid master" },
            { 123, "Invalid move type for a slaved motor" },
            { 124, "Invalid move type for a master motor" },
            { 125, "Specified master already configured as a slave" },
            { 126, "This motor is already configured as a master" },
            { 127, "Error 127" },
            { 128, "Unable to start following while homing in progress" },
            { 129, "Error 129" }
        };

        /// <summary>
        /// Hub node that every parameter, field and ErrorObject in this class is created against.
        /// </summary>
        private readonly IIpHubNode m_node;
        private readonly object m_lock = new object(); // sync lock for if there are other threads requesting access to this
        /// <summary>
        /// In the shown code m_innerLock is only taken by methods that run while m_lock is held, so
        /// the two are always acquired in that order.
        /// </summary>
        private readonly object m_innerLock = new object();  // sync lock for the class's use of objects

        /// <summary>
        /// Order matters: the parameter lists and fields must exist before handlers are attached,
        /// and m_timers and m_flip must hold all 276 slots before the closing AlertReg_ValueChanged
        /// call, since AddField and MoveAckAdd index into them.
        /// </summary>
        public CurrentMotorExceptionsVM(INode node, IParamVMFactory parameterFactory, IFieldVMFactory fieldFactory)
        {
            // The pattern both checks the type and gives the typed reference; anything else, null
            // included, throws.
            if (node is not IIpHubNode theNode)
            {
                throw new ArgumentException("Node must be an IIpHubNode", "node");
            }
            m_node = theNode;

            // Ack registers
            (_, m_m0MoveTypeAck) = parameterFactory.TryCreate(m_node, ParameterKeys.CFGR_MOTOR_0_CTRLMODE, ParamNameFormat.DisplayLong);
            (_, m_m1MoveTypeAck) = parameterFactory.TryCreate(m_node, ParameterKeys.CFGR_MOTOR_1_CTRLMODE, ParamNameFormat.DisplayLong);
            (_, m_m2MoveTypeAck) = parameterFactory.TryCreate(m_node, ParameterKeys.CFGR_MOTOR_2_CTRLMODE, ParamNameFormat.DisplayLong);
            (_, m_m3MoveTypeAck) = parameterFactory.TryCreate(m_node, ParameterKeys.CFGR_MOTOR_3_CTRLMODE, ParamNameFormat.DisplayLong);
            // Only the second element of each TryCreate result is kept. List order gives the motor
            // number in MoveAckAdd: index 0 is M0 in slot 272, index 3 is M3 in slot 275.
            m_moveTypeAckList = new List<IParameterVM>() { m_m0MoveTypeAck, m_m1MoveTypeAck, m_m2MoveTypeAck, m_m3MoveTypeAck };

            // Error Registers
            (_, m_alertRegisterParam)     = parameterFactory.TryCreate(m_node, ParameterKeys.AlertRegister, ParamNameFormat.DisplayLong);
            (_, m_m0WarnRegisterParam)    = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorWarnHistoryFlags0, ParamNameFormat.DisplayLong);
            (_, m_m1WarnRegisterParam)    = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorWarnHistoryFlags1, ParamNameFormat.DisplayLong);
            (_, m_m2WarnRegisterParam)    = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorWarnHistoryFlags2, ParamNameFormat.DisplayLong);
            (_, m_m3WarnRegisterParam)    = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorWarnHistoryFlags3, ParamNameFormat.DisplayLong);
            (_, m_m0ErrorRegisterParam)   = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorErrHistoryFlags0, ParamNameFormat.DisplayLong);
            (_, m_m1ErrorRegisterParam)   = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorErrHistoryFlags1, ParamNameFormat.DisplayLong);
            (_, m_m2ErrorRegisterParam)   = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorErrHistoryFlags2, ParamNameFormat.DisplayLong);
            (_, m_m3ErrorRegisterParam)   = parameterFactory.TryCreate(m_node, ParameterKeys.kMotorErrHistoryFlags3, ParamNameFormat.DisplayLong);
            // Alert first, then the four warning registers, then the four error registers;
            // UpdateDetailedExceptionsAlert walks them in this order and GetMotorErrorOffset maps
            // each back to its description offset.
            m_errorRegisters = new List<IParameterVM>() 
            {
                m_alertRegisterParam, m_m0WarnRegisterParam, m_m1WarnRegisterParam, m_m2WarnRegisterParam, m_m3WarnRegisterParam,
                                      m_m0ErrorRegisterParam, m_m1ErrorRegisterParam, m_m2ErrorRegisterParam, m_m3ErrorRegisterParam
            };

            // Fields used in figuring out the torque sat warning
            m_m0TorqueSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags0, "TorqueSat");
            // These fields live as long as the object and are disposed in Dispose, unlike the
            // fields from GetAllFields, which each update disposes right after use.
            m_m1TorqueSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags1, "TorqueSat");
            m_m2TorqueSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags2, "TorqueSat");
            m_m3TorqueSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags3, "TorqueSat");

            // Fields used in figuring out the voltage sat warning
            m_m0VoltageSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags0, "VoltageSat");
            m_m1VoltageSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags1, "VoltageSat");
            m_m2VoltageSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags2, "VoltageSat");
            m_m3VoltageSatWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags3, "VoltageSat");

            // Fields used in figuring out the overspeed warning
            m_m0OverSpeedWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags0, "Overspeed");
            m_m1OverSpeedWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags1, "Overspeed");
            m_m2OverSpeedWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags2, "Overspeed");
            m_m3OverSpeedWarnField = fieldFactory.Create(m_node, ParameterKeys.kMotorWarnHistoryFlags3, "Overspeed");

            // Registers and move acks share one handler, so any single change rebuilds the whole
            // text for all four motors.
            foreach (IParameterVM reg in m_errorRegisters)
            {
                reg.ValueChanged.AddHandler(AlertReg_ValueChanged);
            }
            foreach (IParameterVM reg in m_moveTypeAckList)
            {
                reg.ValueChanged.AddHandler(AlertReg_ValueChanged);
            }

            // Timers
            m_torqueSatTimer = new Timer() { Interval = 4000, AutoReset = false };
            // AutoReset false makes each timer one-shot; because every active update restarts it,
            // it fires 4000 ms after the last update that saw the condition, and only then hides
            // the indicator.
            m_torqueSatTimer.Elapsed += HideTorqueSat;
            m_voltageSatTimer = new Timer() { Interval = 4000, AutoReset = false };
            m_voltageSatTimer.Elapsed += HideVoltageSat;
            m_overSpeedTimer = new Timer() { Interval = 4000, AutoReset = false };
            m_overSpeedTimer.Elapsed += HideOverSpeed;

            // Create list of timers
            for(int i = 0; i < 272 + 4; i++) // 272 for the error registers + 4 for move type ack
            {
                // Each slot timer's expiry reruns the full update, which drops an exception whose
                // bit cleared while the timer ran. m_flip starts at 1 in every slot, so a register
                // bit already set at construction is not logged until it clears and rises again;
                // move-ack codes are 100 or more, so they differ from 1 and are logged at once.
                m_timers.Add(new Timer() { Interval = 4000, AutoReset = false });
                m_timers[i].Elapsed += this.AlertReg_ValueChanged;
                m_flip.Add(1);
            }
            // Initial pass so both strings, the indicators and ExceptionDetailsAvailable reflect
            // current values before any change arrives; it also assigns the two non-nullable
            // string fields.
            AlertReg_ValueChanged(this, EventArgs.Empty);
        }

        #region Serial Current
        // Torque Sat
        public bool TorqueSatVisible
        {
            // Stays true for 4 seconds after the last update that saw any motor saturated; only
            // HideTorqueSat clears it.
            get => m_torqueSatVisible;
            private set { SetProperty(ref m_torqueSatVisible, value); }
        }

        public bool TorqueSatActive
        {
            // True while any motor's TorqueSat bit was set at the latest update; unlike the
            // visible flag it drops at once.
            get => m_torqueSatActive;
            private set { SetProperty(ref m_torqueSatActive, value); }
        }

        public string TorqueSatText
        {
            // Starts as "Torque Sat", becomes "Trq Sat" or a motor list on update, and is blanked
            // when the hide timer fires.
            get => m_torqueSatText;
            private set { SetProperty(ref m_torqueSatText, value); }
        }

        /// <summary>
        /// Reads the four long-lived fields directly rather than the field handed to AddField, so
        /// repeated calls in one update give the same text.
        /// </summary>
        private void TorqueSat_ValueChanged()
        {
            TorqueSatActive = (m_m0TorqueSatWarnField.ValueBool || m_m1TorqueSatWarnField.ValueBool || m_m2TorqueSatWarnField.ValueBool || m_m3TorqueSatWarnField.ValueBool);

            if (TorqueSatActive)
            {
                TorqueSatText = "Trq Sat:";

                if (m_m0TorqueSatWarnField.ValueBool)
                {
                    TorqueSatText += " M0,";
                }

                if (m_m1TorqueSatWarnField.ValueBool)
                {
                    TorqueSatText += " M1,";
                }

                if (m_m2TorqueSatWarnField.ValueBool)
                {
                    TorqueSatText += " M2,";
                }

                if (m_m3TorqueSatWarnField.ValueBool)
                {
                    TorqueSatText += " M3,";
                }

                // Worked example: M0 and M2 set builds "Trq Sat: M0, M2," and trimming the
                // trailing comma leaves "Trq Sat: M0, M2".
                TorqueSatText = TorqueSatText.TrimEnd(',');

                TorqueSatVisible = true;
                // Stop then Start restarts the one-shot count from zero, so the 4-second hide
                // delay counts from this update.
                m_torqueSatTimer.Stop();
                m_torqueSatTimer.Start();
            }
            else
            {
                // Visibility is left alone here: the indicator keeps showing until the hide timer
                // fires, and if it already fired, the text returns to the base label while hidden.
                TorqueSatText = "Trq Sat";
            }
        }

        /// <summary>
        /// Runs on a timer thread 4 seconds after the last active update; a later active update
        /// shows the indicator again.
        /// </summary>
        private void HideTorqueSat(object sender, EventArgs args)
        {
            lock (m_lock)
            {
                // A restart during an update means the condition is still active.
                if (m_torqueSatTimer.Enabled)
                {
                    return;
                }
                //If the registers stop triggering it, the exception will turn off.
                TorqueSatVisible = false;
                TorqueSatText = "";
            }
        }

        // Volt Sat
        public bool VoltageSatVisible
        {
            get => m_voltageSatVisible;
            private set { SetProperty(ref m_voltageSatVisible, value); }
        }

        public bool VoltageSatActive
        {
            get => m_voltageSatActive;
            private set { SetProperty(ref m_voltageSatActive, value); }
        }

        public string VoltageSatText
        {
            get => m_voltageSatText;
            private set { SetProperty(ref m_voltageSatText, value); }
        }

        /// <summary>
        /// Same scheme as TorqueSat_ValueChanged for the VoltageSat bits, with its own 4-second
        /// hide timer.
        /// </summary>
        private void VoltageSat_ValueChanged()
        {
            VoltageSatActive = (m_m0VoltageSatWarnField.ValueBool || m_m1VoltageSatWarnField.ValueBool || m_m2VoltageSatWarnField.ValueBool || m_m3VoltageSatWarnField.ValueBool);

            if (VoltageSatActive)
            {
                VoltageSatText = "Volt Sat:";

                if (m_m0VoltageSatWarnField.ValueBool)
                {
                    VoltageSatText += " M0,";
                }

                if (m_m1VoltageSatWarnField.ValueBool)
                {
                    VoltageSatText += " M1,";
                }

                if (m_m2VoltageSatWarnField.ValueBool)
                {
                    VoltageSatText += " M2,";
                }

                if (m_m3VoltageSatWarnField.ValueBool)
                {
                    VoltageSatText += " M3,";
                }

                VoltageSatText = VoltageSatText.TrimEnd(',');

                VoltageSatVisible = true;
                m_voltageSatTimer.Stop();
                m_voltageSatTimer.Start();
            }
            else
            {
                VoltageSatText = "Volt Sat";
            }
        }

        /// <summary>
        /// Elapsed handler of m_voltageSatTimer; it only hides, and the next active update restores
        /// text and visibility.
        /// </summary>
        private void HideVoltageSat(object sender, EventArgs args)
        {
            lock (m_lock)
            {
                // A restart during an update means the condition is still active.
                if (m_voltageSatTimer.Enabled)
                {
                    return;
                }
                //If the registers stop triggering it, the exception will turn off.
                VoltageSatVisible = false;
                VoltageSatText = "";
            }
        }

        // Overspeed
        public bool OverSpeedVisible
        {
            get => m_overSpeedVisible;
            private set { SetProperty(ref m_overSpeedVisible, value); }
        }

        public bool OverSpeedActive
        {
            get => m_overSpeedActive;
            private set { SetProperty(ref m_overSpeedActive, value); }
        }

        public string OverSpeedText
        {
            get => m_overSpeedText;
            private set { SetProperty(ref m_overSpeedText, value); }
        }

        /// <summary>
        /// Same scheme as TorqueSat_ValueChanged for the Overspeed bits, with its own 4-second hide
        /// timer.
        /// </summary>
        private void OverSpeedWarn_ValueChanged()
        {
            OverSpeedActive = (m_m0OverSpeedWarnField.ValueBool || m_m1OverSpeedWarnField.ValueBool || m_m2OverSpeedWarnField.ValueBool || m_m3OverSpeedWarnField.ValueBool);

            if (OverSpeedActive)
            {
                OverSpeedText = "Over Spd:";

                if (m_m0OverSpeedWarnField.ValueBool)
                {
                    OverSpeedText += " M0,";
                }

                if (m_m1OverSpeedWarnField.ValueBool)
                {
                    OverSpeedText += " M1,";
                }

                if (m_m2OverSpeedWarnField.ValueBool)
                {
                    OverSpeedText += " M2,";
                }

                if (m_m3OverSpeedWarnField.ValueBool)
                {
                    OverSpeedText += " M3,";
                }

                OverSpeedText = OverSpeedText.TrimEnd(',');

                OverSpeedVisible = true;
                m_overSpeedTimer.Stop();
                m_overSpeedTimer.Start();
            }
            else
            {
                OverSpeedText = "Over Spd";
            }
        }

        /// <summary>
        /// Elapsed handler of m_overSpeedTimer; it only hides, and the next active update restores
        /// text and visibility.
        /// </summary>
        private void HideOverSpeed(object sender, EventArgs args)
        {
            lock (m_lock)
            {
                // A restart during an update means the condition is still active.
                if (m_overSpeedTimer.Enabled)
                {
                    return;
                }
                //If the registers stop triggering it, the exception will turn off.
                OverSpeedVisible = false;
                OverSpeedText = "";
            }
        }
        
        // For exceptions between all 4 motors
        public string ShortExceptionsCurrent
        {
            // Comma-separated one-line list; an empty string when nothing is active or held by a
            // slot timer.
            get => m_shortExceptionsValue;
            [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_shortExceptionsValue))]
            private set { SetProperty(ref m_shortExceptionsValue, value); }
        }

        public string FullExceptionsCurrent
        {
            // Newline-separated entries such as "M1: [Warning] [3] " followed by the description;
            // never empty after an update, because an empty result is replaced by a placeholder.
            get => m_fullExceptionsValue;
            [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_fullExceptionsValue))]
            private set { SetProperty(ref m_fullExceptionsValue, value); }
        }

        /// <summary>
        /// Shared by parameter changes and slot-timer expiries, so it can run on a timer thread
        /// while another call is in progress, which is why the text rebuild takes m_lock.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_shortExceptionsValue))]
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_fullExceptionsValue))]
        private void AlertReg_ValueChanged(object sender, EventArgs args)
        {
            UpdateExceptionsCurrent();
            UpdateDetailedExceptionsAlert();
        }

        /// <summary>
        /// Output order is fixed: warnings M0 to M3, errors M0 to M3, the alert register, then move
        /// acks. Each register passes its description offset (16 warning, 48 error, 0 alert) and
        /// its timer block start (0, 32, 64, 96 for warnings, 128 to 224 for errors, 256 for
        /// alert); a field's slot is its least significant bit plus that block start.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_shortExceptionsValue))]
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_fullExceptionsValue))]
        private void UpdateExceptionsCurrent()
        {
            lock (m_lock)  // Stop it from doing further work until finished if there are other threads requesting an update
            {
                // Built fresh on each call; AddField and MoveAckAdd append to these lists and hand
                // the same lists back.
                IList<string> shortErrorList = new List<string>();
                IList<string> fullErrorList = new List<string>();

                // Warning and error registers
                foreach (IFieldVM field in m_m0WarnRegisterParam.GetAllFields())
                {
                    // CheckField drops set bits that have no description. Cleared bits still reach
                    // AddField, so their flip state resets and a held entry can stay listed. Each
                    // field is disposed once handled.
                    if (CheckField(field, 16))
                    { (shortErrorList, fullErrorList) = AddField(field, "M0: ", 16, 0, shortErrorList, fullErrorList, false); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m1WarnRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 16))
                    { (shortErrorList, fullErrorList) = AddField(field, "M1: ", 16, 32, shortErrorList, fullErrorList, false); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m2WarnRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 16))
                    { (shortErrorList, fullErrorList) = AddField(field, "M2: ", 16, 64, shortErrorList, fullErrorList, false); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m3WarnRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 16))
                    { (shortErrorList, fullErrorList) = AddField(field, "M3: ", 16, 96, shortErrorList, fullErrorList, false); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m0ErrorRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 48))
                    { (shortErrorList, fullErrorList) = AddField(field, "M0: ", 48, 128, shortErrorList, fullErrorList, true); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m1ErrorRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 48))
                    { (shortErrorList, fullErrorList) = AddField(field, "M1: ", 48, 160, shortErrorList, fullErrorList, true); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m2ErrorRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 48))
                    { (shortErrorList, fullErrorList) = AddField(field, "M2: ", 48, 192, shortErrorList, fullErrorList, true); }
                    field.Dispose();
                }
                foreach (IFieldVM field in m_m3ErrorRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 48))
                    { (shortErrorList, fullErrorList) = AddField(field, "M3: ", 48, 224, shortErrorList, fullErrorList, true); }
                    field.Dispose();
                }

                // Alert register - global
                foreach (IFieldVM field in m_alertRegisterParam.GetAllFields())
                {
                    if (CheckField(field, 0))
                    { (shortErrorList, fullErrorList) = AddField(field, "", 0, 256, shortErrorList, fullErrorList, false); }
                    field.Dispose();
                }

                // Move Type Acks
                (shortErrorList, fullErrorList) = MoveAckAdd(shortErrorList, fullErrorList);

                // Shortened exceptions
                ShortExceptionsCurrent = string.Join(", ", shortErrorList);

                // Detailed exceptions
                FullExceptionsCurrent = string.Join("\n", fullErrorList);
                // Only the detailed text gets a placeholder; the short text stays empty.
                if (FullExceptionsCurrent == "")
                {
                    FullExceptionsCurrent = "<No exception conditions present>";
                }
            }
        }

        /// <summary>
        /// Returns false only for a set bit whose ErrorObject, built from the bit plus shift, has
        /// an empty full description. Saturation and overspeed labels, matched ignoring case,
        /// always pass so AddField can refresh their indicators.
        /// </summary>
        private bool CheckField(IFieldVM field, int shift)
        {
            lock (m_innerLock)  // Stop it from doing further work until finished if there are other threads requesting an update
            {
                int leastSigBit = field.LeastSignificantBit;
                string label = field.Label;

                // Torque sat and voltage sat and overspeed use the registers and are not true exceptions
                if (label.Equals("TorqueSat", StringComparison.OrdinalIgnoreCase) || label.Equals("VoltageSat", StringComparison.OrdinalIgnoreCase) || label.Equals("Overspeed", StringComparison.OrdinalIgnoreCase))
                {
                    // Do it anyway
                }
                else if (field.ValueBool && new ErrorObject(m_node, leastSigBit + shift).FullDescription.Length == 0)
                {
                    // A set bit without text is left out entirely, so its slot's flip and timer
                    // are not touched.
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The slot index is leastSigBit + timerShift and the ErrorObject index is leastSigBit +
        /// shift; for example, bit 3 of M1's warning register uses description index 19 and slot
        /// 35. When the bit is set, the entry is added, logged only if the slot's flip was 0, the
        /// flip is set to 1, and the slot timer restarts. When it is cleared, the flip resets to 0,
        /// and the entry is still added while the timer runs.
        /// </summary>
        private (IList<string>, IList<string>) AddField(IFieldVM field, string motor, int shift, int timerShift, IList<string> shortErrorList, IList<string> fullErrorList, bool isErr)
        {
            lock (m_innerLock)  // Stop it from doing further work until finished if there are other threads requesting an update
            {
                string warnOrShutDown = "Warning";
                // isErr is true only for the error registers; it picks "Shutdown" over "Warning"
                // and is passed on to the logger.
                if (isErr)
                {
                    warnOrShutDown = "Shutdown";
                }

                int leastSigBit = field.LeastSignificantBit;
                string label = field.Label;

                // This is for torque sat, voltage sat, and overspeed. We're using the warning registers to determine if the exception is occurring
                if (label == "TorqueSat")
                {
                    // When a warning register yields one of these labels, the matching indicator
                    // is recomputed from all four motors, whether or not this bit is set.
                    TorqueSat_ValueChanged();
                }
                else if (label == "VoltageSat")
                {
                    VoltageSat_ValueChanged();
                }
                else if (label == "Overspeed")
                {
                    OverSpeedWarn_ValueChanged();
                }

                if (field.ValueBool)
                {
                    ErrorObject err = new ErrorObject(m_node, leastSigBit + shift);
                    shortErrorList.Add(motor + err.ShortDescription);
                    // Full entry format: motor prefix, [Warning] or [Shutdown], the bit number
                    // within the register, then the description.
                    fullErrorList.Add(motor + "[" + warnOrShutDown + "] [" + leastSigBit.ToString() + "] " + err.FullDescription);

                    // Only log the message if it's not flipping on and off
                    if (m_flip[leastSigBit + timerShift] == 0 && label != "TorqueSat" && label != "VoltageSat" && label != "Overspeed")
                    {
                        // Logged once per rising edge: the flip must be 0, which happens only
                        // after an update that saw this bit clear. Saturation and overspeed bits
                        // are listed but never logged.
                        MessageWindowLogger.LogMessage(motor + "[" + warnOrShutDown + "] [" + leastSigBit.ToString() + "] " + err.FullDescription, m_node, isErr);
                    }

                    // The slot timer expires 4 seconds after the last update that saw the bit set;
                    // if the bit is still set then, the rebuild restarts the timer.
                    m_flip[leastSigBit + timerShift] = 1;
                    m_timers[leastSigBit + timerShift].Stop();
                    m_timers[leastSigBit + timerShift].Start();
                }
                else
                {
                    // If the error/warning just went off, display it on the short list.
                    m_flip[leastSigBit + timerShift] = 0;
                    // Enabled stays true for a one-shot timer until it elapses, so the entry stays
                    // listed for up to 4 seconds after the bit cleared; the expiry reruns the
                    // update, which then leaves it out.
                    if (m_timers[leastSigBit + timerShift].Enabled)
                    {
                        ErrorObject err = new ErrorObject(m_node, leastSigBit + shift);
                        shortErrorList.Add(motor + err.ShortDescription);
                        fullErrorList.Add(motor + "[" + warnOrShutDown + "] [" + leastSigBit.ToString() + "] " + err.FullDescription);
                    }
                }

                return new(shortErrorList, fullErrorList);
            }
        }

        /// <summary>
        /// For move-ack slots, m_flip stores the last code seen rather than 0 or 1. A value parsing
        /// to 100 through 255 is listed, logged only when it differs from the stored code, stored,
        /// and its timer restarted. Otherwise the stored code stays listed while the timer runs;
        /// after expiry it is replaced by the current value, or 0 if parsing failed. Example: M2
        /// reads 103, slot 274 stores 103 and "Motor is disabled" is logged; after it reads 0 and
        /// the timer expires, slot 274 holds 0.
        /// </summary>
        private (IList<string>, IList<string>) MoveAckAdd(IList<string> shortErrorList, IList<string> fullErrorList)
        {
            lock (m_innerLock)  // Stop it from doing further work until finished if there are other threads requesting an update
            {
                         // Timers start at the next value after error registers. Warn M0-3, then error M0-3
                int shift = 272;
                // Follows list order, so the first parameter is M0 and uses slot 272.
                int motorId = 0;

                foreach(IParameterVM reg in m_moveTypeAckList)
                {
                    int retVal = 0;
                    // A non-numeric value fails TryParse, which leaves retVal at 0 and takes the
                    // else branch.
                    if (int.TryParse(reg.Value, out retVal) && retVal >= 100 && retVal <= 255)
                    {
                        string desc = "Move type ack error";
                        if (m_moveErrorDescriptions.ContainsKey(retVal))
                        {
                            desc = m_moveErrorDescriptions[retVal];
                        }

                        shortErrorList.Add("M" + motorId.ToString() + ": " + desc);
                        fullErrorList.Add("M" + motorId.ToString() + ": [Move Type Error] [" + retVal.ToString() + "] " + desc);


                        // A code that stays the same across updates is logged only once, because
                        // the stored code changes only when a different code arrives or the hold
                        // timer has expired.
                        if (retVal != m_flip[motorId + shift])
                        {
                            MessageWindowLogger.LogMessage("M" + motorId.ToString() + ": [Move Type Error] [" + retVal.ToString() + "] " + desc, m_node, false);
                        }

                        m_flip[motorId + shift] = retVal;
                        m_timers[motorId + shift].Stop();
                        m_timers[motorId + shift].Start();
                    }
                    else
                    {
                        string desc = "Move type ack error";
                        // The description comes from the stored code, since the current value is
                        // no longer an error.
                        if (m_moveErrorDescriptions.ContainsKey(m_flip[motorId + shift]))
                        {
                            desc = m_moveErrorDescriptions[m_flip[motorId + shift]];
                        }

                        if (m_timers[motorId + shift].Enabled)
                        {
                            shortErrorList.Add("M" + motorId.ToString() + ": " + desc);
                            fullErrorList.Add("M" + motorId.ToString() + ": [Move Type Error] [" + m_flip[motorId + shift].ToString() + "] " + desc);
                        }
                        else
                        {
                            m_flip[motorId + shift] = retVal;
                        }
                    }
                    motorId++;
                }

                return new(shortErrorList, fullErrorList);
            }
        }

        /// <summary>
        /// Set only by UpdateDetailedExceptionsAlert, which raises the change notice itself because
        /// an auto-property setter does not.
        /// </summary>
        public bool ExceptionDetailsAvailable { get; private set; }

        /// <summary>
        /// True at the first set bit that has a description, checking the nine registers in list
        /// order; otherwise true for any move-ack value parsing to 100 or more; otherwise false. It
        /// ignores the 4-second hold, so it turns false as soon as the bits clear. The change
        /// notice is raised on every call, even when the value is unchanged.
        /// </summary>
        private void UpdateDetailedExceptionsAlert()
        {
            bool found = false;
            foreach (IParameterVM reg in m_errorRegisters)
            {
                foreach (IFieldVM field in reg.GetAllFields())
                {
                    // Uses the same offsets as UpdateExceptionsCurrent, so a bit maps to the same
                    // description; for example, bit 2 of any error register gives index 50.
                    ErrorObject err = new ErrorObject(m_node, field.LeastSignificantBit + GetMotorErrorOffset(reg));

                    if (field.ValueBool && err.FullDescription.Length != 0)
                    {
                        // There is some exception occurring
                        found = true;
                    }
                    field.Dispose();
                }
            }
            if (found)
            {
                ExceptionDetailsAvailable = true;  // tell the viewer to turn into a button with a popup
                OnPropertyChanged(nameof(ExceptionDetailsAvailable));
                return;
            }

            // check error and warning register ones, then check the move type acks
            foreach (IParameterVM reg in m_moveTypeAckList)
            {
                int retVal = 0;
                if (int.TryParse(reg.Value, out retVal) && retVal >= 100)
                {
                    ExceptionDetailsAvailable = true;  // tell the viewer to turn into a button with a popup
                    OnPropertyChanged(nameof(ExceptionDetailsAvailable));
                    return;
                }
            }

            ExceptionDetailsAvailable = false;
            OnPropertyChanged(nameof(ExceptionDetailsAvailable));
        }

        /// <summary>
        /// Compares by Equals against the stored registers: 16 for any warning register, 48 for any
        /// error register, and 0 for the alert register or anything else, so all motors share one
        /// offset per register kind.
        /// </summary>
        private int GetMotorErrorOffset(IParameterVM theParam)
        {
            if (theParam.Equals(m_m0WarnRegisterParam))
            {
                return 16;
            }
            else if (theParam.Equals(m_m1WarnRegisterParam))
            {
                return 16;
            }
            else if (theParam.Equals(m_m2WarnRegisterParam))
            {
                return 16;
            }
            else if (theParam.Equals(m_m3WarnRegisterParam))
            {
                return 16;
            }
            else if (theParam.Equals(m_m0ErrorRegisterParam))
            {
                return 48;
            }
            else if (theParam.Equals(m_m1ErrorRegisterParam))
            {
                return 48;
            }
            else if (theParam.Equals(m_m2ErrorRegisterParam))
            {
                return 48;
            }
            else if (theParam.Equals(m_m3ErrorRegisterParam))
            {
                return 48;
            }
            else
            {
                return 0;
            }
        }
        #endregion Serial Current

        #region Data Members

        // Torque Sat
        private readonly Timer? m_torqueSatTimer;
        private readonly IFieldVM m_m0TorqueSatWarnField;
        private readonly IFieldVM m_m1TorqueSatWarnField;
        private readonly IFieldVM m_m2TorqueSatWarnField;
        private readonly IFieldVM m_m3TorqueSatWarnField;
        private bool m_torqueSatVisible = false;
        private bool m_torqueSatActive = false;
        /// <summary>
        /// Initial text until TorqueSat_ValueChanged or HideTorqueSat first sets it.
        /// </summary>
        private string m_torqueSatText = "Torque Sat";

        // Volt Sat
        private readonly Timer? m_voltageSatTimer;
        private readonly IFieldVM m_m0VoltageSatWarnField;
        private readonly IFieldVM m_m1VoltageSatWarnField;
        private readonly IFieldVM m_m2VoltageSatWarnField;
        private readonly IFieldVM m_m3VoltageSatWarnField;
        private bool m_voltageSatVisible = false;
        private bool m_voltageSatActive = false;
        private string m_voltageSatText = "Volt Sat";

        // Overspeed 
        private readonly Timer? m_overSpeedTimer;
        private readonly IFieldVM m_m0OverSpeedWarnField;
        private readonly IFieldVM m_m1OverSpeedWarnField;
        private readonly IFieldVM m_m2OverSpeedWarnField;
        private readonly IFieldVM m_m3OverSpeedWarnField;
        private bool m_overSpeedVisible = false;
        private bool m_overSpeedActive = false;
        private string m_overSpeedText = "Over Speed";

        // Alert Register
        private readonly IParameterVM m_alertRegisterParam;
        /// <summary>
        /// One entry per slot, 276 in total with the move acks; filled only in the constructor and
        /// indexed directly by slot.
        /// </summary>
        private readonly IList<Timer?> m_timers = new List<Timer?>();          // 272 for all warn and alert registers
        /// <summary>
        /// Per slot: 0 or 1 for register bits, or the last seen code for the move-ack slots 272 to
        /// 275.
        /// </summary>
        private readonly IList<int> m_flip = new List<int>();                  // Flip states
        private const UInt16 OFFSET_MOTOR_WARN = 16;   // Each register is 16-bits long
        private const UInt16 OFFSET_MOTOR_ERROR = 48;  // 16 x 3, the warning register is offset by 1 motor
        private readonly IList<IParameterVM> m_moveTypeAckList;

        private readonly IParameterVM m_m0MoveTypeAck;
        private readonly IParameterVM m_m1MoveTypeAck;
        private readonly IParameterVM m_m2MoveTypeAck;
        private readonly IParameterVM m_m3MoveTypeAck;

        private readonly IList<IParameterVM> m_errorRegisters;
        private readonly IParameterVM m_m0WarnRegisterParam;
        private readonly IParameterVM m_m1WarnRegisterParam;
        private readonly IParameterVM m_m2WarnRegisterParam;
        private readonly IParameterVM m_m3WarnRegisterParam;
        private readonly IParameterVM m_m0ErrorRegisterParam;
        private readonly IParameterVM m_m1ErrorRegisterParam;
        private readonly IParameterVM m_m2ErrorRegisterParam;
        private readonly IParameterVM m_m3ErrorRegisterParam;

        // This is a list of all exceptions on Serial Current
        private string m_shortExceptionsValue;
        /// <summary>
        /// Both strings are assigned by the initial update in the constructor.
        /// </summary>
        private string m_fullExceptionsValue;
        #endregion Data Members

        #region Dispose logic
        // To detect redundant disposal calls
        private bool m_disposed = false;

        /// <summary>
        /// m_disposed makes repeat calls do nothing. Each timer is unhooked and disposed; then the
        /// parameters lose the shared handler, so later value changes no longer reach this object;
        /// then the long-lived indicator fields are disposed. With disposing false, only the flag
        /// is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Remove event handlers
                    m_torqueSatTimer.Elapsed -= this.HideTorqueSat;
                    m_torqueSatTimer.Dispose();
                    m_voltageSatTimer.Elapsed -= this.HideVoltageSat;
                    m_voltageSatTimer.Dispose();
                    m_overSpeedTimer.Elapsed -= this.HideOverSpeed;
                    m_overSpeedTimer.Dispose();
                    // Same 276 slots the constructor created.
                    for (int i = 0; i < 272 + 4; i++)
                    {
                        m_timers[i].Elapsed -= AlertReg_ValueChanged;
                        m_timers[i].Dispose();
                    }
                    m_timers.Clear();

                    foreach(IParameterVM param in m_moveTypeAckList)
                    {
                        param.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
                        param.Dispose();
                    }
                    m_moveTypeAckList.Clear();

                    foreach (IParameterVM reg in m_errorRegisters)
                    {
                        reg.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
                        reg.Dispose();
                    }
                    m_errorRegisters.Clear();

                    m_m0TorqueSatWarnField.Dispose();
                    m_m1TorqueSatWarnField.Dispose();
                    m_m2TorqueSatWarnField.Dispose();
                    m_m3TorqueSatWarnField.Dispose();

                    m_m0VoltageSatWarnField.Dispose();
                    m_m1VoltageSatWarnField.Dispose();
                    m_m2VoltageSatWarnField.Dispose();
                    m_m3VoltageSatWarnField.Dispose();

                    m_m0OverSpeedWarnField.Dispose();
                    m_m1OverSpeedWarnField.Dispose();
                    m_m2OverSpeedWarnField.Dispose();
                    m_m3OverSpeedWarnField.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Public dispose entry; SuppressFinalize skips finalization for this instance once
        /// resources are released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Dispose logic
    }
}
