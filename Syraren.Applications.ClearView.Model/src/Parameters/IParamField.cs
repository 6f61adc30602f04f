/*
 * Describes one field of a bit-field parameter: its key, value, mask, least significant bit
 * position, write access and access level, non-volatile flag, named states and visibility, with
 * weak events for value and write-access changes.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    public interface IParamField
    {
        string Key { get; }
        uint Value { get; }
        uint Mask { get; }
        bool WriteAccess { get; }
        cliNodeAccessLevel AccessLevel { get; }
        bool NonVolatile { get; }
        int LeastSignificantBit { get; }
        IFieldStates States { get; }
        bool Visible { get; }

        IWeakEvent<ValueChangedEventArgs<uint>> ValueChanged { get; }
        IWeakEvent<System.EventArgs> WriteAccessChanged { get; }
        void Refresh();
        void ValueSetRequest(uint value);
        /// <summary>
        /// Returns a value for the field rather than a pass/fail result, so callers can use the
        /// returned uint in place of their input before calling ValueSetRequest.
        /// </summary>
        uint ValueValidate(uint value);
    }
}
