/*
 * Flashes new firmware onto a node, reporting each stage through the Progress event. Flash checks
 * the image file and flash utility, then stops keep-alive and background polling for the node's
 * network. It hands ECAT_G2 nodes to an external serial flash programmer process while the system
 * manager is in flash mode. Programmer lines with a PROGRESS prefix are rescaled into the overall
 * percentage. Polling is resumed in a finally block, and after a flash that returns normally the
 * node's earlier diagnostic access level is requested again.
 */
using System;
using System.Diagnostics;
using System.IO;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Applications.ClearView.Model.Ports.Syraren;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Flash {
	public class FlashUpdater {
		private readonly WeakEvent<ProgressEventArgs> m_progress = new WeakEvent<ProgressEventArgs>();

		public IWeakEvent<ProgressEventArgs> Progress => m_progress;

		/// <summary>
		/// Fixed percentages reported at each stage; the programmer's own progress fills the span
		/// from FIRMWARE_UPDATE_START_PERCENT up to 90.
		/// </summary>
		private const int STOP_KEEP_ALIVE_POLLING_PERCENT = 3;
		private const int STOP_POLLING_PERCENT = 4;
		private const int FIRMWARE_UPDATE_START_PERCENT = 10;
		private const int EXIT_SERIAL_MODE_PERCENT = 90;
		private const int RESUME_KEEP_ALIVE_POLLING_PERCENT = 95;
		private const int RESUME_POLLING_PERCENT = 98;

		/// <summary>
		/// The installed location is tried first, then the second path resolved against the
		/// application's base directory.
		/// </summary>
		private const string INSTALLED_EC_FLASH_PROGRAMMER = @"C:\Program Files (x86)\Syraren\ClearView 3.0\Flash Utilities\serial_flash_programmer.exe";
		private const string DEBUG_EC_FLASH_PROGRAMMER = @"..\..\..\Flash Utilities\serial_flash_programmer.exe";

		/// <summary>
		/// Only ECAT_G2 needs the external programmer, so every other platform reports true.
		/// </summary>
		public bool FlashUtilityPresent(sFndCLIWrapper.cliMNOptionReg._hwPlatforms hwPlatform) {
			if (hwPlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_PLATFORM_ECAT_G2)
				return File.Exists(INSTALLED_EC_FLASH_PROGRAMMER) || File.Exists(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_EC_FLASH_PROGRAMMER)));
			return true;
		}

		public void Flash(INetworkTree networkTree, INetworkPoller networkPoller, NodeAddress nodeAddress, string imageLocation) {
			// Each failure is reported with didFail before throwing, so listeners see which stage
			// failed.
			if (!File.Exists(imageLocation)) {
				OnProgress($"Checking File '{imageLocation}'", didFail: true);
				throw new FileNotFoundException("Flash Failed", imageLocation);
			}

			if ((networkTree.ActiveNode == null) || !FlashUtilityPresent(networkTree.ActiveNode.HardwarePlatform)) {
				OnProgress("Finding Flash Utility", didFail: true);
				throw new FileNotFoundException("Flash Failed", "Flash Utility");
			}

			OnProgress(null, STOP_KEEP_ALIVE_POLLING_PERCENT);
			var network = networkTree[nodeAddress.Network];
			network.KeepAlivePolling = false;

			OnProgress(null, STOP_POLLING_PERCENT);
			networkPoller.Cancel();
			network.GetCliIPort().Adv.SetBackgroundPolling(false);

			// Send "Seize" command to the node with specified node ID
			var niSeize = new sFndCLIWrapper.cliNetAccess((ushort)nodeAddress.Node);
			INode thisNode = null;
			// The access level held before flashing, requested again once flashing completes.
			var nodeAccessLevel = default(sFndCLIWrapper.cliNodeAccessLevel);
			try {
				thisNode = System.Linq.Enumerable.First(network.Nodes, x => x.Address == nodeAddress);
				nodeAccessLevel = thisNode.NodeAccessLevel.Current;

				var extraFlags = string.Empty;

				// Only ECAT_G2 nodes can be flashed here; other platforms throw
				// NotSupportedException, and the finally block still restores polling.
				switch (thisNode.HardwarePlatform) {
				case sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_PLATFORM_ECAT_G2: {
						var flashUtilPath = INSTALLED_EC_FLASH_PROGRAMMER;
						if (!File.Exists(flashUtilPath)) {
							flashUtilPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_EC_FLASH_PROGRAMMER));
							if (!File.Exists(flashUtilPath))
								throw new FileNotFoundException();
						}

						// The " -c 1" option is added only when the node exposes a firmware
						// version parameter whose Complete value is at least 0x2102.
						if (((IParamCollection)thisNode).TryGetParamBase(sFndCLIWrapper.ParameterKeys.PK_FIRMWARE_VERSION, out Parameters.IParameterBase fwVersion) && fwVersion is Parameters.FirmwareVersionParam fw && (fw.Complete >= 0x2102))
							extraFlags = " -c 1";

						DoEtherCatFwFlash(networkTree, networkPoller, nodeAddress, imageLocation, flashUtilPath, extraFlags);
					}
					break;
				default:
					throw new NotSupportedException();
				}
			} finally {
				// Runs whether flashing succeeded or threw, turning background and keep-alive
				// polling back on and restarting the poller.
				network.GetCliIPort().Adv.SetBackgroundPolling(true);
				OnProgress(null, RESUME_KEEP_ALIVE_POLLING_PERCENT);
				networkTree[nodeAddress.Network].KeepAlivePolling = true;
				OnProgress(null, RESUME_POLLING_PERCENT);
				networkPoller.Restart();
			}

			// Reached only when no exception escaped.
			if (thisNode.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_PLATFORM_ECAT_G2)
				thisNode.NodeAccessLevel.RequestSetDiagnosticAccessLevel(nodeAccessLevel);
		}

		/// <summary>
		/// Enters flash mode and runs the programmer for up to five minutes, then leaves flash mode
		/// and resumes polling. It throws if the programmer timed out or exited with a nonzero
		/// code.
		/// </summary>
		private void DoEtherCatFwFlash(INetworkTree networkTree, INetworkPoller networkPoller, NodeAddress nodeAddress, string imageLocation, string flashUtilPath, string extraFlags) {
			var network = networkTree[nodeAddress.Network];

			var networkCount = networkTree.Networks.Count;

			var networkNames = new System.Collections.Generic.List<string>();
			foreach (var _network in networkTree.Networks) {
				if (_network.GetCliIPort() != null)
					networkNames.Add(_network.Name);
			}

			networkPoller.Cancel();
			OnProgress("Entering flash mode");
			CliSystemManager.Instance.EnterFlashMode();

			#region Flash Utility
			var succeeded = false;
			using (var p = new Process()) {

			//Redirect the output stream of the child process
			p.EnableRaisingEvents = true;
			p.OutputDataReceived += Flash_OutputDataReceived;
			p.ErrorDataReceived += Flash_ErrorDataReceived;
			p.Exited += Flash_Exited;
			p.StartInfo.FileName = flashUtilPath;
			// The network name is passed as the port argument, and the image path is quoted so
			// spaces in it survive.
			p.StartInfo.Arguments = $"-t 1 -q -a \"{imageLocation}\" -p {network.Name} -v {extraFlags}";

			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.StartInfo.CreateNoWindow = true;

			OnProgress("Flashing...");
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();

			// WaitForExit returns false on the five-minute timeout; the process is then killed and
			// waited on, so it has ended before the using block disposes it.
			succeeded = p.WaitForExit((int)TimeSpan.FromMinutes(5).TotalMilliseconds);
			if (!succeeded) {
				p.Kill();
				p.WaitForExit();
			} else
				succeeded = p.ExitCode == 0;
			}
			#endregion

			OnProgress("Exiting flash mode");
			CliSystemManager.Instance.ExitFlashMode();

			network.GetCliIPort().Adv.SetBackgroundPolling(true);

			OnProgress(null, RESUME_KEEP_ALIVE_POLLING_PERCENT);
			networkTree[nodeAddress.Network].KeepAlivePolling = true;
			OnProgress(null, RESUME_POLLING_PERCENT);
			networkPoller.Restart();

			if (!succeeded) {
				OnProgress("Flashing...", didFail: true);
				throw new InvalidOperationException("Flash Failed");
			}
		}

		private void Flash_Exited(object sender, EventArgs e) {
		}

		private void Flash_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
		}

		/// <summary>
		/// A line such as "PROGRESS:50%" splits on ':' and '%' into "PROGRESS", "50" and "", so
		/// parts[1] holds the percentage. It is scaled into 80 points starting at 10: 0 gives 10,
		/// 50 gives 50 and 100 gives 90.
		/// </summary>
		private void Flash_OutputDataReceived(object sender, DataReceivedEventArgs e) {
			if (e.Data?.StartsWith("PROGRESS:") == true) {
				var parts = e.Data.Split(new[] { ':', '%' });
				var x = int.Parse(parts[1]);
				x = (int)(x / 100.0 * 80) + FIRMWARE_UPDATE_START_PERCENT;
				OnProgress(null, x);
			}
		}

		/// <summary>
		/// stage is null for percentage-only updates, and percent is null for stage-only messages.
		/// </summary>
		protected virtual void OnProgress(string stage, int? percent = default, bool didFail = false) => m_progress.Invoke(this, new ProgressEventArgs(stage, percent, didFail));
	}
}
