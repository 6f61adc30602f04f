/*
 * Carries one alert or error for display, holding its full description, an optional elapsed-time
 * string and a visibility flag. The description comes either from a caller-supplied message or
 * from the alert text table that matches the node's ID, keyed by alert bit. For the MicroLoop
 * summary alert, the text of each active MicroLoop status field is appended. The time constructor
 * chains to the bit constructor, then formats the elapsed time according to the node's hardware
 * platform.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Allows errors and their details to be transferred to views.
	/// </summary>
	public class ErrorObject
	{
		public int AlertBit { get; }

		/// <summary>
		/// Text before the first " - ", for example "Encoder overload - 5V..." gives "Encoder
		/// overload"; a description without that separator is returned whole.
		/// </summary>
		public string ShortDescription => FullDescription.Split(" - ")[0];

		public string FullDescription { get; }

		public string ErrorTime { get; } = string.Empty;

		public bool Visible { get; set; }

		/// <summary>
		/// Constructs an error object with the given message and time.
		/// </summary>
		/// <param name="message">The message to get on the error object.</param>
		/// <param name="errorTime">Time - as a string - of the error.</param>
		public ErrorObject(string message, string errorTime)
		{
			FullDescription = message;
			ErrorTime = errorTime;
			// -1 marks an error that came from a free-form message rather than from an alert bit.
			AlertBit = -1;
		}

		/// <summary>
		/// Constructs an error object with the given message.
		/// </summary>
		/// <param name="node">The node that has the error.</param>
		/// <param name="alertBit">The bit number of the alert.</param>
		/// <param name="timestamp">Time error was first encountered.</param>
		/// <param name="timeNow">Time now.</param>
		public ErrorObject(INode node, int alertBit, uint timestamp, double timeNow)
			: this(node, alertBit)
		{
			// Time since the error occurred.
			double sinceTime = timeNow - timestamp;

			// timestamp is promoted to double before subtracting; I/O hub hardware uses the hub
			// timestamp format, and all other platforms use the general one, with " ago" appended
			// in both cases.
			ErrorTime = (node.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_IP_HUB
				? HelperFunctions.FormatHubTimeStamp(sinceTime)
				: HelperFunctions.FormatTimeStamp(sinceTime)) + " ago";
		}

		/// <summary>
		/// Constructs an error object with the given message.
		/// </summary>
		/// <param name="node">The node that has the error.</param>
		/// <param name="alertBit">The bit number of the alert.</param>
		public ErrorObject(INode node, int alertBit)
		{
			AlertBit = alertBit;

			// The same node-ID-to-table mapping is used by EventListener; unlisted IDs fall back
			// to the generic table.
			AlertStrings alertStrings = node.NodeID switch
			{
				sFndCLIWrapper.cliNodeIds.NODEID_CP => MlAlertStrings.Instance,
				sFndCLIWrapper.cliNodeIds.NODEID_EC => EcAlertStrings.Instance,
				sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE => IpNativeAlertStrings.Instance,
				sFndCLIWrapper.cliNodeIds.NODEID_IP => IpAlertStrings.Instance,
				sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB => IpHubAlertStrings.Instance,
				_ => AlertStrings.Instance
			};

			// A bit with no text becomes, for example, "Unknown #7" instead of throwing.
			FullDescription = alertStrings.TryGetValue(alertBit, out var retMessage) ? retMessage : $"Unknown #{alertBit}";

			if (alertBit == (int)sFndCLIWrapper.cliAlert.UmlSummary &&
				node.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.MlMotorStatusRegister, out INodeBitFieldParam mlStatus))
			{
				var mlStatusStrings = MLStatusStrings.Instance;

				// Only fields with a non-zero value and a known string are appended, giving text
				// such as ", [ML3]: Encoder overload - ...".
				foreach (var field in mlStatus.GetAllFields())
				{
					if (field.Value != 0 && mlStatusStrings.TryGetValue(field.LeastSignificantBit, out var status))
					{
						FullDescription += $", [ML{field.LeastSignificantBit}]: {status}";
					}
				}
			}
		}
	}
}
