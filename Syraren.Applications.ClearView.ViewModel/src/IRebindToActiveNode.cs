using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel;

/// <summary>
/// A type that uses Active Node Binding on parameters calls that in 
/// OnDataContextChanged on Page and AccordionExpander.
/// </summary>
internal interface IRebindToActiveNode : IDisposable
{
    /// <summary>
    /// A list of node IDs that the object implementing
    /// uses to bind parameters to.  This list should be a
    /// constant, private parameter to the rebind-implementing object.
    /// </summary>
    IReadOnlyCollection<cliNodeIds> AllowedNodes { get; }
}
