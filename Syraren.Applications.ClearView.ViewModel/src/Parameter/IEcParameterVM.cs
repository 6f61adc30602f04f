/*
 * Contract for a view model over one EC parameter. It gives the value in three forms: in the
 * displayed units, in native counts, and as held in the drive. Value changes arrive through an
 * IWeakEvent carrying string values, and write access changes arrive through a second, internal
 * event. The view mode chooses whether the model works on application or drive parameters.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel.Parameter {
    public interface IEcParameterVM : IDisposable {
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
        string Label { get; }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
        string ParentLabel { get; }

        /// <summary>
        /// AllowNull lets callers assign null to the format string, even though the getter is
        /// declared non-null.
        /// </summary>
        [AllowNull]
        string FormatString { get; set; }

        /// <summary>
        /// The value of this ec parameter:
        /// when setting, the display style converter will convert this instance property's value to
        /// unit-less (Cnt), and
        /// when being read, the display style converter will convert the node.EcParams.EcUnitTestValue/Position value
        /// (which is in Cnts) to the currently displayed units.
        /// </summary>
        string Value { get; set; }
        /// <summary>
        /// The value of this EC Param in the EC drive's native count units. This is useful when you
        /// only need the value of a parameter in its native count units and don't need to worry about
        /// unit conversion.
        /// </summary>
        string ValueRaw { get; set; }

        /// <summary>
        /// The value of this EC Param in the EC node, regardless of which units the user has selected in ClearView.
        /// </summary>
        string DriveValue { get; }

        IWeakEvent<ValueChangedEventArgs<string>> ValueChanged { get; }
        /// <summary>
        /// This is an internal interface member, so only code in this assembly can subscribe to it.
        /// </summary>
        internal IWeakEvent<EventArgs> WriteAccessChanged { get; }


        bool CanModify { get; }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
        string Units { get; }

        ParamViewMode ParamViewMode { get; set; }

        void Refresh();

        string MaxValue { get; }
    }
}
