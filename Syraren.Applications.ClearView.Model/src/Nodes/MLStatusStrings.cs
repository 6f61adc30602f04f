/*
 * Single shared lookup from MicroLoop status bit position to its description, used when expanding
 * MicroLoop summary alerts.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Holds the strings for Microloop Status
	/// The associated dictionary maintains a lookup of strings based on index.
	/// </summary>
	public class MLStatusStrings
	{
		/// <summary>
		/// Keys are bit positions; positions with no entry, such as 5 through 7 or 18 and 19, have
		/// no text.
		/// </summary>
		protected readonly IDictionary<int, string> m_messages = new Dictionary<int, string>
		{
			{0, "Encoder wiring error - Encoder moves +/- one count when significant motion is expected"},
			{1, "Direction mismatch - Feedback reports that the motor is rotating backwards. Possible causes: motor phases wired incorrectly, encoder wired incorrectly, \"Swap Encoder Dir\" set incorrectly in MicroLoop setup form"},
			{2, "Encoder resolution mismatch - The detected encoder resolution does not match what is defined in the MicroLoop setup form. Possible causes: incorrect encoder resolution set in MicroLoop setup form, intermittent index signal (if used)"},
			{3, "Encoder overload - 5V power supply for the encoder has been overloaded"},
			{4, "No 5V load detected - Probable causes: disconnected motor cable, incorrect cable wiring, faulty cable"},
			{8, "Motor phase error - Possible causes: You don't have a motor connected at all, your motor is wired incorrectly, you have the wrong type of motor connected, \"Swap Phase Dir\" set incorrectly in MicroLoop setup form"},
			{9, "Three-phase motor connected"},
			{10, "Stepper motor connected"},
			{11, "Brush motor connected"},
			{12, "Phase U connected"},
			{13, "Phase T connected"},
			{14, "Phase S connected"},
			{15, "Phase R connected"},
			{16, "Motor wiring - Your motor is wired incorrectly. Please refer to the MicroLoop manual for examples of how your motor should be wired"},
			{17, "Phase resistance mismatch - The detected phase resistance is different Than the value defined in the MicroLoop setup form"},
			{20, "Motor commissioning - The motor has not yet been commissioned"},
			{21, "RO mismatch - The detected reference offset value does not match the value set during commissioning"}
		};

		/// <summary>
		/// Singleton instantiation.
		/// </summary>
		public static MLStatusStrings Instance { get; } = new();

		/// <summary>
		/// Private, so Instance is the only object of this class.
		/// </summary>
		private MLStatusStrings()
		{
		}

		/// <summary>
		/// Throws KeyNotFoundException for a bit with no entry; use TryGetValue where a missing key
		/// is possible.
		/// </summary>
		public string this[int key] => m_messages[key];

		public bool TryGetValue(int key, [MaybeNullWhen(false)] out string value)
		{
			return m_messages.TryGetValue(key, out value);
		}
	}
}
