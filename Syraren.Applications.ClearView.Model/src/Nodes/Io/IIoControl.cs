/*
 * Gives access to a node's I/O points by name or as a list, tells whether I/O is available and
 * whether every point is writeable, and raises IoControlChanged as a weak event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    public interface IIoControl : IDisposable
    {
        IWeakEvent<EventArgs> IoControlChanged { get; }

        /// <summary>
        /// Determines if IO Points can be set and may be used.
        /// </summary>
        bool Available { get; }
        
        /// <summary>
        /// Determines if all points have access to be written.
        /// </summary>
        bool AllPointsWriteable { get; }

        /// <summary>
        /// The out point is non-null whenever this returns true.
        /// </summary>
        bool TryGetIoPoint(IoPointName name, [NotNullWhen(true)]out IIoPoint ioPoint);

        IList<IIoPoint> GetAllIoPoints();
    }
}
