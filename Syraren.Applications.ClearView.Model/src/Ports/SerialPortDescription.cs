/*
 * Holds three strings fixed at construction and gives the type value equality over all of them.
 * Equals(object) forwards to the typed Equals, and GetHashCode combines the same three values, so
 * equal instances behave alike in sets and dictionaries.
 */
#region Using Directives

using System;

#endregion

namespace Syraren.Applications.ClearView.Model.Ports
{
    /// <summary>
    /// A compact representation of the high-level attributes of a serial port.
    /// This class will NOT update after initialization.
    /// </summary>
    public class SerialPortDescription : IEquatable<SerialPortDescription>
    {
        //********************* Public properties *****************//

        /// <summary>
        /// The name of the serial port.  This property should be used when
        /// you want to open a serial port.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The com port name.
        /// </summary>
        public string PortName { get; }

        /// <summary>
        /// The description of the serial port.
        /// </summary>
        public string PortDescription { get; }

        //********************* Construction *****************//

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="name">The name of the serial port.</param>
        /// <param name="portName">The name of the port.</param>
        /// <param name="portDescription">The description of the serial port.</param>
        public SerialPortDescription(string name, string portName, string portDescription)
        {
            // Values are stored unchecked, so a null is kept as given; two instances with nulls in
            // the same places still compare equal.
            Name = name;
            PortName = portName;
            PortDescription = portDescription;
        }

        //********************* Overrides *****************//

        /// <summary>
        /// Required.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            // A null argument or an object of another type becomes null here, so the typed Equals
            // returns false for it.
            return Equals(other as SerialPortDescription);
        }

        /// <summary>
        /// Required.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This must use exactly the fields Equals compares, or equal instances could hash
            // differently and break lookups.
            return HashCode.Combine(Name, PortName, PortDescription);
        }

        //********************* Public methods *****************//

        /// <summary>
        /// Required for IEquatable<SerialPortDescription>.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(SerialPortDescription other)
        {
            // String == compares ordinally and case-sensitively, so "COM3" differs from "com3".
            return other != null && Name == other.Name && PortName == other.PortName && PortDescription == other.PortDescription;
        }
    }
}
