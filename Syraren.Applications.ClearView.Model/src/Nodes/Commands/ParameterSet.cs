/*
 * Turns a single write of a fixed number into a command, aimed at either a numeric parameter or a
 * bit-field parameter. The target and the value are fixed when the object is built. The
 * constructor subscribes to the target's write-access changes, and optionally to a node access
 * level, and each of those events is re-raised as CanExecuteChanged so listeners can query
 * CanExecute again. Execute checks CanExecute again, sends the value to the target, then raises
 * Executed. Dispose detaches the target handler and marks the command unusable.
 */
using System;
using System.Text;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class ParameterSet : INodeCommand
    {
        /// <summary>
        /// Null when a two-argument constructor was used; CanExecute then gates on the target's
        /// write access alone.
        /// </summary>
        private readonly INodeAccessLevel m_access;
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        private bool m_disposed;
        /// <summary>
        /// Sent on every Execute; for a bit field it is first truncated to a whole number.
        /// </summary>
        private readonly double m_value;
        /// <summary>
        /// Minimum level compared against m_access.Current; it is consulted only when an access
        /// object was supplied.
        /// </summary>
        private readonly sFnd.cliNodeAccessLevel m_requiredAccess = sFnd.cliNodeAccessLevel.FULL;

        internal ParameterSet(IParameter<double> parameter, double value)
        {
            Parameter = parameter;
            Parameter.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
            m_value = value;
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so the write-access handler is attached
        /// before the access-level handler; both route to the same method.
        /// </summary>
        internal ParameterSet(IParameter<double> parameter, double value, INodeAccessLevel access, sFnd.cliNodeAccessLevel requiredAccess)
            : this(parameter, value)
        {
            m_requiredAccess = requiredAccess;
            m_access = access;
            m_access.AccessLevelChanged.AddHandler(ParamField_WriteAccessChanged);
        }

        internal ParameterSet(IBitFieldParam bitfield, double value)
        {
            BitField = bitfield;
            BitField.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
            m_value = value;
        }

        internal ParameterSet(IBitFieldParam bitfield, double value, INodeAccessLevel access, sFnd.cliNodeAccessLevel requiredAccess)
            : this(bitfield, value)
        {
            m_requiredAccess = requiredAccess;
            m_access = access;
            m_access.AccessLevelChanged.AddHandler(ParamField_WriteAccessChanged);
        }

        public IParameter<double>? Parameter { get; }

        public IBitFieldParam? BitField { get; }

        public IWeakEvent<EventArgs> CanExecuteChanged
        {
            get { return m_canExecuteChanged; }
        }

        public IWeakEvent<EventArgs> Executing
        {
            // ReSharper disable once HeapView.PossibleBoxingAllocation
            get { throw new NotImplementedException(); }
        }

        public IWeakEvent<EventArgs> Executed
        {
            get { return m_executed; }
        }

        /// <summary>
        /// The constructors set exactly one of Parameter or BitField, and Parameter is tested
        /// first. The &gt;= comparison uses the access enum's underlying values, so a higher level
        /// must have a larger value to pass.
        /// </summary>
        public bool CanExecute()
        {
            if (Parameter is not null)
            {
                if (m_access is not null)
                {
                    return !m_disposed && Parameter.WriteAccess && m_access.Current >= m_requiredAccess;
                }
                else
                {
                    return !m_disposed && Parameter.WriteAccess;
                }
            }
            else if (BitField is not null)
            {
                if (m_access is not null)
                {
                    return !m_disposed && BitField.WriteAccess && m_access.Current >= m_requiredAccess;
                }
                else
                {
                    return !m_disposed && BitField.WriteAccess;
                }
            }
            else
            {
                return false;
            }
        }

        public void Execute()
        {
            if (!CanExecute())
            {
                HelperFunctions.RaiseCommandFailedError("ParameterSet command for " + Parameter?.Description + " cannot execute.");
                return;
            }

            if (Parameter is not null)
            {
                Parameter.ValueSetRequest(m_value);
            }
            else if (BitField is not null)
            {
                // The value is cast to long, which drops any fraction toward zero, and is then
                // turned into eight bytes in the machine's byte order; on a little-endian host 5.9
                // becomes 5 and then 05 00 00 00 00 00 00 00.
                BitField.ValueSetRequest(BitConverter.GetBytes((long)m_value));
            }
            // Raised after the request call returns, and never on the refused path above.
            OnExecuted();
        }

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared by the target's write-access event and the access-level event, since either
        /// change can flip the result of CanExecute.
        /// </summary>
        private void ParamField_WriteAccessChanged(object sender, EventArgs args)
        {
            OnCanExecuteChanged();
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The guard makes a second Dispose do nothing; afterwards m_disposed keeps CanExecute
            // false.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose state (managed) objects.
                    Parameter?.WriteAccessChanged.RemoveHandler(ParamField_WriteAccessChanged);
                    BitField?.WriteAccessChanged.RemoveHandler(ParamField_WriteAccessChanged);
                    m_access?.AccessLevelChanged.RemoveHandler(ParamField_WriteAccessChanged);
                    m_canExecuteChanged.Dispose();
                    m_executed.Dispose();
                }

                m_disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
