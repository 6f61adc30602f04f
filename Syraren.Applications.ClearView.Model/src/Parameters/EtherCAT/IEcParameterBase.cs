using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.EtherCAT
{
    public interface IEcParameterBase : IParameterBase
    {
        IWeakEvent<ValueChangedEventArgs<byte[]>> ValueChanged { get; }
        byte[] ValueRaw { get; }
        void ValueSetRequest(byte[] value);
        /// <remarks><para>
        /// Uses the ClearView FW-provided <see cref="IEcParamData"/> to format the value into a ClearView string
        /// </para>
        /// <para>
        /// If Data is not an Enumerator, <see cref="ReportValue" /> == <see cref="IEcParameter{T}.Value" />
        /// </para></remarks>
        string ReportValue { get; }

        /// <summary>
        /// EC Index for this parameter
        /// </summary>
        uint Index { get;  }

        /// <summary>
        /// EC Subindex for this parameter
        /// </summary>
        uint SubIndex { get; }

        /// <summary>
        /// In ClearView, 'Object Description' in the form of 'SubObject'
        /// </summary>
        /// <remarks>
        /// An example of Object name is Profile Velocity.OS
        /// </remarks>
        string Description { get; }

        /// <summary>
        /// In ClearView, 'Object Description'
        /// </summary>
        string ParentDesc { get; }

        IWeakEvent<System.EventArgs> WriteAccessChanged { get; }
        bool WriteAccess { get; }
        void Refresh();
        IUnit? UnitType { get; }

        bool HasValueWatchers { get;  }

        /// <summary>   True while the object is mapped into running process data. </summary>
        bool IsStreaming { get; set; }
        /// <summary>   Raised when IsStreaming changes. </summary>
        IWeakEvent<ValueChangedEventArgs<bool>> IsStreamingChanged { get; }
    }
}
