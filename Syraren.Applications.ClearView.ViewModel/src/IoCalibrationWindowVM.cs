/*
 * Builds one parameter view model for each calibration quantity of a single drive node and exposes
 * them as get-only properties for the calibration window to bind to. The constructor asks the
 * parameter factory for each quantity by a numeric key and keeps only the view model from each
 * returned pair. All forty-eight properties are therefore fixed at construction and stay tied to
 * that one node for the object's lifetime. AllowedNodes reports the single node type this view
 * model accepts. Dispose releases every parameter view model in the order the properties are
 * declared, and later calls do nothing.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Every property holds a view model created in the constructor and released only by Dispose,
    /// so whoever creates this object must dispose it to free all forty-eight of them.
    /// </summary>
    public class IoCalibrationWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Reads the network tree's active node once, at construction, and uses the shared factory
        /// instance. If the active node changes later, this instance keeps the parameters of the
        /// node it started with.
        /// </summary>
        public IoCalibrationWindowVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance) { }

        /// <summary>
        /// Every call passes the same name format and the same null trailing arguments, so only the
        /// key differs between calls. The first tuple element is discarded and the second becomes
        /// the property. The I/O keys follow a pattern: channel n uses gain key 852 + 2n, offset
        /// key 853 + 2n and reading key 619 + n. So channel 05 maps to 862, 863 and 624, and
        /// channel 12 maps to 876, 877 and 631. The remaining keys are listed one by one. A new
        /// property needs both a call here and a line in Dispose.
        /// </summary>
        public IoCalibrationWindowVM(INode node, IParamVMFactory paramVmFactory)
        {
            (_, VBusCal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)134, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, VBusCalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)849, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, VBusValue) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)74, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, TP5VCal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)850, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, TP5VCalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)851, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, TP5VValue) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)79, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, DacCal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)878, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, DacCalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)879, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, DacValue) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)645, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io00Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)852, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io01Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)854, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io02Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)856, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io03Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)858, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io04Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)860, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io05Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)862, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io06Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)864, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io07Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)866, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io08Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)868, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io09Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)870, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io10Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)872, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io11Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)874, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io12Cal) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)876, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io00CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)853, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io01CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)855, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io02CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)857, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io03CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)859, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io04CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)861, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io05CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)863, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io06CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)865, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io07CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)867, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io08CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)869, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io09CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)871, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io10CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)873, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io11CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)875, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io12CalOffset) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)877, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io00Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)619, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io01Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)620, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io02Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)621, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io03Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)622, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io04Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)623, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io05Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)624, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io06Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)625, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io07Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)626, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io08Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)627, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io09Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)628, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io10Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)629, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io11Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)630, ParamNameFormat.DisplayLong, null, null, null, null);
            (_, Io12Val) 
                = paramVmFactory.TryCreate(node, (ParameterKeys)631, ParamNameFormat.DisplayLong, null, null, null, null);
        }

        /// <summary>
        /// A new one-item list is built on every read, so two reads never return the same instance.
        /// NODEID_IP_HUB is the only node type it contains.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_IP_HUB
        };

        /// <summary>
        /// First of the bus voltage trio: gain, offset and live reading. It is read from the node
        /// given to the constructor, like every other property here.
        /// </summary>
        public IParameterVM VBusCal { get; }

        public IParameterVM VBusCalOffset { get; }

        public IParameterVM VBusValue { get; }

        /// <summary>
        /// Test point trio, declared in the same gain, offset and reading order as the bus voltage
        /// trio.
        /// </summary>
        public IParameterVM TP5VCal { get; }

        public IParameterVM TP5VCalOffset { get; }

        public IParameterVM TP5VValue { get; }

        /// <summary>
        /// Analog output trio; its gain and offset keys, 878 and 879, come right after the last I/O
        /// offset key.
        /// </summary>
        public IParameterVM DacCal { get; }

        public IParameterVM DacCalOffset { get; }

        public IParameterVM DacValue { get; }

        /// <summary>
        /// Thirteen I/O gains, channels 00 to 12, with keys that step by two from 852.
        /// </summary>
        public IParameterVM Io00Cal { get; }

        public IParameterVM Io01Cal { get; }

        public IParameterVM Io02Cal { get; }

        public IParameterVM Io03Cal { get; }

        public IParameterVM Io04Cal { get; }

        public IParameterVM Io05Cal { get; }

        public IParameterVM Io06Cal { get; }

        public IParameterVM Io07Cal { get; }

        public IParameterVM Io08Cal { get; }

        public IParameterVM Io09Cal { get; }

        public IParameterVM Io10Cal { get; }

        public IParameterVM Io11Cal { get; }

        public IParameterVM Io12Cal { get; }

        /// <summary>
        /// Thirteen I/O offsets; each key is one more than the matching gain key, so channel 00
        /// pairs 852 with 853.
        /// </summary>
        public IParameterVM Io00CalOffset { get; }

        public IParameterVM Io01CalOffset { get; }

        public IParameterVM Io02CalOffset { get; }

        public IParameterVM Io03CalOffset { get; }

        public IParameterVM Io04CalOffset { get; }

        public IParameterVM Io05CalOffset { get; }

        public IParameterVM Io06CalOffset { get; }

        public IParameterVM Io07CalOffset { get; }

        public IParameterVM Io08CalOffset { get; }

        public IParameterVM Io09CalOffset { get; }

        public IParameterVM Io10CalOffset { get; }

        public IParameterVM Io11CalOffset { get; }

        public IParameterVM Io12CalOffset { get; }

        /// <summary>
        /// Thirteen I/O live readings with consecutive keys from 619 to 631, one per channel in the
        /// same order.
        /// </summary>
        public IParameterVM Io00Val { get; }

        public IParameterVM Io01Val { get; }

        public IParameterVM Io02Val { get; }

        public IParameterVM Io03Val { get; }

        public IParameterVM Io04Val { get; }

        public IParameterVM Io05Val { get; }

        public IParameterVM Io06Val { get; }

        public IParameterVM Io07Val { get; }

        public IParameterVM Io08Val { get; }

        public IParameterVM Io09Val { get; }

        public IParameterVM Io10Val { get; }

        public IParameterVM Io11Val { get; }

        public IParameterVM Io12Val { get; }
        #region IDisposable implementation

        /// <summary>
        /// Becomes true after the first Dispose(bool) call that finishes, whatever its argument.
        /// Nothing resets it, so the release block runs at most once.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// When disposing is true, it disposes every parameter view model. When it is false, it
        /// only marks the object disposed and leaves the view models alone. A derived class can
        /// override it to release its own resources and then call this base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A repeat call skips everything, so no parameter view model is disposed twice by this
            // object.
            if (!m_disposed)
            {
                // Only the explicit path touches the parameter view models, since these are
                // managed objects.
                if (disposing)
                {
                    // The order follows the property declarations: the nine bus voltage, test
                    // point and analog output parameters first, then the I/O gains, offsets and
                    // readings as three blocks of thirteen. If one of these calls throws, the ones
                    // after it are skipped and m_disposed stays false. A later Dispose then
                    // repeats the calls that already ran.
                    VBusCal.Dispose();
                    VBusCalOffset.Dispose();
                    VBusValue.Dispose();
                    TP5VCal.Dispose();
                    TP5VCalOffset.Dispose();
                    TP5VValue.Dispose();
                    DacCal.Dispose();
                    DacCalOffset.Dispose();
                    DacValue.Dispose();
                    // The I/O gain block starts here, channels 00 to 12 in order.
                    Io00Cal.Dispose();
                    Io01Cal.Dispose();
                    Io02Cal.Dispose();
                    Io03Cal.Dispose();
                    Io04Cal.Dispose();
                    Io05Cal.Dispose();
                    Io06Cal.Dispose();
                    Io07Cal.Dispose();
                    Io08Cal.Dispose();
                    Io09Cal.Dispose();
                    Io10Cal.Dispose();
                    Io11Cal.Dispose();
                    Io12Cal.Dispose();
                    // The I/O offset block follows, in the same channel order.
                    Io00CalOffset.Dispose();
                    Io01CalOffset.Dispose();
                    Io02CalOffset.Dispose();
                    Io03CalOffset.Dispose();
                    Io04CalOffset.Dispose();
                    Io05CalOffset.Dispose();
                    Io06CalOffset.Dispose();
                    Io07CalOffset.Dispose();
                    Io08CalOffset.Dispose();
                    Io09CalOffset.Dispose();
                    Io10CalOffset.Dispose();
                    Io11CalOffset.Dispose();
                    Io12CalOffset.Dispose();
                    // The I/O reading block is last, and Io12Val is the final parameter released.
                    Io00Val.Dispose();
                    Io01Val.Dispose();
                    Io02Val.Dispose();
                    Io03Val.Dispose();
                    Io04Val.Dispose();
                    Io05Val.Dispose();
                    Io06Val.Dispose();
                    Io07Val.Dispose();
                    Io08Val.Dispose();
                    Io09Val.Dispose();
                    Io10Val.Dispose();
                    Io11Val.Dispose();
                    Io12Val.Dispose();
                }
                // This is set outside the disposing check, so a call with false also stops a later
                // call with true from releasing the parameters.
                m_disposed = true;
            }
        }

        /// <summary>
        /// Public entry point for the window or container that owns this view model. It can be
        /// called more than once safely because of the m_disposed guard.
        /// </summary>
        public void Dispose()
        {
            // Passes true because this call comes from code rather than from a finalizer, so the
            // parameter view models are released.
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, since its resources were
            // released just above.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
