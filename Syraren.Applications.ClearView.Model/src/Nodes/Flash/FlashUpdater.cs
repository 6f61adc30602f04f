/*
 * Updates a node's firmware by running an external flashing executable chosen by node ID, and
 * reads image header fields by running the legacy tool under a short timeout. Flash checks the
 * image and the tool, and quiets the node's network. It then hands off to one of three private
 * runners that wrap the tool run in EnterFlashMode and ExitFlashMode, and finally restores
 * keep-alive polling (also when a step throws) and the access level. Handlers on the child
 * process's redirected output turn tool lines into Progress or HeaderInfo weak events. All
 * percentages share one scale: fixed steps for setup and teardown, and tool output mapped into
 * the 10 to 90 band.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Applications.ClearView.Model.Ports.Syraren;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Flash
{
    /// <summary>
    /// Carries one progress report. Stage is null when only the percentage changes, Percent is null
    /// when only a stage label is sent, and Failed is true only for the reports raised just before
    /// Flash or GetRomHeaderAsync throws.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string stage, int? percent = default(int?), bool failed = false)
        {
            Stage = stage;
            Percent = percent;
            Failed = failed;
        }

        public int? Percent { get; }
        public string Stage { get; }
        public bool Failed { get; }
    }

    /// <summary>
    /// Holds one name/value pair parsed from a tool line of the form name=value, both trimmed and
    /// non-blank. The one exception is the timeout case in GetRomHeaderAsync, where Data is empty.
    /// </summary>
    public class HeaderInfoEventArgs : EventArgs
    {
        public HeaderInfoEventArgs(string item, string data)
        {
            Item = item;
            Data = data;
        }

        public string Item { get; }
        public string Data { get; }
    }

    public class FlashUpdater
    {
        ~FlashUpdater()
        {
            m_progress.Dispose();
            m_headerInfo.Dispose();
        }
        public IWeakEvent<ProgressEventArgs> Progress => m_progress; // Accessor for Observer pattern

        public IWeakEvent<HeaderInfoEventArgs> HeaderInfo => m_headerInfo; // Accessor for Observer pattern

        /// <summary>
        /// Checks the installed location first, then the build-relative path three folders above
        /// the application base directory; Flash resolves the path in the same order. Node IDs not
        /// listed fall through to true, so true does not mean Flash supports the node: Flash throws
        /// NotImplementedException for those IDs only after polling has been turned off.
        /// </summary>
        public static bool FlashUtilityPresent(sFndCLIWrapper.cliNodeIds nodeID)
        {
            switch (nodeID)
            {
                case sFndCLIWrapper.cliNodeIds.NODEID_EC:
                case sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE:
                    if (!File.Exists(INSTALLED_EC_IP_FLASH_PROGRAMMER) &&
                        !File.Exists(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_EC_IP_FLASH_PROGRAMMER))))
                    {
                        return false;
                    }

                    break;

                case sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB:
                    if (!File.Exists(INSTALLED_IO_HUB_FLASH_PROGRAMMER) &&
                        !File.Exists(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_IO_HUB_FLASH_PROGRAMMER))))
                    {
                        return false;
                    }

                    break;
                case sFndCLIWrapper.cliNodeIds.NODEID_CS:
                case sFndCLIWrapper.cliNodeIds.NODEID_CP:
                case sFndCLIWrapper.cliNodeIds.NODEID_IP:
                    if (!File.Exists(INSTALLED_SC_MC_FLASH_PROGRAMMER) &&
                        !File.Exists(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_SC_MC_FLASH_PROGRAMMER))))
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Runs synchronously and blocks while the tool runs: up to five minutes for NODEID_EC,
        /// NODEID_IP_NATIVE, NODEID_CS, NODEID_CP and NODEID_IP, and 45 seconds for NODEID_IP_HUB.
        /// The tool check uses the active node's ID, while the node actually flashed is looked up
        /// by nodeAddress and switched on its own ID.
        /// </summary>
        public void Flash(INetworkTree networkTree, INetworkPoller networkPoller, NodeAddress nodeAddress, string imageLocation)
        {
            // Get the firmware file
            if (!File.Exists(imageLocation))
            {
                // Reports the failed stage and then throws; no polling has been changed yet, so
                // nothing needs undoing.
                OnProgress($"Checking File '{imageLocation}'", didFail: true);
                throw new FileNotFoundException("Flash Failed", imageLocation);
            }

            // Get the flash utility
            if (networkTree.ActiveNode == null || !FlashUtilityPresent(networkTree.ActiveNode.NodeID))
            {
                OnProgress("Finding Flash Utility", didFail: true);
                throw new FileNotFoundException("Flash Failed", "Flash Utility");
            }

            // Scope acquisition, keep-alive polling and the poller are shut down in that order
            // before any tool runs. A null Scope skips only the first step.
            networkTree.ActiveNode.Scope?.StopDataAcquisition();

            // A null stage makes a percent-only report; 3 and 4 come before the tool, and 95 and
            // 98 after it.
            OnProgress(null, STOP_KEEP_ALIVE_POLLING_PERCENT);

            var network = networkTree[nodeAddress.Network];
            // Only the flashed node's network loses keep-alive polling; other networks keep
            // theirs.
            network.KeepAlivePolling = false;

            OnProgress(null, STOP_POLLING_PERCENT);

            networkPoller.Cancel();

            // Built from the node number cast to ushort and used only for the StartBootLoader call
            // in the NODEID_CS, NODEID_CP and NODEID_IP branch.
            var cliNetAccess = new sFndCLIWrapper.cliNetAccess((ushort)nodeAddress.Node);
            INode node = null;
            var level = default(sFndCLIWrapper.cliNodeAccessLevel);
            try
            {
                // First throws InvalidOperationException when no node on the network has this
                // address, by which point polling has already been stopped; the finally below
                // still turns keep-alive polling back on.
                node = network.Nodes.First(x => x.Address == nodeAddress);

                // Read before flashing so the same level can be requested again for NODEID_EC and
                // NODEID_IP_NATIVE at the end.
                level = node.NodeAccessLevel.Current;

                // The leading space is needed because the runners append extraFlags directly. The
                // NODEID_IP_HUB branch replaces this value and the bootloader branch clears it.
                var deviceArgs = " -c 1"; // Defaulting to Peripheral Tester channel 1
                var flashUtilityPath = "";

                switch (node.NodeID)
                {
                    case sFndCLIWrapper.cliNodeIds.NODEID_EC:
                    case sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE:
                        flashUtilityPath = INSTALLED_EC_IP_FLASH_PROGRAMMER;
                        if (!File.Exists(flashUtilityPath))
                        {
                            flashUtilityPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_EC_IP_FLASH_PROGRAMMER));
                            if (!File.Exists(flashUtilityPath))
                            {
                                throw new FileNotFoundException("Could not locate Serial Flash Programmer.");
                            }
                        }
                        DoFwFlash(networkTree, nodeAddress, imageLocation, flashUtilityPath, deviceArgs);
                        break;

                    case sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB:
                        flashUtilityPath = INSTALLED_IO_HUB_FLASH_PROGRAMMER;
                        if (!File.Exists(flashUtilityPath))
                        {
                            flashUtilityPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_IO_HUB_FLASH_PROGRAMMER));
                            if (!File.Exists(flashUtilityPath))
                            {
                                throw new FileNotFoundException("Could not locate EF2 Programmer.");
                            }
                        }

                        deviceArgs = " -v 1"; // Default to Formatter0

                        DoEf2FwFlash(networkTree, nodeAddress, imageLocation, flashUtilityPath, deviceArgs);
                        break;

                    case sFndCLIWrapper.cliNodeIds.NODEID_CS:
                    case sFndCLIWrapper.cliNodeIds.NODEID_CP:
                    case sFndCLIWrapper.cliNodeIds.NODEID_IP:
                     flashUtilityPath = INSTALLED_SC_MC_FLASH_PROGRAMMER;
                        if (!File.Exists(flashUtilityPath))
                        {
                            flashUtilityPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_SC_MC_FLASH_PROGRAMMER));
                            if (!File.Exists(flashUtilityPath))
                            {
                                throw new FileNotFoundException("Could not locate Serial Flash Programmer.");
                            }
                        }
                        // The tool runs only when StartBootLoader returns eCliSuccess. Any other code
                        // is reported as a failed stage and thrown, as a failed tool run is.
                        if (cliNetAccess.StartBootLoader() == sFndCLIWrapper.cliCNErrCode.MN_OK)
                        {
                            deviceArgs = ""; // Start bootloader puts Node 1 in the flash mode

                            DoLegacyFwFlash(networkTree, nodeAddress, imageLocation, flashUtilityPath, deviceArgs);
                        }
                        else
                        {
                            OnProgress("Starting bootloader", didFail: true);
                            throw new InvalidOperationException("Flash Failed");
                        }
                        break;

                    // Unlisted node IDs throw here, after scope, keep-alive polling and the poller
                    // have already been stopped; the finally below turns keep-alive polling back on.
                    default:
                        throw new NotImplementedException(string.Format(
                            "Flash is not currently supported for Node ID: {0}", node.NodeID));
                }
            }
            finally
            {
                // Only need the node not in alert to start polling, because it will already be stopped polling for the EF2
                if (node?.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB)
                {
                    // Keep-alive polling is switched back on for every family except NODEID_IP_HUB.
                    OnProgress(null, RESUME_KEEP_ALIVE_POLLING_PERCENT);
                    networkTree[nodeAddress.Network].KeepAlivePolling = true;
                }
            }

            // Reported for every family once its branch has run without throwing.
            OnProgress(null, RESUME_POLLING_PERCENT);

            if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC ||
                node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE)
            {
                // Requests the access level captured before the flash, only for NODEID_EC and
                // NODEID_IP_NATIVE.
                node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(level);
            }
        }
        /// <summary>
        /// The caller owns headerParsedTcs and must complete it with true once it has the header
        /// data it needs. The Exited handler completes it with false, and because both use
        /// TrySetResult the first result wins. Returns false at once when the process fails to
        /// start; otherwise it returns the task's result after killing the tool.
        /// </summary>
        public async Task<bool> GetRomHeaderAsync(string imageLocation, TaskCompletionSource<bool> headerParsedTcs)
        {
            if (!File.Exists(imageLocation))
            {
                OnProgress($"Checking File '{imageLocation}'", didFail: true);
                throw new FileNotFoundException("Rom File Not Found", imageLocation);
            }

            // Always uses the NODEID_CS/NODEID_CP/NODEID_IP tool, whatever the image is for, found
            // installed-first and then build-relative.
            var flashUtilityPath = INSTALLED_SC_MC_FLASH_PROGRAMMER;
            if (!File.Exists(flashUtilityPath))
            {
                flashUtilityPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, DEBUG_SC_MC_FLASH_PROGRAMMER));
                if (!File.Exists(flashUtilityPath))
                {
                    throw new FileNotFoundException("Could not locate Serial Flash Programmer.");
                }
            }
            using var flashProcess = new Process();
            // Without EnableRaisingEvents, Exited would not fire, and nothing here would complete
            // the task with false when the tool ends on its own.
            flashProcess.EnableRaisingEvents = true;
            flashProcess.OutputDataReceived += Flash_HeaderInfoReceived;
            flashProcess.ErrorDataReceived += Flash_ErrorDataReceived;
            flashProcess.Exited += (s, e) => headerParsedTcs.TrySetResult(false);
            flashProcess.StartInfo.FileName = flashUtilityPath;
            // Example: image C:\fw\a.bin gives -f "C:\fw\a.bin" -p 0 -i. The quotes keep a path
            // with spaces as one argument.
            flashProcess.StartInfo.Arguments = $"-f \"{imageLocation}\" -p 0 -i";
            flashProcess.StartInfo.UseShellExecute = false;
            flashProcess.StartInfo.RedirectStandardOutput = true;
            flashProcess.StartInfo.RedirectStandardError = true;
            flashProcess.StartInfo.CreateNoWindow = true;
            if (!flashProcess.Start())
            {
                TekLogger.LogError("Failed to start flash process.");
                return false;
            }
            // Asynchronous reads can only begin after Start. Both streams are drained, so the tool
            // cannot stall on a full pipe.
            flashProcess.BeginOutputReadLine();
            flashProcess.BeginErrorReadLine();
            // The 2000 ms delay races the task; only if the delay finishes first does the timeout
            // branch run.
            var timeout = Task.Delay(2000);

            var finished = await Task.WhenAny(headerParsedTcs.Task, timeout).ConfigureAwait(false);
            if (finished != headerParsedTcs.Task)
            {
                TekLogger.LogError("Timed out waiting for header info");
                // On timeout, listeners still receive a Processor item, with empty Data.
                m_headerInfo?.Invoke(this, new HeaderInfoEventArgs("Processor", ""));
            }

            // Unregister receiving Header Info
            flashProcess.OutputDataReceived -= Flash_HeaderInfoReceived;
            // The handlers are removed before the kill, so lines from the dying tool no longer
            // reach HeaderInfo or the error log.
            flashProcess.ErrorDataReceived -= Flash_ErrorDataReceived;

            try
            {
                // HasExited and Kill can throw if the process state changes under them. The catch
                // only logs, so the method still goes on to return the task's result.
                if (!flashProcess.HasExited)
                {
                    flashProcess.Kill();
                }
            }
            catch (Exception e)
            {
                TekLogger.LogError($"Could not kill flash process: {e.Message}");
            }
            // After a successful Kill, Exited fires and completes the task with false if nothing
            // set it first, so this await ends. It returns true only when the caller set it.
            return await headerParsedTcs.Task;
        }
        /// <summary>
        /// Puts the shared CliSystemManager into flash mode, runs the tool, and waits for it.
        /// ExitFlashMode runs after the wait whether the tool finished or timed out; a tool that
        /// timed out or ended with an error code then makes it throw.
        /// </summary>
        private void DoFwFlash(INetworkTree networkTree, NodeAddress nodeAddress, string imageLocation, string flashUtilPath, string extraFlags)
        {
            _ = networkTree[nodeAddress.Network];

            _ = networkTree.Networks.Count;

            // Holds names of the networks that have a CLI port, in network order. Indexing it by
            // nodeAddress.Network requires that number to equal the network's position among
            // port-bearing networks; otherwise ArgumentOutOfRangeException is thrown.
            var portsFound = new System.Collections.Generic.List<string>(); // list of ports on this system

            foreach (var network in networkTree.Networks)
            {
                if (network.GetCliIPort() != null)
                {
                    portsFound.Add(network.Name);
                }
            }

            OnProgress("Entering flash mode");
            CliSystemManager.Instance.EnterFlashMode();

            using var flashProcess = new Process();
            flashProcess.EnableRaisingEvents = true;
            flashProcess.OutputDataReceived += Flash_OutputDataReceived;
            flashProcess.ErrorDataReceived += Flash_ErrorDataReceived;
            flashProcess.Exited += Flash_Exited;
            flashProcess.StartInfo.FileName = flashUtilPath;
            // Example: image C:\fw\a.bin, port name P1 and extraFlags " -c 1" give -t 1 -q -a
            // "C:\fw\a.bin" -p P1 -v  -c 1. The two spaces come from the literal plus the flag's
            // own leading space.
            flashProcess.StartInfo.Arguments = @"-t 1 -q -a """ + imageLocation + @""" -p " + portsFound[nodeAddress.Network] + " -v " + extraFlags;
            flashProcess.StartInfo.UseShellExecute = false;
            flashProcess.StartInfo.RedirectStandardOutput = true;
            flashProcess.StartInfo.RedirectStandardError = true;
            flashProcess.StartInfo.CreateNoWindow = true;

            OnProgress("Flashing...");
            flashProcess.Start();
            flashProcess.BeginOutputReadLine();
            flashProcess.BeginErrorReadLine();
            // Blocks up to 300000 ms (five minutes). On timeout it logs, stops the tool, waits for
            // it to end and carries on to leave flash mode.
            if (!flashProcess.WaitForExit(300000))
            {
                TekLogger.LogError("Timed out waiting for flash to complete");
                flashProcess.Kill();
                flashProcess.WaitForExit();
            }

            // Detaching the handlers means later output from this process raises no more progress
            // after the method returns.
            flashProcess.OutputDataReceived -= Flash_OutputDataReceived;
            flashProcess.ErrorDataReceived -= Flash_ErrorDataReceived;
            flashProcess.Exited -= Flash_Exited;


            OnProgress("Exiting flash mode");
            CliSystemManager.Instance.ExitFlashMode();

            // A killed tool or one that ends with an error code has not flashed the node.
            if (flashProcess.ExitCode != 0)
            {
                OnProgress("Flashing...", didFail: true);
                throw new InvalidOperationException("Flash Failed");
            }
        }
        /// <summary>
        /// Follows the same sequence as DoFwFlash, with its own argument layout and a 45000 ms
        /// limit.
        /// </summary>
        private void DoEf2FwFlash(INetworkTree networkTree, NodeAddress nodeAddress, string imageLocation, string flashUtilPath, string extraFlags)
        {
            _ = networkTree[nodeAddress.Network];

            _ = networkTree.Networks.Count;

            var portsFound = new System.Collections.Generic.List<string>(); // list of ports on this system

            foreach (var network in networkTree.Networks)
            {
                if (network.GetCliIPort() != null)
                {
                    portsFound.Add(network.Name);
                }
            }

            OnProgress("Entering flash mode");
            CliSystemManager.Instance.EnterFlashMode();

            using var flashProcess = new Process();
            flashProcess.EnableRaisingEvents = true;
            flashProcess.OutputDataReceived += Flash_OutputDataReceived;
            flashProcess.ErrorDataReceived += Flash_ErrorDataReceived;
            flashProcess.Exited += Flash_Exited;
            flashProcess.StartInfo.FileName = flashUtilPath;
            // Example: with extraFlags " -v 1" the arguments are -a "C:\fw\a.bin" -p P1  -v 1,
            // again with a doubled space before the flag.
            flashProcess.StartInfo.Arguments = @"-a """ + imageLocation + @""" -p " + portsFound[nodeAddress.Network] + " " + extraFlags;
            flashProcess.StartInfo.UseShellExecute = false;
            flashProcess.StartInfo.RedirectStandardOutput = true;
            flashProcess.StartInfo.RedirectStandardError = true;
            flashProcess.StartInfo.CreateNoWindow = true;

            OnProgress("Flashing...");
            flashProcess.Start();
            flashProcess.BeginOutputReadLine();
            flashProcess.BeginErrorReadLine();
            if (!flashProcess.WaitForExit(45000))
            {
                TekLogger.LogError("Timed out waiting for flash to complete");
                flashProcess.Kill();
                flashProcess.WaitForExit();
            }

            flashProcess.OutputDataReceived -= Flash_OutputDataReceived;
            flashProcess.ErrorDataReceived -= Flash_ErrorDataReceived;
            flashProcess.Exited -= Flash_Exited;

            OnProgress("Exiting flash mode");
            CliSystemManager.Instance.ExitFlashMode();

            // A killed tool or one that ends with an error code has not flashed the node.
            if (flashProcess.ExitCode != 0)
            {
                OnProgress("Flashing...", didFail: true);
                throw new InvalidOperationException("Flash Failed");
            }
        }
        /// <summary>
        /// Called only after StartBootLoader succeeded. extraFlags is empty here, so the arguments
        /// end in a trailing space after the port name, for example -f "C:\fw\a.bin" -p P1 followed
        /// by a space. The five-minute limit applies.
        /// </summary>
        private void DoLegacyFwFlash(INetworkTree networkTree, NodeAddress nodeAddress, string imageLocation, string flashUtilPath, string extraFlags)
        {
            _ = networkTree[nodeAddress.Network];

            _ = networkTree.Networks.Count;

            var portsFound = new System.Collections.Generic.List<string>(); // list of ports on this system

            foreach (var network in networkTree.Networks)
            {
                if (network.GetCliIPort() != null)
                {
                    portsFound.Add(network.Name);
                }
            }

            OnProgress("Entering flash mode");
            CliSystemManager.Instance.EnterFlashMode();

            using var flashProcess = new Process();
            flashProcess.EnableRaisingEvents = true;
            flashProcess.OutputDataReceived += Flash_OutputDataReceived;
            flashProcess.ErrorDataReceived += Flash_ErrorDataReceived;
            flashProcess.Exited += Flash_Exited;
            flashProcess.StartInfo.FileName = flashUtilPath;
            flashProcess.StartInfo.Arguments = @"-f """ + imageLocation + @""" -p " + portsFound[nodeAddress.Network] + " " + extraFlags;
            flashProcess.StartInfo.UseShellExecute = false;
            flashProcess.StartInfo.RedirectStandardOutput = true;
            flashProcess.StartInfo.RedirectStandardError = true;
            flashProcess.StartInfo.CreateNoWindow = true;

            OnProgress("Flashing...");
            flashProcess.Start();
            flashProcess.BeginOutputReadLine();
            flashProcess.BeginErrorReadLine();
            if (!flashProcess.WaitForExit(300000))
            {
                TekLogger.LogError("Timed out waiting for flash to complete");
                flashProcess.Kill();
                flashProcess.WaitForExit();
            }

            flashProcess.OutputDataReceived -= Flash_OutputDataReceived;
            flashProcess.ErrorDataReceived -= Flash_ErrorDataReceived;
            flashProcess.Exited -= Flash_Exited;


            OnProgress("Exiting flash mode");
            CliSystemManager.Instance.ExitFlashMode();

            // A killed tool or one that ends with an error code has not flashed the node.
            if (flashProcess.ExitCode != 0)
            {
                OnProgress("Flashing...", didFail: true);
                throw new InvalidOperationException("Flash Failed");
            }
        }
        /// <summary>
        /// The runners detect completion with WaitForExit, not through this handler.
        /// </summary>
        private void Flash_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Logs every stderr line as an error with an ERR: prefix, including the null that marks
        /// end of stream.
        /// </summary>
        private void Flash_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            TekLogger.LogError("ERR: " + e.Data);
        }
        /// <summary>
        /// Lines starting with PROGRESS:, in any case, become percent-only Progress reports. Every
        /// other line is logged as a warning, including the end-of-stream null.
        /// </summary>
        private void Flash_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data?.StartsWith("PROGRESS:", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                // Splitting on both ':' and '%' isolates the number: "PROGRESS: 50%" gives
                // "PROGRESS", " 50" and "". NumberStyles.Integer accepts the leading space.
                var sep = new char[] { ':', '%' };
                var splitString = Array.Empty<string>();
                // Data is non-empty here because StartsWith matched, so the split always runs and
                // index 1 exists, as an empty string for a bare "PROGRESS:".
                if (!string.IsNullOrEmpty(e?.Data))
                {
                    splitString = e.Data.Split(sep);
                }

                // Text that does not parse counts as 0, which reports 10.
                if (!int.TryParse(splitString[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent))
                {
                    percent = 0;
                }
                // Maps the tool's 0 to 100 onto 10 to 90. For 50: (int)(0.5 * 80) = 40, plus 10 =
                // 50. An input of 100 gives 90; inputs are not clamped, so 150 gives 130.
                percent = ((int)(((percent / 100.0) * 80))) + FIRMWARE_UPDATE_START_PERCENT;

                OnProgress(null, percent);
            }
            else
            {
                TekLogger.LogWarn("FlashOutput: " + e.Data);
            }
        }
        /// <summary>
        /// Splits on the first '=' only, so "Version = 1.2=b" yields item "Version" and data
        /// "1.2=b". Lines with no '=', a blank side, or null Data at end of stream raise nothing.
        /// </summary>
        private void Flash_HeaderInfoReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e?.Data))
            {
                var separator = '=';
                var splitString = e.Data.Split(separator, 2);
                if (splitString.Length < 2 ||
                    string.IsNullOrWhiteSpace(splitString[0]) ||
                    string.IsNullOrWhiteSpace(splitString[1]))
                {
                    return;
                }
                m_headerInfo?.Invoke(this, new HeaderInfoEventArgs(splitString[0].Trim(), splitString[1].Trim()));
            }
        }
        /// <summary>
        /// Every progress report, failures included, goes through this virtual method, so an
        /// override sees them all.
        /// </summary>
        protected virtual void OnProgress(string stage, int? percent = null, bool didFail = false)
        {
            m_progress.Invoke(this, new ProgressEventArgs(stage, percent, didFail));
        }
        readonly WeakEvent<ProgressEventArgs> m_progress = new WeakEvent<ProgressEventArgs>(); // This Object's Event
        readonly WeakEvent<HeaderInfoEventArgs> m_headerInfo = new WeakEvent<HeaderInfoEventArgs>(); // This Object's Event
        /// <summary>
        /// The special folder path ends with a trailing backslash, so the tool paths below append
        /// their relative parts directly.
        /// </summary>
        private static readonly string CLEARVIEW_INSTALL_PATH = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Syraren\ClearView 3.0\";

        /// <summary>
        /// These are fixed points on the progress scale for steps outside the tool run. The tool's
        /// own output fills 10 to 90, through FIRMWARE_UPDATE_START_PERCENT and the factor of 80 in
        /// Flash_OutputDataReceived.
        /// </summary>
        private const int STOP_KEEP_ALIVE_POLLING_PERCENT = 3;
        private const int STOP_POLLING_PERCENT = 4;
        private const int FIRMWARE_UPDATE_START_PERCENT = 10;
        private const int EXIT_SERIAL_MODE_PERCENT = 90;
        private const int RESUME_KEEP_ALIVE_POLLING_PERCENT = 95;
        private const int RESUME_POLLING_PERCENT = 98;

        private static readonly string INSTALLED_EC_IP_FLASH_PROGRAMMER = CLEARVIEW_INSTALL_PATH + @"Flash Utilities\serial_flash_programmer.exe";
        /// <summary>
        /// The build-relative paths are combined with AppContext.BaseDirectory, three folders up,
        /// and are used only when the installed file is missing.
        /// </summary>
        private const string DEBUG_EC_IP_FLASH_PROGRAMMER = @"..\..\..\Flash Utilities\serial_flash_programmer.exe";

        private static readonly string INSTALLED_IO_HUB_FLASH_PROGRAMMER = CLEARVIEW_INSTALL_PATH + @"Flash Utilities\IOHubFirmwareUpdater.exe";
        private const string DEBUG_IO_HUB_FLASH_PROGRAMMER = @"..\..\..\Flash Utilities\IOHubFirmwareUpdater.exe";

        private static readonly string INSTALLED_SC_MC_FLASH_PROGRAMMER = CLEARVIEW_INSTALL_PATH + @"Flash Utilities\LegacyFlashUpdater.exe";
        private const string DEBUG_SC_MC_FLASH_PROGRAMMER = @"..\..\..\Flash Utilities\LegacyFlashUpdater.exe";
    }
}
