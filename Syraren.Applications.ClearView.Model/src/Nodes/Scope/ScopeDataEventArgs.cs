/*
 * Event data handing a scope display its line settings, vertical range and cursor settings, with
 * each property fixed after construction.
 */
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using Syraren.Controls.Scope;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
    public class ScopeDataEventArgs : EventArgs
    {
        public ScopeDataEventArgs(IList<LineSettings> lines, IRange verticalScale, IList<CursorSettings>? cursors = null)
        {
            Lines = lines;
            VerticalScale = verticalScale;
            // A null cursor list becomes an empty list, so Cursors is never null.
            Cursors = cursors ?? new List<CursorSettings>();
        }

        public IList<LineSettings> Lines { get; }
        public IRange VerticalScale { get; }
        public IList<CursorSettings> Cursors { get; }
    }
}
