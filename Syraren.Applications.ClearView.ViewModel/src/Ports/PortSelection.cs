/*
 * Pairs a display name with an optional serial port description; built from a description it takes
 * that description's name, and built from a bare name it leaves Description null.
 */
using Syraren.Applications.ClearView.Model.Ports;

namespace Syraren.Applications.ClearView.ViewModel.Ports
{
    public class PortSelection
    {
        public string Name { get; }
        public SerialPortDescription? Description { get; }

		public PortSelection(SerialPortDescription serialPortDescription)
		{
			Description = serialPortDescription;
			Name        = Description.Name;
		}

		public PortSelection(string name)
		{
			Name = name;
		}
    }
}
