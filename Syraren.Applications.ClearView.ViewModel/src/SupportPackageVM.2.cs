/*
 * Builds a diagnostic ZIP archive for the application and its connected nodes.
 * GenerateSupportPackage asks the user for a target path, then calls the Save* steps in a fixed
 * order, each adding entries to the same archive: window captures, the log file, trace dumps,
 * auto-tune logs, scope data, per-node state files, WMI hardware details and stored messages.
 * Steps that must write to disk first place files in a shared temporary folder, which is removed
 * once the archive is closed. Failures are collected in m_errorMessages and shown together in one
 * message box at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class SupportPackageVM
    {
        private const string FileExtension = ".zip";
        private static readonly string[] FileFilter = { "ZIP Files (*.zip)|*.zip" };
        /// <summary>
        /// Keys become the archive entry names for the captured window images, and each encoder
        /// holds one image ready to be saved.
        /// </summary>
        private readonly IDictionary<string, BmpBitmapEncoder> m_windowImages;
        private readonly IEnumerable<INode> m_nodes;
        /// <summary>
        /// Holds the failure texts of one GenerateSupportPackage call. It is cleared at the start
        /// of each call so messages from an earlier run are not shown again.
        /// </summary>
        private readonly IList<string> m_errorMessages = new List<string>();
        private readonly IRecentFileManager m_recentFileManager;
        /// <summary>
        /// Scope data as CSV text. When it is null, no scope file is added to the package.
        /// </summary>
        private readonly string? m_scopeData;

        /// <summary>
        /// Takes the node list from the application's network tree. The internal overload accepts
        /// any node collection instead.
        /// </summary>
        public SupportPackageVM(IDictionary<string, BmpBitmapEncoder> windowImages, string? scopeData)
            : this(windowImages, scopeData, ClearView.Instance.NetworkTree.Nodes)
        {
        }

        internal SupportPackageVM(IDictionary<string, BmpBitmapEncoder> windowImages, string? scopeData, IEnumerable<INode> nodes)
        {
            m_windowImages = windowImages;
            m_scopeData = scopeData;
            m_nodes = nodes;

            // The manager shows the save prompt and keeps the chosen path in ActiveFile, which
            // GenerateSupportPackage reads after PromptSave.
            m_recentFileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "RecentSupportPackageFiles", 1, Environment.SpecialFolder.CommonApplicationData, true);
        }

        public void GenerateSupportPackage()
        {
            m_errorMessages.Clear();
            var result = m_recentFileManager.PromptSave(string.Empty, FileExtension);
            if (result == Result.Cancel)
            {
                return;
            }

            // A prompt that was not cancelled can still leave no active file. That case is
            // reported as a warning, and nothing is written.
            if (m_recentFileManager.ActiveFile == null)
            {
                App.ShowMessageBox(new MessageBoxParamGroup("Support Package could not be saved", "Support Package Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK));
                return;
            }

            // Every run uses the same fixed folder name under the temp path. It is created if
            // absent and deleted with all its contents in the finally block.
            string tempDir = Path.Join(Path.GetTempPath(), "Syraren_Support");
            Directory.CreateDirectory(tempDir);

            try
            {
                // FileMode.Create truncates any existing file at the chosen path. The using
                // declarations dispose the archive before the file stream when the try block ends.
                // This writes the ZIP central directory before the file closes and before the temp
                // folder is deleted.
                using var fileStream = new FileStream(m_recentFileManager.ActiveFile, FileMode.Create);
                using var mStream = new ZipArchive(fileStream, ZipArchiveMode.Create, true);
                // The steps run in sequence. An exception raised outside AddItemToArchive skips
                // all later steps, but the partial archive is still closed and the failure joins
                // the message list.
                SaveWindowImages(mStream); // Save the window captures
                SaveLogFile(mStream); // Save the log file
                SaveTraceDumpFiles(mStream);    // Save the crash dump files
                SaveAutoTuneLogs(mStream);  // Save the Autotune log files
                SaveScopeData(tempDir, mStream);
                SaveNodeStateFiles(tempDir, mStream);
                SaveHardwareInfo(mStream);  // Write out the hardware information files
                SaveMessages(tempDir, mStream);
            }
            catch (Exception e)
            {
                m_errorMessages.Add("*** Failed creating zip file '" + m_recentFileManager.ActiveFile + "'. Err: " + e.Message);
            }
            finally
            {
                // Ensure any files that were temporarily saved are deleted. 
                Directory.Delete(tempDir, true);

                // Per-file failures and a failure of the whole archive both reach the user here,
                // joined one per line.
                if (m_errorMessages.Any())
                {
                    App.ShowMessageBox(new MessageBoxParamGroup(string.Join('\n', m_errorMessages), "Support Package Error", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                }
            }
        }

        private void SaveWindowImages(ZipArchive archive)
        {   // Save the window capture images to the archive.
            // Each encoder is saved to memory first, and the bytes are then copied into the entry,
            // so the entry receives the full encoded image in one write.
            foreach (var (fileName, encoder) in m_windowImages)
            {
                var entry = archive.CreateEntry(fileName);
                using var memStream = new MemoryStream();
                encoder.Save(memStream);
                using var entryStream = entry.Open();
                var bytes = memStream.ToArray();
                entryStream.Write(bytes, 0, bytes.Length);
            }
        }

        private void SaveLogFile(ZipArchive archive)
        {   // Save the log file to the archive
            // Only the file name is kept as the entry name, so the log sits at the archive root.
            var name = Path.GetFileName(App.Instance.LogFilePath);
            AddItemToArchive(archive, App.Instance.LogFilePath, name);
        }

        private void SaveTraceDumpFiles(ZipArchive archive)
        {   // Save the Dump files to the archive
            // Checks 30 fixed candidate names, devices 0 to 2 with files 0 to 9, for example
            // MNUserDriver1-4.dat. Names that do not exist are skipped without an error.
            for (int dev = 0; dev <= 2; dev++)
            {
                for (int file = 0; file <= 9; file++)
                {
                    var dumpName = $"MNUserDriver{dev}-{file}.dat";
                    // Dump files are looked up in a Syraren folder under the temp path. That
                    // folder is not the Syraren_Support folder used for temporary package files.
                    var dumpFile = Path.GetTempPath() + "\\Syraren\\" + dumpName;

                    if (File.Exists(dumpFile))
                    {
                        LoggerFactorySingleton.Instance.CreateLogger<SupportPackageVM>().LogDebug("Adding dump file '{DumpFile}'", dumpFile);
                        AddItemToArchive(archive, dumpFile, dumpName);
                    }
                }
            }
        }

        private void SaveAutoTuneLogs(ZipArchive archive)
        {   // Save the Autotune logs
            // Auto-tune logs are looked for beside the main log file. If the directory is empty or
            // whitespace, no search is made.
            var logPath = Path.GetDirectoryName(App.Instance.LogFilePath);
            if (!string.IsNullOrWhiteSpace(logPath))
            {
                // Only the top level of the log directory is listed, and the prefix match ignores
                // case, so a file named autotunelog.txt also qualifies.
                var logs = Directory.GetFiles(logPath).Where(f => Path.GetFileName(f).StartsWith("AutoTuneLog", StringComparison.InvariantCultureIgnoreCase));
                foreach (var log in logs)
                {
                    if (File.Exists(log))
                    {
                        var name = Path.GetFileName(log);
                        AddItemToArchive(archive, log, name);
                    }
                }
            }
        }

        private void SaveScopeData(string tempDir, ZipArchive archive)
        {
            // Only null skips the file. An empty string still produces an empty ScopeData.csv.
            if (m_scopeData != null)
            {
                var fileName = "ScopeData.csv";
                var scopeFile = Path.Join(tempDir, fileName);
                // The writer is closed before the file is added, so the archive reads the complete
                // text.
                var stream = new StreamWriter(scopeFile);
                stream.Write(m_scopeData);
                stream.Close();
                AddItemToArchive(archive, scopeFile, fileName);
            }

        }

        private void SaveNodeStateFiles(string tempDir, ZipArchive archive)
        {
            // Each node yields a configuration file, a parameter audit and a config report, plus
            // an extra parameter report for HWP_CLEARLINK_ECAT hardware. All of these names share
            // one prefix.
            foreach (var node in m_nodes)
            {
                node.TryGetParam(ParameterKeys.FIRMWARE_PARTNUM, out IParameter<string>? firmware);
                // Builds a format string whose {0} slot receives each file suffix. Splitting on
                // invalid file name characters and joining the pieces removes those characters
                // from the part number. A missing part number gives "Old FW P/N", whose slash is
                // removed the same way, giving "Old FW PN". Example: multi-address text 3 and part
                // number X/Y give "3-XY-{0}".
                string nameBase = $"{node.Address.MultiAddress}-{string.Concat((firmware?.Value ?? "Old FW P/N").Split(Path.GetInvalidFileNameChars()))}-" + "{0}";

                // Get platform serial number to put in the .mtr file name if it exists
                node.TryGetParam(ParameterKeys.PLATFORM_SERIAL_NUMBER, out IParameter<string>? serialNum);
                var modelSerial = serialNum?.Value ?? string.Empty;
                // Invalid file name characters are stripped from the serial. A missing or blank
                // serial falls back to NodeConfig.mtr as the suffix.
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    modelSerial = modelSerial.Replace(c.ToString(), string.Empty);
                }

                // Create the Node file name
                var nodeSaveName = string.Format(nameBase, string.IsNullOrWhiteSpace(modelSerial) ? "NodeConfig.mtr" : modelSerial + ".mtr");
                var mtrFile = Path.Join(tempDir, nodeSaveName);

                // Save the node's state to a file but do not change the address
                // Also, change the HW comm port so it does not exclude this node from being listed as an available M3 device elsewhere
                node.TryGetParam(ParameterKeys.MN_CURRENT_HW_COMM_PORT, out IParameter<uint>? hwCommport);
                // The port value is captured before ConfigurationSave and written back afterwards,
                // but only when the parameter exists and is writable.
                uint? tmp = hwCommport?.Value;
                node.ConfigurationSave(mtrFile);
                if (tmp != null && hwCommport != null && hwCommport.WriteAccess && hwCommport != null)
                {
                    hwCommport.ValueSetRequest((uint)tmp);
                }
                // ConfigurationSave takes a path, so the .mtr file is written to the temp folder
                // first and then copied into the archive.
                AddItemToArchive(archive, mtrFile, nodeSaveName);

                // Add .csv of the parameter audit information
                var auditName = string.Format(nameBase, "ParamAudit.csv");
                // The audit is written straight into a new archive entry. Disposing the writer
                // closes the entry stream before the next entry is created, as ZipArchive in
                // Create mode allows only one open entry at a time.
                using (var auditStream = new StreamWriter(archive.CreateEntry(auditName).Open()))
                {
                    CreateParameterAudit(node, auditStream);
                }

                // Add the configuration report
                var configReportName = string.Format(nameBase, "ConfigReport.txt");
                // The report view model writes to a path, so the report goes through the temp
                // folder like the .mtr file.
                var configReportTempFile = Path.Join(tempDir, configReportName);
                ConfigReportVM configReportVM = new ConfigReportVM(node);
                configReportVM.SaveConfigReport(configReportTempFile);
                AddItemToArchive(archive, configReportTempFile, configReportName);

                if (node.HardwarePlatform == cliMNOptionReg._hwPlatforms.HWP_CLEARLINK_ECAT)
                {
                    var ecReportName = string.Format(nameBase, "ecatParameterReport.txt");
                    var ecReportTempFile = Path.Join(tempDir, ecReportName);
                    EcReportVM ecReportVM = new EcReportVM(node);
                    ecReportVM.SaveEcParamReport(ecReportTempFile);
                    AddItemToArchive(archive, ecReportTempFile, ecReportName);
                }
            }
        }

        private void CreateParameterAudit(INode node, StreamWriter stream)
        {
            // The sep= line tells spreadsheet programs that honor it to split columns on tabs.
            stream.WriteLine("sep=\t");
            // The header reserves 31 field columns. Parameters with more or fewer fields simply
            // produce rows of a different length.
            stream.WriteLine($"Val(cfg)\tVal(App)\tKey\tP#\tConfig Report Group\tAccess Level\tR/O\tVolatile\tDescription{string.Concat(Enumerable.Repeat("\tField(*= hidden)", 31))}");
            IDictionary<ushort, IParameterVM> drParams = new Dictionary<ushort, IParameterVM>();
            IDictionary<ParameterKeys, IParameterVM> addrParams = new Dictionary<ParameterKeys, IParameterVM>();
            var vmFactory = ParamVMFactory.Instance;

            // A parameter enters the audit only if its drive index is not ushort.MaxValue and the
            // factory can create its view model. Both dictionaries use Add, so a repeated drive
            // index or key throws and ends the whole package run through the catch in
            // GenerateSupportPackage.
            foreach (var param in node.Parameters)
            {
                var driveIndex = param.DriveParamIndex();
                if (driveIndex != ushort.MaxValue)
                {
                    (bool success, IParameterVM driveParamVM) = vmFactory.TryCreate(node, param);
                    if (success)
                    {
                        drParams.Add(driveIndex, driveParamVM);
                        addrParams.Add(param.ParameterKey, driveParamVM);
                    }
                }
            }

            // Rows are written group by group in enum order. Parameters in NO_GROUP never appear
            // in this part of the sheet.
            foreach (ParamGroups? grp in Enum.GetValues(typeof(ParamGroups)))
            {
                if (grp == null || grp == ParamGroups.NO_GROUP)
                {
                    continue;
                }

                // Move through the parameters by order of group. Doing this eliminates the blank lines in the audit sheet
                foreach ((ParameterKeys key, IParameterVM param) in addrParams)
                {
                    if (param.ParamGroup != grp)
                    {
                        continue;
                    }

                    // The same view model is read twice, first in Application mode and then in
                    // Drive mode, so the first two columns show the value in each representation.
                    // The view model is left in Drive mode afterwards.
                    param.ParamViewMode = ParamViewModeEnum.Application;
                    var appValue = new StringBuilder(param.Value + (string.IsNullOrWhiteSpace(param.Units) ? string.Empty : " (" + param.Units + ")"));

                    param.ParamViewMode = ParamViewModeEnum.Drive;
                    appValue.Append("\t" + param.Value + (string.IsNullOrWhiteSpace(param.Units) ? string.Empty : " (" + param.Units + ")"));
                    appValue.Append($"\t{key}");
                    appValue.Append($"\t{param.DriveParamIndex}");
                    appValue.Append($"\t{grp}");
                    appValue.Append($"\t{param.AccessLevel}");
                    // These columns hold inverted flags: R/O is true when the parameter cannot be
                    // modified, and Volatile is true when it is not non-volatile.
                    appValue.Append("\t" + (param.CanModify ? "false" : "true"));
                    appValue.Append("\t" + (param.NonVolatile ? "false" : "true"));
                    appValue.Append($"\t{param.Label}");

                    var fields = param.GetAllFields();
                    if (fields.Any())
                    {
                        foreach (var field in fields)
                        {
                            // Each field cell holds the label, an asterisk if the field is hidden,
                            // then the value, raw value, width and LSB, for example
                            // Enable*:On(v=1,width=1,LSB=0).
                            appValue.Append($"\t{field.Label}{(field.Visible ? string.Empty : "*")}" + $":{field.Value}(v={field.ValueUInt},width={field.Width},LSB={field.LeastSignificantBit})");
                        }
                    }

                    stream.WriteLine(appValue);
                }
            }

            // Add the extra (non-standard) parameters to the audit sheet
            var missingParams = new List<string>();
            // Each call scans one block of 128 drive numbers and adds rows for numbers that no
            // view model covered.
            missingParams.AddRange(FillInMissingParams(node, drParams.Keys, 0x0000));    // Queue
            missingParams.AddRange(FillInMissingParams(node, drParams.Keys, 0x0100));    // Variable
            missingParams.AddRange(FillInMissingParams(node, drParams.Keys, 0x0200));    // Configuration
            missingParams.AddRange(FillInMissingParams(node, drParams.Keys, 0x0300));    // Information 
            foreach (var line in missingParams)
            {
                stream.WriteLine(line);
            }

            // Add the node shutdown information
            var exceptions = node.GetExceptionHistory();
            CreateSectionTitle(stream, "SHUTDOWN INFORMATION");
            if (exceptions.Any())
            {
                stream.WriteLine(@"(Note: Exception timestamps are cleared upon node restart and/or power-cycle.)");
                foreach (var ex in exceptions)
                {
                    // A timestamp is printed only for visible entries. Otherwise the line starts
                    // with a tab followed by the description.
                    stream.WriteLine((ex.Visible ? ex.ErrorTime : string.Empty) + "\t" + ex.FullDescription);
                }
            }
            else
            {
                stream.WriteLine("No History Present");
            }

            // Add the general information (date/time, etc)
            CreateSectionTitle(stream, "GENERAL INFORMATION");
            // Uses the machine's local time on a 12-hour clock with AM/PM.
            stream.WriteLine($"Report Date\t{DateTime.Now:MM/dd/yyyy hh:mm tt}");
            var (_, modelPartNumVM) = vmFactory.TryCreate(node, ParameterKeys.FIRMWARE_PARTNUM, ParamNameFormatEnum.Long);
            stream.WriteLine("Model\t" + modelPartNumVM.Value);
            stream.WriteLine("Firmware\t" + new FirmwareStringVM(node, vmFactory, "Firmware").Value);

            // Add the software information
            CreateSectionTitle(stream, "SOFTWARE INFORMATION");
            // Writes one line per software item: "<name> Version", a tab, then the version.
            foreach (var (name, version) in HelperFunctions.GetSoftwareInformation())
            {
                string product = name + " Version";
                stream.WriteLine(product + "\t" + version);
            }
        }

        private IList<string> FillInMissingParams(INode node, ICollection<ushort> allParams, ushort start)
        {
            var retList = new List<string>();
            // The loop runs from start to start+127 inclusive, so 0x0100 covers numbers 256 to
            // 383. Numbers already in allParams are skipped, and the rest are read from the node.
            // A null reading becomes NA-n, for example NA-300. Each row fills only the first eight
            // columns, with Drive Param as the group and -1 as the access level.
            for (var driveParamNum = start; driveParamNum <= start + 127; driveParamNum++)
            {
                if (!allParams.Contains(driveParamNum))
                {
                    var value = node.GetDriveParameterValue(driveParamNum);
                    var dispValue = value?.ToString() ?? $"NA-{driveParamNum}";
                    retList.Add($"{dispValue}\t{dispValue}\tParam-{driveParamNum}\t{driveParamNum}\tDrive Param\t-1\tfalse\tfalse");
                }
            }

            return retList;
        }

        private void CreateSectionTitle(StreamWriter stream, string title)
        {
            // Two blank lines and 80-character dashed rules set each section apart.
            // GenerateWMIClassInfo also uses this method, giving each WMI object its own header.
            stream.WriteLine();
            stream.WriteLine();
            stream.WriteLine(new string('-', 80));
            stream.WriteLine(title);
            stream.WriteLine(new string('-', 80));
        }

        private void SaveHardwareInfo(ZipArchive archive)
        {
            var nodeSaveName = "Hardware.txt";
            // Hardware.txt is written directly into the archive, and every WMI class is appended
            // in turn through the same writer.
            using var auditStream = new StreamWriter(archive.CreateEntry(nodeSaveName).Open());

            // Get the series of WMI containers that desired to be saved.
            GenerateWMIClassInfo(auditStream, "Win32_Processor");
            GenerateWMIClassInfo(auditStream, "Win32_MemoryArray");
            GenerateWMIClassInfo(auditStream, "Win32_MotherboardDevice");
            GenerateWMIClassInfo(auditStream, "Win32_OnBoardDevice");
            GenerateWMIClassInfo(auditStream, "Win32_SerialPort");
            GenerateWMIClassInfo(auditStream, "Win32_SerialPortConfiguration");
            GenerateWMIClassInfo(auditStream, "CIM_USBHub");
        }

        private void GenerateWMIClassInfo(StreamWriter writer, string wmiClassName)
        {
            // Format a class name title
            var center = (76 - wmiClassName.Length) / 2;
            // Centers the class name in an 80-character banner; 76 is 80 minus the two spaces on
            // each side of the name. For Win32_Processor (15 characters), center is (76-15)/2 = 30
            // and rightover is 31, giving 30+2+15+2+31 = 80. A name longer than 76 characters
            // gives a negative count, and the string constructor throws.
            var rightover = 76 - center - wmiClassName.Length;
            writer.WriteLine(new string('*', 80));
            writer.WriteLine(new string('*', center) + "  " + wmiClassName + "  " + new string('*', rightover));
            writer.WriteLine(new string('*', 80));
            writer.WriteLine();

            // Use management object searcher to rip through a class for any required hardware information
            using var mos = new ManagementObjectSearcher(@"root\CIMV2", $"SELECT * FROM {wmiClassName}");
            // The query returns every instance of the class in the root\CIMV2 namespace. Each
            // object is disposed after its properties are written.
            using var moResults = mos.Get();
            foreach (var moItem in moResults)
            {
                using var moObject = moItem;
                // Each object gets a section titled by its Name value, or by a fallback text when
                // that value is null.
                CreateSectionTitle(writer, moItem["Name"]?.ToString() ?? wmiClassName + " Property Name Not Found");
                foreach (PropertyData prop in moItem.Properties)
                {
                    // We need to handle arrays differently.
                    string vLine = prop.Name + @"=";
                    // Array values are joined with a semicolon after each non-null element, for
                    // example Caps=1;2; and a null array prints just Caps=. Scalar values print
                    // directly, and a null scalar prints as empty.
                    if (prop.IsArray)
                    {
                        var vals = prop.Value as IEnumerable;
                        if (vals != null)
                        {
                            foreach (var valObj in vals)
                            {
                                if (valObj != null)
                                {
                                    vLine = vLine + valObj + ";";
                                }
                            }
                        }
                        writer.WriteLine(vLine);
                    }
                    else
                    {
                        writer.WriteLine(vLine + prop.Value);
                    }
                }
                writer.WriteLine();
            }
            writer.WriteLine();
            writer.WriteLine();
        }

        private void SaveMessages(string tempDir, ZipArchive archive)
        {
            var msgs = new Messages();
            // The messages file is added only when there is at least one message, and it is saved
            // to the temp folder first.
            if (msgs.Items.Any())
            {
                string fileName = "msgs.txt";
                var tempFile = Path.Join(tempDir, fileName);
                msgs.Save(tempFile);
                AddItemToArchive(archive, tempFile, fileName);
            }
        }

        private void AddItemToArchive(ZipArchive archive, string filePath, string fileName)
        {
            try
            {
                // Any failure, such as a missing source file, is recorded instead of thrown, so
                // the remaining entries are still added.
                archive.CreateEntryFromFile(filePath, fileName);
            }
            catch (Exception e)
            {
                m_errorMessages.Add("*** Failed adding file '" + fileName + "'. Err: " + e.Message);
            }
        }
    }
}
