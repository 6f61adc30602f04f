/*
 * Exposes an I/O hub node's encoder-input settings to a view. The constructor builds three
 * parameter view models for resolution, current position and current velocity, and looks up a raw
 * invert-direction parameter that InvertDirection reads and writes. Change events from that
 * parameter are forwarded as property-change notifications so the bindings refresh. Dispose
 * releases the parameter view models and unsubscribes those events. The input and port-config
 * selections accept only their one supported value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.ViewModel
{
    public class IpHubEncConfigControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private const string INPUT_ENCODER = "Encoder Input";
        private const string INPUT_SERIAL_PORT = "Serial Port";
        private const string CONFIG_DEFAULT = "Default";

        public List<string> InputList { get; } = new List<string>
        {
            INPUT_ENCODER, INPUT_SERIAL_PORT
        };

        public List<string> PortConfigList { get; } = new List<string>
        {
            CONFIG_DEFAULT
        };

        private readonly INodeParameter<uint> m_encDir;

        private bool m_disposed = false;

        public IpHubEncConfigControlVM(IIpHubNode node)
            : this(node, ParamVMFactory.Instance)
        {
        }

        /// <summary>
        /// Each TryCreate yields a pair whose first item is discarded; the second item becomes the
        /// bound view model, labelled with the long display name.
        /// </summary>
        public IpHubEncConfigControlVM(IIpHubNode node, IParamVMFactory paramFactory)
        {
            (_, VelocityRes) = paramFactory.TryCreate(node,
                ParameterKeys.IP_ENCODER_RESOLUTION_COUNTS_PER_REV,
                ParamNameFormat.DisplayLong);
            (_, PositionCur) = paramFactory.TryCreate(node,
                ParameterKeys.IP_ENCODER_CURRENT_POSITION,
                ParamNameFormat.DisplayLong);
            (_, VelocityCur) = paramFactory.TryCreate(node,
                ParameterKeys.IP_ENCODER_CURRENT_VELOCITY,
                ParamNameFormat.DisplayLong);

            // The three-section format forces a sign: 1234 shows as "+1,234", -1234 as "-1,234",
            // and zero as "0".
            PositionCur.FormatString = "{0:+#,##0;-#,##0;#,##0}";
            VelocityCur.FormatString = "{0:+#,##0;-#,##0;#,##0}";

            // The handlers are attached only when the node has this parameter. Otherwise m_encDir
            // stays null, InvertDirection reads false and ignores writes, and write access reads
            // false.
            if (node.TryGetParam(ParameterKeys.IP_ENCODER_INVERT_DIRECTION, out m_encDir))
            {
                m_encDir.ValueChanged.AddHandler(EncDir_ValueChanged);
                m_encDir.WriteAccessChanged.AddHandler(EncDir_WriteAccessChanged);
            }
        }

        ///<inheritdoc/>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_IP_HUB };

        public bool IsEncoderInput => SelectedInput == INPUT_ENCODER;
        public bool IsSerialPort => SelectedInput == INPUT_SERIAL_PORT;
       

        private string m_selectedInput = INPUT_ENCODER;
        public string SelectedInput
        {
            get => m_selectedInput;
            set
            {
                // Any value other than the encoder input is ignored. The serial-port entry can
                // therefore be listed but never selected, and IsSerialPort stays false.
                if (value != INPUT_ENCODER)
                    return;

                if (InputList.Contains(value))
                {
                    SetProperty(ref m_selectedInput, value);
                    // Both flags are computed from SelectedInput, so they are announced here
                    // alongside it.
                    OnPropertyChanged(nameof(IsEncoderInput));
                    OnPropertyChanged(nameof(IsSerialPort));
                }
            }
        }

        public bool InvertDirection
        {
            // Any nonzero raw value counts as inverted, not just 1.
            get => m_encDir != null && m_encDir.Value != 0;
            set
            {
                if (m_encDir == null)
                    return;

                uint newVal = value ? 1U : 0U;
                // A request is sent only on a real change; setting true while the value is already
                // 1 sends nothing. The getter reflects a new value once ValueChanged fires.
                if (newVal != m_encDir.Value)
                    m_encDir.ValueSetRequest(newVal);
            }
        }

        private void EncDir_ValueChanged(object sender, ValueChangedEventArgs<byte[]> args)
        {
            OnPropertyChanged(nameof(InvertDirection));
        }

        public bool InvertDirectionWriteAccess => m_encDir?.WriteAccess ?? false;

        private void EncDir_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(InvertDirectionWriteAccess));
        }

        public IParameterVM VelocityRes { get; }
        public IParameterVM PositionCur { get; }
        public IParameterVM VelocityCur { get; }

        private string m_selectedConfig = CONFIG_DEFAULT;
        public string SelectedPortConfig
        {
            get => m_selectedConfig;
            set
            {
                // As with SelectedInput, only the single default entry is accepted, so the
                // Contains check below always passes.
                if (value != CONFIG_DEFAULT)
                    return;

                if (PortConfigList.Contains(value))
                    SetProperty(ref m_selectedConfig, value);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops. Removing the handlers stops the node
            // parameter from calling back into this view model.
            if (!m_disposed)
            {
                if (disposing)
                {
                    VelocityRes?.Dispose();
                    VelocityCur?.Dispose();
                    PositionCur?.Dispose();

                    m_encDir?.ValueChanged.RemoveHandler(EncDir_ValueChanged);
                    m_encDir?.WriteAccessChanged.RemoveHandler(EncDir_WriteAccessChanged);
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
