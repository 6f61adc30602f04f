/*
 * Reads and sets the state of one holding brake through the shared brake control, using the
 * point's name as the brake number. Value is the brake state enum as a uint, and writes outside
 * the supported list are dropped without error. Once the point is disposed, or when it is
 * unavailable, reads report released and writes do nothing. A change event is raised only after a
 * write that actually changes the state.
 */
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Class interface to manage brake functionality
    /// </summary>
    internal class BrakeIoPoint : IoPointBase
    {
        private readonly cliIBrakeControl m_brakeControl;
        private readonly bool m_available;
        private readonly uint m_brakeNum;
        private readonly IReadOnlyList<cliIBrakeControl._BrakeControls> m_supportedControls;

        /// <summary>
        /// Constructor for the brake interface
        /// </summary>
        public BrakeIoPoint(cliIBrakeControl brakeControl, bool available, IoPointName brakeNum, IReadOnlyList<cliIBrakeControl._BrakeControls> supportedControls)
            : base(brakeNum)
        {
            m_brakeControl = brakeControl;
            m_available = available;
            // The IoPointName value is used directly as the brake index, so Brake0 and Brake1 must
            // keep the numbers the brake control expects.
            m_brakeNum = (uint)brakeNum;
            Config = IoPointConfig.Brake;

            m_supportedControls = supportedControls;
            m_isBrake = true;
        }

        public override uint Value
        {
            // Allow for int setting
            get => (uint)GetControlState();
            set
            {
                // Unsupported values are ignored silently, leaving the brake as it was.
                if (IsControlSupported(value))
                {
                    SetControlState((cliIBrakeControl._BrakeControls)value);
                }
            }
        }

        public cliIBrakeControl._BrakeControls GetControlState()
        {
            if (!m_disposed && m_available)
            {
                return m_brakeControl.BrakeSetting(m_brakeNum);
            }
            else
            {
                // Unavailable or disposed brakes read as released.
                return cliIBrakeControl._BrakeControls.BRAKE_ALLOW_MOTION;
            }
        }

        public void SetControlState(cliIBrakeControl._BrakeControls brakeControlVal)
        {
            // Reads the current state first, so sending the setting the brake already has causes
            // no device write and no event.
            if (!m_disposed && m_available && (GetControlState() != brakeControlVal))
            {
                m_brakeControl.BrakeSetting(m_brakeNum, brakeControlVal);

                // Raised after the device call with the new state and 0 as the second argument.
                m_valueChanged.Invoke(this, new ValueChangedEventArgs<uint>((uint)brakeControlVal, 0));
            }
        }

        public bool IsControlSupported(uint control)
        {
            foreach (var _control in m_supportedControls)
            {
                // Compares the enum's numeric value, matching the raw uint that Value receives.
                if ((uint)_control == control)
                {
                    return true;
                }
            }

            return false;
        }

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
