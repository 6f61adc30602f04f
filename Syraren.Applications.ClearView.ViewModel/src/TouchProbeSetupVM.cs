/*
 * Wraps a drive node's touch-probe settings as ten editable field view models, plus label tables
 * that a setup screen can show. The constructor that takes a node picks its lookup path by the
 * node's interface. An EtherCAT node's fields come from the touch probe function object at
 * subindex 0, and an IP-Native node's fields come from the TouchProbeFunction parameter. Any field
 * that is not found becomes an empty placeholder view model, so every binding has a target.
 * IP-Native nodes get placeholders for the whole second probe, and disposing the view model
 * disposes every field view model it created.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Owns the field view models it creates, so callers should dispose it when the screen no
    /// longer needs it.
    /// </summary>
    public class TouchProbeSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Set on the first pass through Dispose(bool), so later calls skip disposing the fields
        /// again.
        /// </summary>
        bool m_disposed;

        #region Constructor
        /// <summary>
        /// Create access class for the touch probe setup of the active node.
        /// </summary>
        public TouchProbeSetupVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode)
        { }
        #endregion

        #region Lockdown
        /// <summary>
        /// Display text for each of the six capture methods, built as a new dictionary for each
        /// instance and exposed read-only; a method not listed here has no label.
        /// </summary>
        public IReadOnlyDictionary<TouchProbeCaptureMethods, string> TouchProbeCaptureDictionary { get; } =
            new Dictionary<TouchProbeCaptureMethods, string>
            {
                { TouchProbeCaptureMethods.FirstPositiveEdgeTransition, "First Positive Edge Transition" },
                { TouchProbeCaptureMethods.FirstNegativeEdgeTransition, "First Negative Edge Transition" },
                { TouchProbeCaptureMethods.FirstEdgeTransition, "First Edge Transition" },
                { TouchProbeCaptureMethods.EveryPositiveEdgeTransition, "Every Positive Edge Transition" },
                { TouchProbeCaptureMethods.EveryNegativeEdgeTransition, "Every Negative Edge Transition" },
                { TouchProbeCaptureMethods.EveryEdgeTransition, "Every Edge Transition" },
            };

        /// <summary>
        /// Trigger-source labels for probe 1, keyed by a bool: false gives the probe's own input A
        /// and true gives the encoder index pulse.
        /// </summary>
        public IReadOnlyDictionary<bool, string> TouchProbe1TriggerDictionary { get; } =
            new Dictionary<bool, string>
            {
                { false, "Input A" },
                { true, "Encoder Index (Z-Pulse)" },
            };

        /// <summary>
        /// Same shape as the probe 1 table, but the non-index source is input B.
        /// </summary>
        public IReadOnlyDictionary<bool, string> TouchProbe2TriggerDictionary { get; } =
            new Dictionary<bool, string>
            {
                { false, "Input B" },
                { true, "Encoder Index (Z-Pulse)" },
            };
        #endregion

        #region Standard
        /// <summary>
        /// Create access class for the touch probe setup of the specified node.
        /// </summary>
        /// <param name="node">An EtherCAT or IP-Native node.</param>
        public TouchProbeSetupVM(INode node)
        {
            // The interface tests choose the path, and EtherCAT is checked first, so a node that
            // implements both interfaces takes this branch.
            if (node is IEcNode ecNode)
            {
                // Each setting is a named field inside the touch probe function object at subindex
                // 0u. When TryGetField fails, the property still gets a ParamEmptyVM carrying a
                // readable label, and the same pattern repeats for all ten settings.
                TouchProbe1Enabled = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP1 Enable", out var tp1Enabled)
                    ? FieldVMFactory.Instance.Create(tp1Enabled)
                    : new ParamEmptyVM("Touch Probe 1 Enable");
                TouchProbe1UseIndex = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP1 Use Index",out var tp1UseIndex) 
                    ? FieldVMFactory.Instance.Create(tp1UseIndex) 
                    : new ParamEmptyVM("Touch Probe 1 Use Index");
                TouchProbe1Continuous = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP1 Continuous",out var tp1Continuous) 
                    ? FieldVMFactory.Instance.Create(tp1Continuous) 
                    : new ParamEmptyVM("Touch Probe 1 Continuous");
                TouchProbe1PosEdgeEnabled = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP1 Enable Pos Edge",out var tp1PosEdgeEnabled) 
                    ? FieldVMFactory.Instance.Create(tp1PosEdgeEnabled) 
                    : new ParamEmptyVM("Touch Probe 1 Pos Edge");
                TouchProbe1NegEdgeEnabled = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP1 Enable Neg Edge",out var tp1NegEdgeEnabled) 
                    ? FieldVMFactory.Instance.Create(tp1NegEdgeEnabled) 
                    : new ParamEmptyVM("Touch Probe 1 Neg Edge");
                // Probe 2 reads the same object and subindex as probe 1; only the field names
                // differ, for example "TP2 Enable" instead of "TP1 Enable".
                TouchProbe2Enabled = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP2 Enable", out var tp2Enabled) 
                    ? FieldVMFactory.Instance.Create(tp2Enabled) 
                    : new ParamEmptyVM("Touch Probe 2 Enable");
                TouchProbe2UseIndex = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP2 Use Index",out var tp2UseIndex) 
                    ? FieldVMFactory.Instance.Create(tp2UseIndex) 
                    : new ParamEmptyVM("Touch Probe 2 Use Index");
                TouchProbe2Continuous = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP2 Continuous",out var tp2Continuous) 
                    ? FieldVMFactory.Instance.Create(tp2Continuous) 
                    : new ParamEmptyVM("Touch Probe 2 Continuous");
                TouchProbe2PosEdgeEnabled = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP2 Enable Pos Edge",out var tp2PosEdgeEnabled) 
                    ? FieldVMFactory.Instance.Create(tp2PosEdgeEnabled) 
                    : new ParamEmptyVM("Touch Probe 2 Pos Edge");
                TouchProbe2NegEdgeEnabled = ecNode.TryGetField(CiA402Standard.Indices.TouchProbeFunction, 0u, "TP2 Enable Neg Edge",out var tp2NegEdgeEnabled) 
                    ? FieldVMFactory.Instance.Create(tp2NegEdgeEnabled) 
                    : new ParamEmptyVM("Touch Probe 2 Neg Edge");
            }
            else if (node is IIpNativeNode ipNativeNode)
            {
                // IP-Native nodes look fields up by parameter key and field name, with no
                // subindex.
                TouchProbe1Enabled = ipNativeNode.TryGetField(ParameterKeys.TouchProbeFunction, "TP1 Enable", out var tp1Enabled)
                    ? FieldVMFactory.Instance.Create(tp1Enabled)
                    : new ParamEmptyVM("Touch Probe 1 Enable");
                TouchProbe1UseIndex = ipNativeNode.TryGetField(ParameterKeys.TouchProbeFunction, "TP1 Use Index", out var tp1UseIndex)
                    ? FieldVMFactory.Instance.Create(tp1UseIndex)
                    : new ParamEmptyVM("Touch Probe 1 Use Index");
                TouchProbe1Continuous = ipNativeNode.TryGetField(ParameterKeys.TouchProbeFunction, "TP1 Continuous", out var tp1Continuous)
                    ? FieldVMFactory.Instance.Create(tp1Continuous)
                    : new ParamEmptyVM("Touch Probe 1 Continuous");
                TouchProbe1PosEdgeEnabled = ipNativeNode.TryGetField(ParameterKeys.TouchProbeFunction, "TP1 Enable Pos Edge", out var tp1PosEdgeEnabled)
                    ? FieldVMFactory.Instance.Create(tp1PosEdgeEnabled)
                    : new ParamEmptyVM("Touch Probe 1 Pos Edge");
                TouchProbe1NegEdgeEnabled = ipNativeNode.TryGetField(ParameterKeys.TouchProbeFunction, "TP1 Enable Neg Edge", out var tp1NegEdgeEnabled)
                    ? FieldVMFactory.Instance.Create(tp1NegEdgeEnabled)
                    : new ParamEmptyVM("Touch Probe 1 Neg Edge");

                // IP-Native only supports one touch probe
                TouchProbe2Enabled = new ParamEmptyVM("Touch Probe 2 Enable");
                TouchProbe2UseIndex = new ParamEmptyVM("Touch Probe 2 Use Index");
                TouchProbe2Continuous = new ParamEmptyVM("Touch Probe 2 Continuous");
                TouchProbe2PosEdgeEnabled = new ParamEmptyVM("Touch Probe 2 Pos Edge");
                TouchProbe2NegEdgeEnabled = new ParamEmptyVM("Touch Probe 2 Neg Edge");
            }
            else
            {
                // Reached for a null node as well as for any node that is neither EtherCAT nor
                // IP-Native, because a null reference matches neither type test; no property is
                // assigned when this throws.
                throw new ArgumentNullException(nameof(node));
            }
            // Taken from the node's reported ID rather than from the interface test above, so it
            // is true only when NodeID equals cliNodeIds.NODEID_IP_NATIVE.
            IsIpNative = node.NodeID == cliNodeIds.NODEID_IP_NATIVE;
        }

        /// <summary>
        /// List of nodes that can be bound to this view model.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP_NATIVE
        };
        #endregion

        #region Visual Elements
        /// <summary>
        /// Set once in the constructor and never replaced, so each field view model stays fixed for
        /// the instance's lifetime.
        /// </summary>
        public IFieldVM TouchProbe1Enabled { get; }
        public IFieldVM TouchProbe1UseIndex { get; }
        public IFieldVM TouchProbe1Continuous { get; }
        public IFieldVM TouchProbe1PosEdgeEnabled { get; }
        public IFieldVM TouchProbe1NegEdgeEnabled { get; }

        /// <summary>
        /// For IP-Native nodes these five always hold ParamEmptyVM placeholders.
        /// </summary>
        public IFieldVM TouchProbe2Enabled { get; }
        public IFieldVM TouchProbe2UseIndex { get; }
        public IFieldVM TouchProbe2Continuous { get; }
        public IFieldVM TouchProbe2PosEdgeEnabled { get; }
        public IFieldVM TouchProbe2NegEdgeEnabled { get; }

        public bool IsIpNative { get; }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Standard dispose pattern: Dispose() passes true, while a false value skips the field
        /// view models and only marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // This guard makes every Dispose call after the first do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Placeholders are disposed as well, since every property holds an IFieldVM
                    // that the constructor created whether or not the field was found.
                    TouchProbe1Enabled.Dispose();
                    TouchProbe1UseIndex.Dispose();
                    TouchProbe1Continuous.Dispose();
                    TouchProbe1PosEdgeEnabled.Dispose();
                    TouchProbe1NegEdgeEnabled.Dispose();

                    // Probe 2 properties use null-conditional calls; on IP-Native nodes they hold
                    // placeholders, which are disposed the same way.
                    TouchProbe2Enabled?.Dispose();
                    TouchProbe2UseIndex?.Dispose();
                    TouchProbe2Continuous?.Dispose();
                    TouchProbe2PosEdgeEnabled?.Dispose();
                    TouchProbe2NegEdgeEnabled?.Dispose();
                }

                // Set even when disposing is false, so a later Dispose() call will not reach the
                // field view models.
                m_disposed = true;
            }
        }

        /// <summary>
        /// Dispose all objects.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, because cleanup has
            // already been done.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
