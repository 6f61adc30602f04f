/*
 * Builds the brake IO points of a node from its output-mode bit field and its digital outputs
 * parameter, and reports whether those outputs may be changed. The constructor looks up each
 * field, subscribes IoPoint_Changed to the control word, the auto brake field and the access
 * level, then registers only the points whose fields were found. Dispose removes the same three
 * subscriptions.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Io
{
    using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
    using Syraren.Applications.ClearView.Model.Parameters;

    internal class IpNativeOutputControl : IoControlBase
    {
        // Fields
        private readonly IBitFieldParam? m_controlWord;
        private readonly IParamField? m_digitalOutputA;
        private readonly IParamField? m_digitalOutputB;
        private readonly IParamField? m_autoBrakeField;
        private readonly IParamField? m_ioBState;
        private readonly INodeAccessLevel m_accessLevel;

        public IpNativeOutputControl(IParameterTable paramTable, INodeAccessLevel accessLevel)
        {
            // Instantiate the param bitfield and field class members
            paramTable.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.PNID_IP_CONTROLWORD, out m_controlWord);
            m_controlWord?.TryGetField("GPOA", out m_digitalOutputA);
            m_controlWord?.TryGetField("GPOB", out m_digitalOutputB);
            // Get the auto brake field for brake B control
            paramTable.TryGetField(sFndCLIWrapper.ParameterKeys.InputMapReg, "AutoBrake", out m_autoBrakeField);
            // Get the io B state field for brake B control
            paramTable.TryGetField(sFndCLIWrapper.ParameterKeys.InputMapReg, "IO B State", out m_ioBState);

            m_accessLevel = accessLevel;

            m_controlWord?.ValueChanged.AddHandler(IoPoint_Changed);
            m_autoBrakeField?.ValueChanged.AddHandler(IoPoint_Changed);
            // All three sources share one handler, so a change to the output mode, the auto brake
            // state or the user's access level reaches IoPoint_Changed the same way.
            m_accessLevel.AccessLevelChanged.AddHandler(IoPoint_Changed);

            // Brake A will always be a GPO
            if (m_digitalOutputA != null)
            {
                // No supporting parameter is passed, so the point makes no subscriptions for one.
                m_ioPoints.Add(IoPointName.Brake0, new SingleConfigIoPoint(IoPointName.Brake0, IoPointConfig.GPO, m_digitalOutputA, null));
            }

            // Brake B will always be Brake B normal state
            if (m_digitalOutputB != null && m_ioBState != null && m_autoBrakeField != null)
            {
                m_ioPoints.Add(IoPointName.Brake1, new EcIoPointB(IoPointName.Brake1, m_digitalOutputB, m_ioBState, m_autoBrakeField));
            }
        }

        // Members
        public override bool Available
        {
            get
            {
                // False as soon as any checked field is missing or read-only, or the access level
                // is below Advanced; for example an Advanced user with a read-only AutoBrake field
                // still gets false.
                return m_controlWord != null
                    && m_controlWord.WriteAccess
                    && (m_digitalOutputA != null && m_digitalOutputA.WriteAccess)
                    && m_digitalOutputB != null && m_digitalOutputB.WriteAccess
                    && m_autoBrakeField != null && m_autoBrakeField.WriteAccess
                    && m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The m_disposed guard makes repeated calls do nothing, so handlers are never removed
            // twice.
            if (!m_disposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_controlWord?.ValueChanged.RemoveHandler(IoPoint_Changed);
                    m_autoBrakeField?.ValueChanged.RemoveHandler(IoPoint_Changed);
                    m_accessLevel.AccessLevelChanged.RemoveHandler(IoPoint_Changed);
                }
                m_disposed = true;
            }
        }
    }
}
