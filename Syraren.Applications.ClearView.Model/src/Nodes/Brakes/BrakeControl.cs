/*
 * Wraps an sFndCLIWrapper brake control behind IBrakeControl. Every read and write depends on an
 * availability flag that is fixed at construction. SetControlState skips settings that are already
 * in place and raises BrakeControlChanged only after an actual write. Dispose tears down that
 * event.
 */
using System;
using sFndCLIWrapper;
using Syraren.Utilities.WeakEvents;
using static sFndCLIWrapper.cliIBrakeControl;

namespace Syraren.Applications.ClearView.Model.Nodes.Brakes
{
    /// <summary>
    /// Definition of a brake control object.
    /// </summary>
    internal class BrakeControl : IBrakeControl
    {
        #region Members
        /// <summary>
        /// This is the wrapper object that holds the actual brake settings. This class reads and
        /// writes through it but never disposes it.
        /// </summary>
        private readonly cliIBrakeControl m_brakeControl;
        /// <summary>
        /// Raised only from SetControlState, after a write has actually been made.
        /// </summary>
        private readonly WeakEvent<EventArgs> m_brakeControlChanged = new WeakEvent<EventArgs>();
        #endregion

        #region Ctor
        /// <summary>
        /// Instantiates an instance of this class.
        /// </summary>
        /// <param name="brakeControl"></param>
        /// <param name="networkSource"></param>
        /// <param name="hwPlatform"></param>
        public BrakeControl(cliIBrakeControl brakeControl, cliNodeNetSource networkSource, cliMNOptionReg._hwPlatforms hwPlatform)
        {
            m_brakeControl = brakeControl;
            // Availability is worked out once, and only a local network source on a platform other
            // than MN_STD_EC gives true. Later changes to either value are never seen by this
            // instance.
            Available = networkSource == cliNodeNetSource.LocalSource && hwPlatform != cliMNOptionReg._hwPlatforms.HW_ETHERCAT;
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
        public bool Available { get; }

        public _BrakeControls? GetControlState(BrakeNumber brakeNum)
        {
            // An unavailable brake gives null instead of a setting. Otherwise the brake number is
            // cast to the uint index that the wrapper takes.
            return !Available ? null : (_BrakeControls?)m_brakeControl.BrakeSetting((uint)brakeNum);
        }

        public void SetControlState(BrakeNumber brakeNum, _BrakeControls brakeControl)
        {
            if (!Available)
                return;

            // The setting is compared first, so an unchanged setting causes neither a write to the
            // wrapper nor a change event.
            if (GetControlState(brakeNum) != brakeControl)
            {
                m_brakeControl.BrakeSetting((uint)brakeNum, brakeControl);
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
                    m_brakeControlChanged.Dispose();
                }

                // This flag is set even when disposing is false, so any later call skips the
                // cleanup above.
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
