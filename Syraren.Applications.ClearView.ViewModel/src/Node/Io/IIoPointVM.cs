/*
 * Contract for one named I/O point's view model: its configuration, value, overload state,
 * optional supporting parameter and digital logic thresholds. Each writable item comes with its
 * own WriteAccess flag. Changes to config, value, overload and supporting-parameter presence are
 * announced through weak events.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.Io
{
    public interface IIoPointVM : IDisposable
    {
        IoPointName Name { get; }

        /// <summary>
        /// Reports, for each configuration passed in, whether this point supports it.
        /// </summary>
        bool SupportsConfig(IoPointConfig config);
        bool ConfigWriteAccess { get; }
        IoPointConfig Config { get; set; }
        IWeakEvent<ValueChangedEventArgs<IoPointConfig>> ConfigChanged { get; }

        bool ValueWriteAccess { get; }
        string Value { get; set; }
        bool OnOffValue { get; set; }
        /// <summary>
        /// ValueChanged carries uint values, while Value itself is read and written as a string.
        /// </summary>
        IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged { get; }

        bool Overloaded { get; }
        IWeakEvent<EventArgs> OverloadedChanged { get; }

        bool HasSupportingParam { get; }
        IWeakEvent<EventArgs> HasSupportingParamChanged { get; }
        bool SupportingParamWriteAccess { get; }
        string SupportingParam { get; set; }

        bool DigiLogLowThreshWriteAccess { get; }
        string DigiLogLowThresh { get; set; }
        bool DigiLogHighThreshWriteAccess { get; }
        string DigiLogHighThresh { get; set; }
    }
}
