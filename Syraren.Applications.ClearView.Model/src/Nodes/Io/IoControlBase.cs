/*
 * Holds a control's I/O points keyed by pin name, plus a weak event that derived controls raise
 * when anything affecting their points changes. Derived constructors fill m_ioPoints. Callers look
 * points up by name or take a snapshot list. Disposal tears down the event and every point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Base class for IO control, currently storing and providing access
    /// to all objects implementing IIO, as well as firing a weak event
    /// when a point's config is changed.
    /// </summary>
    public class IoControlBase : IIoControl
    {
        protected WeakEvent<EventArgs> m_ioControlChanged = new WeakEvent<EventArgs>();
        public IWeakEvent<EventArgs> IoControlChanged => m_ioControlChanged;

        protected bool m_disposed;

        protected Dictionary<IoPointName, IIoPoint> m_ioPoints = new Dictionary<IoPointName, IIoPoint>();

        /// <summary>
        /// Shared handler for any source: the incoming sender and args are dropped, and this
        /// control is reported with empty args.
        /// </summary>
        protected void IoPoint_Changed(object sender, EventArgs args)
        {
            m_ioControlChanged.Invoke(this, EventArgs.Empty);
        }

        public virtual bool Available { get; protected set; }

        /// <summary>
        /// True for a control with no points, since the loop then finds no read-only point;
        /// otherwise it stops at the first point without value write access.
        /// </summary>
        public bool AllPointsWriteable
        {
            get
            {
                foreach (var point in m_ioPoints.Values)
                {
                    if (!point.ValueWriteAccess)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets an ioPoint based on its enum.
        /// </summary>
        /// <param name="name">The name of the IoPoint being returned.</param>
        /// <param name="ioPoint">The retrieved IoPoint, if found.</param>
        /// <returns>True if the expected pin is available at this node.</returns>
        public bool TryGetIoPoint(IoPointName name, [NotNullWhen(true)] out IIoPoint? ioPoint)
        {
            return m_ioPoints.TryGetValue(name, out ioPoint);
        }

        /// <summary>
        /// Returns a list of all IO pins at this node.
        /// </summary>
        public IList<IIoPoint> GetAllIoPoints()
        {
            // Returns a new list, so callers may keep or iterate it while the dictionary changes.
            return m_ioPoints.Values.ToList();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_ioControlChanged.Dispose();
                    // Iterates the snapshot list, so disposing points cannot disturb the
                    // dictionary before it is cleared.
                    foreach (var point in GetAllIoPoints())
                    {
                        point.Dispose();
                    }
                    m_ioPoints.Clear();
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
