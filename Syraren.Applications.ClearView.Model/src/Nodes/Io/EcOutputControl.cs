/*
 * Builds the I/O points for a drive's two brake-capable outputs from one bit-field parameter and
 * two fields of the brake parameter. Changes to the output register, the auto-brake field or the
 * access level are reported through the shared control-changed event. Output A becomes a plain
 * general-purpose point. Output B becomes an EcIoPointB only when its output, state and auto-brake
 * fields all exist. Both points get a callback that shows an error box when a written level
 * differs from the current value while the register is streaming.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

using cliReturnCodes = sFndCLIWrapper.cliReturnCodes;
using ParameterKeys = sFndCLIWrapper.ParameterKeys;
using System.Windows;

namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    /// <summary>
    /// Parses Digital Output parameter setup and retrieval.
    /// </summary>
    class EcOutputControl : IoControlBase
    {
        private readonly IEcBitFieldParam m_digitalOutputs;
        private readonly IParamField m_digitalOutputA;
        private readonly IParamField m_digitalOutputB;
        private readonly IParamField m_autoBrakeField;
        private readonly IParamField m_ioBState;
        /// <summary>
        /// Must be non-null, because it is subscribed to and read without null checks.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;

        public EcOutputControl(IEcParameterTable ecParamTable, IParameterTable paramTable, INodeAccessLevel accessLevel)
        {
            // Any lookup here may fail and leave its field null, and later code checks each one
            // before use. A missing register also leaves both output fields null.
            ecParamTable.TryGetBitFieldParam(0x60FE, 1, out m_digitalOutputs);
            m_digitalOutputs?.TryGetField("Output A", out m_digitalOutputA);
            m_digitalOutputs?.TryGetField("Output B", out m_digitalOutputB);
            paramTable.TryGetField(ParameterKeys.InputMapReg, "AutoBrake", out m_autoBrakeField);
            paramTable.TryGetField(ParameterKeys.InputMapReg, "IO B State", out m_ioBState);
            m_accessLevel = accessLevel;

            m_digitalOutputs?.ValueChanged.AddHandler(IoPoint_Changed);
            m_autoBrakeField?.ValueChanged.AddHandler(IoPoint_Changed);
            m_accessLevel.AccessLevelChanged.AddHandler(IoPoint_Changed);

            // Brake0 is added only when output A was found, and its callback checks levels against
            // output A.
            if (m_digitalOutputA != null)
            {
                m_ioPoints.Add(IoPointName.Brake0, new SingleConfigIoPoint(IoPointName.Brake0, IoPointConfig.GPO, m_digitalOutputA, null,
                    newVal => CheckStreamingSetReq(m_digitalOutputA, newVal)));
            }
            // Brake1 needs all three fields, because EcIoPointB reads each one and subscribes to
            // it without null checks.
            if (m_digitalOutputB != null && m_ioBState != null && m_autoBrakeField != null)
            {
                var autoBrakeIoB = new EcIoPointB(IoPointName.Brake1, m_digitalOutputB, m_ioBState, m_autoBrakeField, 
                    newVal => CheckStreamingSetReq(m_digitalOutputB, newVal));
                m_ioPoints.Add(IoPointName.Brake1, autoBrakeIoB);
            }
        }

        public override bool Available
        {
            // True only when the register, both outputs and auto-brake exist and are writable, and
            // the access level is at least Service; the IO B state field is not part of this
            // check.
            get => m_digitalOutputs != null && m_digitalOutputs.WriteAccess
                                            && m_digitalOutputA != null && m_digitalOutputA.WriteAccess
                                            && m_digitalOutputB != null && m_digitalOutputB.WriteAccess
                                            && m_autoBrakeField != null && m_autoBrakeField.WriteAccess
                                            && m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
        }

        /// <summary>
        /// Only reached from the points' callbacks, which exist only when the register was found,
        /// so m_digitalOutputs is non-null here.
        /// </summary>
        private void CheckStreamingSetReq(IParamField ioField, uint newVal)
        {
            if (m_digitalOutputs.IsStreaming)
            {
                // Warns only for a real change. For example, while streaming with the field at 0,
                // a request for 0 shows nothing but a request for 1 shows the error box.
                if (ioField?.Value != newVal)
                {
                    WindowHelper.ShowMessageBoxGlobal(new MessageBoxParamGroup("The digital output register (0x60FE) is currently streaming via the node's RxPDO.\n\nTo modify this object, use your EtherCAT Master, or remove the Digital Output Register from your PDO.", "Parameter Update Failed", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }
            }
        }

        /// <summary>
        /// Removes the three handlers added in the constructor, after the base has disposed the
        /// points and the control-changed event.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    m_digitalOutputs?.ValueChanged.RemoveHandler(IoPoint_Changed);

                    m_autoBrakeField?.ValueChanged.RemoveHandler(IoPoint_Changed);

                    m_accessLevel.AccessLevelChanged.RemoveHandler(IoPoint_Changed);
                }

                m_disposed = true;
            }
        }
    }
}
