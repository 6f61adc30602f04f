/*
 * Builds a support zip archive in a location the user picks. It fills the archive with window
 * screenshots, the application log, trace dumps, tuning logs, scope data, each node's
 * configuration, parameter audit and reports, host hardware details, and user messages.
 * GenerateSupportPackage is the only entry point and calls the Save* steps in a fixed order
 * against one open ZipArchive. Steps that need a real file first write it into a shared temporary
 * folder, which is deleted at the end. AddItemToArchive collects per-file failures in
 * m_errorMessages so one missing file does not stop the package, and all collected failures are
 * shown together at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;

namespace Syraren.Applications.ClearView.ViewModel {
    /// <summary>
    /// The view-model to generate Support Packages for ClearView.
    /// </summary>
    public class SupportPackageVM {
        /// <summary>
        /// Passed to PromptSave so the chosen file always gets this extension.
        /// </summary>
        private const string FILE_EXTENSION = ".zip";
        private static readonly string[] FileFilter = {"ZIP Files (*.zip)|*.zip"};
        /// <summary>
        /// Keys become zip entry names as they stand, and each encoder writes one screenshot.
        /// </summary>
        private readonly IDictionary<string, BmpBitmapEncoder> m_windowImages;
        private readonly IEnumerable<INode> m_nodes;
        private readonly IRecentFileManager m_recentFileManager;
        /// <summary>
        /// Null when no scope chart data was supplied, in which case no ScopeData.csv entry is
        /// written.
        /// </summary>
        private readonly string m_scopeData;

        /// <summary>Initializes a new instance of the <see cref="SupportPackageVM"/> class.</summary>
        /// <param name="windowImages">A dictionary of window titles and BitmapEncoders for screenshots.</param>
        /// <param name="scopeData">A string of scope data for one of the application's scope charts.</param>
        public SupportPackageVM(
            IDictionary<string, BmpBitmapEncoder> windowImages,
            string scopeData
        ) : this(
            windowImages,
            scopeData,
            ClearView.Instance.NetworkTree.Nodes
        ) { }

        /// <summary>Initializes a new instance of the <see cref="SupportPackageVM"/> class.</summary>
        /// <param name="windowImages">A dictionary of window titles and BitmapEncoders for screenshots.</param>
        /// <param name="scopeData">A string of scope data for one of the application's scope charts.</param>
        /// <param name="nodes">The nodes to add to the support package.</param>
        [SuppressMessage("Exception Handling", "CA1031:Do not catch general exception types",
            Justification = "We're intentionally catching exception so we can save that information and send it to the IT team for proper investigation to make the product better.")]
#pragma warning disable 1591
        internal SupportPackageVM(
            IDictionary<string, BmpBitmapEncoder> windowImages,
            string scopeData,
            IEnumerable<INode> nodes
#pragma warning restore 1591
        ) {
            // Only references are stored here, so the screenshots, scope text and node list are
            // read when GenerateSupportPackage runs.
            m_windowImages = windowImages;
            m_scopeData = scopeData;
            m_nodes = nodes;
            
            // Keeps its own recent-file list for support packages, separate from other file types,
            // and supplies the save prompt and the chosen path in ActiveFile.
            m_recentFileManager = new RecentFileManager(
                FileFilter,
                "Syraren.Applications.ClearView",
                "RecentSupportPackageFiles"
            );
        }

        /// <summary>
        /// Filled by AddItemToArchive and the outer catch, and cleared at the start of each run so
        /// the final message box reports only that run's failures.
        /// </summary>
        private readonly IList<string> m_errorMessages = new List<string>();

        /// <summary>
        /// Generates the support package.
        /// </summary>
        [SuppressMessage("Exception Handling", "CA1031:Do not catch general exception types",
            Justification =
                "We're intentionally catching exception so we can save that information and send it to the IT team for proper investigation to make the product better."
        )]
        [SuppressMessage("Critical Error", "CA1062:Validate arguments of public methods",
            Justification = "The view was more than likely created by Visual Studio Blend")]
        public void GenerateSupportPackage() {
            // Without this reset, a second run would show the first run's errors again.
            m_errorMessages.Clear();

            // Prompt save of file.
            if (m_recentFileManager.PromptSave(string.Empty, FILE_EXTENSION) == Result.Cancel) { return; }

            // Covers a prompt that did not cancel but still produced no path; a warning is shown
            // and nothing is written.
            if (m_recentFileManager.ActiveFile == null) {
                App.ShowMessageBox(new MessageBoxParamGroup(
                    caption: "Support Package could not be saved",
                    title: "Support Package Error",
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Warning
                ));
                
                return;
            }

            // Fixed folder name under the user's temp path, shared by scope data, node files,
            // reports and messages; CreateDirectory does nothing if it already exists.
            string tempDir = Path.Join(Path.GetTempPath(), "Syraren_Support");
            Directory.CreateDirectory(tempDir);
            
            // The using declarations end with the try block, so the archive is disposed (writing
            // its central directory) before the stream, and errors raised while disposing still
            // reach the catch below.
            try {
                using FileStream stream = new FileStream(m_recentFileManager.ActiveFile, FileMode.Create);
                using ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
                
                // ZipArchive in Create mode allows only one open entry stream at a time, so each
                // step must fully write and close its entry before the next one starts.
                SaveWindowImages(archive);
                SaveLogFile(archive);
                SaveTraceDumpFiles(archive);
                SaveAutoTuneLogs(archive);
                SaveScopeData(tempDir, archive);
                SaveNodeStateFiles(tempDir, archive);
                SaveHardwareInfo(archive);
                SaveMessages(tempDir, archive);
            } catch (Exception e) {
                // Any exception that escapes a step stops the remaining steps; the failure is both
                // shown to the user and logged.
                m_errorMessages.Add($"*** Failed creating zip file '{m_recentFileManager.ActiveFile}'. Err: {e.Message}");
                TekLogger.LogCritical("Support package failed to create the zip file " + m_recentFileManager.ActiveFile + ":", e);
            } finally {
                // Runs even after a failure, so temp copies never outlive the call; the recursive
                // delete also removes earlier leftovers in the shared folder.
                Directory.Delete(tempDir, true);

                // Per-file failures do not throw, so a package can finish and still report missing
                // items here, one per line.
                if (m_errorMessages.Any()) {
                    App.ShowMessageBox(new MessageBoxParamGroup(
                        caption: string.Join('\n', m_errorMessages),
                        title: "Support Package Error",
                        button: MessageBoxButton.OK,
                        icon: MessageBoxImage.Information
                    ));
                }
            }
        }

        /// <summary>
        /// Each image is encoded into memory first and then copied as bytes into its own entry.
        /// </summary>
        private void SaveWindowImages(ZipArchive archive) {
            foreach (var (filePath, encoder) in m_windowImages) {
                ZipArchiveEntry itemEntry = archive.CreateEntry(filePath);
                using MemoryStream tempImageStream = new MemoryStream();
                encoder.Save(tempImageStream);
                using Stream entryStream = itemEntry.Open();
                byte[] data = tempImageStream.ToArray();
                entryStream.Write(data, 0, data.Length);
            }
        }
        
        /// <summary>
        /// Reads the live application log; AddItemToArchive opens it with shared read/write access
        /// so the logger can keep it open.
        /// </summary>
        private void SaveLogFile(ZipArchive archive) {
            AddItemToArchive(archive, Path.Combine(TekLogger.LOG_FILE_PATH, "Syraren.Applications.ClearView", "log.txt"), "log.txt");
        }

        /// <summary>
        /// Checks 3 × 10 = 30 fixed names, for example MNUserDriver1-4.dat, and silently skips the
        /// ones that do not exist.
        /// </summary>
        private void SaveTraceDumpFiles(ZipArchive archive) {
            for (int driveTreeIndex = 0; driveTreeIndex <= 2; ++driveTreeIndex) {
                for (int driveTreeSubIndex = 0; driveTreeSubIndex <= 9; ++driveTreeSubIndex) {
                    string fileName = string.Format("MNUserDriver{0}-{1}.dat", driveTreeIndex, driveTreeSubIndex);
                    string traceDumpFilePath = Path.GetTempPath() + $"\\Syraren\\{fileName}";

                    if (File.Exists(traceDumpFilePath)) {
                        AddItemToArchive(archive, traceDumpFilePath, fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Picks every file in the log folder whose name starts with AutoTuneLog, ignoring case,
        /// and keeps its file name as the entry name.
        /// </summary>
        private void SaveAutoTuneLogs(ZipArchive archive) {
            var autoTuneFiles = Directory.GetFiles(Path.Combine(TekLogger.LOG_FILE_PATH, "Syraren.Applications.ClearView"))
                .Where(f => Path.GetFileName(f).StartsWith("AutoTuneLog", StringComparison.InvariantCultureIgnoreCase));

            foreach (var autoTuneFile in autoTuneFiles) {
                // Guards against a file removed between the directory listing and the copy.
                if (File.Exists(autoTuneFile)) {
                    string entryName = Path.GetFileName(autoTuneFile);
                    AddItemToArchive(archive, autoTuneFile, entryName);
                }
            }
        }

        /// <summary>
        /// The scope text is written to a temp CSV so it goes through AddItemToArchive like the
        /// other files, with its timestamp and error handling.
        /// </summary>
        private void SaveScopeData(string tempDir, ZipArchive archive) {
            if (m_scopeData != null) {
                string scopeName = "ScopeData.csv";
                string tempFilePath = Path.Join(tempDir, scopeName);
                using StreamWriter w = new StreamWriter(tempFilePath);
                w.Write(m_scopeData);
                w.Close();
                AddItemToArchive(archive, tempFilePath, scopeName);
            }
        }

        [SuppressMessage("Critical Error", "CA1062:Validate arguments of public methods",
            Justification =
                "If the nodes in these views were null, then the navigation between the views wouldn't even work, so nodes aren't null in these cases.")]
        private void SaveNodeStateFiles(string tempDir, ZipArchive archive) {
            // Each node produces a .mtr configuration file, a ParamAudit.csv, a ConfigReport.txt,
            // and for one specific node ID an EtherCAT parameter report, all sharing one name
            // prefix.
            foreach (var node in m_nodes) {
                // Save Persisted Params
                node.TryGetParam<string>(sFndCLIWrapper.ParameterKeys.PartNumber, out IParameter<string> partNumberParam);
                // The doubled braces keep a literal {0} placeholder; for address 2 and model
                // string M the template is "2-M-{0}", later filled with a suffix such as
                // "ParamAudit.csv".
                string fileTemplate = $"{node.Address.MultiAddress}-{string.Concat((partNumberParam?.Value ?? "Old FW P/N").Split(Path.GetInvalidFileNameChars()))}-{{0}}";

                node.TryGetParam<string>(sFndCLIWrapper.ParameterKeys.PARAM_SAVE_DESCRIPTION, out IParameter<string> saveDescParam);
                string description = saveDescParam?.Value ?? string.Empty;
                // Strips every character the platform forbids in file names, so the description
                // can be used as part of the .mtr file name.
                foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
                    description = description.Replace(invalidChar.ToString(), string.Empty); // Remove the invalid path characters
                }

                // An empty or whitespace description falls back to NodeConfig.mtr, otherwise it
                // becomes "<description>.mtr".
                string saveFileName = string.Format(CultureInfo.InvariantCulture, fileTemplate, string.IsNullOrWhiteSpace(description) ? "NodeConfig.mtr" : description + ".mtr");
                string saveFilePath = Path.Join(tempDir, saveFileName);
                node.TryGetParam<uint>(sFndCLIWrapper.ParameterKeys.PARAM_SAVE_TRIGGER, out IParameter<uint> saveTrigger);
                // The save-trigger value is captured before ConfigurationSave so it can be written
                // back after the save.
                uint? originalSaveFlag = saveTrigger?.Value;
                node.ConfigurationSave(saveFilePath);

                // Writes back only when the parameter existed and is writable.
                if (originalSaveFlag.HasValue && saveTrigger != null && saveTrigger.WriteAccess) {
                    // Acknowledge and reset the flag only if previously requested to save
                    saveTrigger.ValueSetRequest(originalSaveFlag.Value);
                }

                // The configuration file is archived before the description is written back to the
                // node.
                AddItemToArchive(archive, saveFilePath, saveFileName);
                // Writes the sanitized description back to the node, so any characters removed
                // above are also removed on the node.
                saveDescParam?.ValueSetRequest(description);

                // Save Params Audit report
                string auditFileName = string.Format(CultureInfo.InvariantCulture, fileTemplate, "ParamAudit.csv");
                // The audit goes straight into the zip entry; the using block closes that entry
                // stream before the next CreateEntry.
                using (var auditStream = new StreamWriter(archive.CreateEntry(auditFileName).Open())) {
                    CreateParameterAudit(node, auditStream);
                }
                
                // Save Config Report
                string configReportName = string.Format(CultureInfo.InvariantCulture, fileTemplate, "ConfigReport.txt");
                string configReportPath = Path.Join(tempDir, configReportName);
                using ConfigReportVM configReport = new ConfigReportVM(node);
                // Report sections must be generated before SaveConfigReport, since saving writes
                // the content built here.
                configReport.GenerateReportSections(); // generate the report content
                configReport.SaveConfigReport(configReportPath);
                AddItemToArchive(archive, configReportPath, configReportName);

                // Save EC ParameterReport if connected to EC refMotion
                if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC)
                {
                    string ecReportName = string.Format(CultureInfo.InvariantCulture, fileTemplate, "ecatParameterReport.txt");
                    string ecReportPath = Path.Join(tempDir, ecReportName);
                    using EcReportVM ecReport = new EcReportVM(node);
                    ecReport.SaveEcParamReport(ecReportPath);
                    AddItemToArchive(archive, ecReportPath, ecReportName);
                }
            }
        }

        /// <summary>
        /// Writes a tab-separated audit: one row per drive parameter grouped by ParamGroups, filler
        /// rows for unlisted drive parameter numbers, then shutdown history, general details and
        /// software versions.
        /// </summary>
        private static void CreateParameterAudit(INode node, StreamWriter stream) {
            string header =
                "Val(cfg)\tVal(App)\tKey\tP#\tConfig Report Group\tAccess Level\tR/O\tVolatile\tDescription" + 
                string.Concat(Enumerable.Repeat("\tField(*= hidden)", 31));
            // The sep= line tells spreadsheet programs such as Excel that columns are
            // tab-separated.
            stream.WriteLine("sep=\t"); // this specifier means that the separator in the data below will be "\t"
            stream.WriteLine(header); // sample way to add a header.

            // Records every parameter number that got a view model, including ungrouped (Null) ones, so
            // FillInMissingParams does not list them again.
            IList<ushort> paramNums = new List<ushort>();
            IDictionary<ParamGroups, string> groupDict = new Dictionary<ParamGroups, string>();

            // Get the node's parameter set which will provide us with all of the configurable parameters
            IEnumerable<INodeParameterBase> allparams = node.NodeParameters;
            
            // Use a ParamVMFactory to create view model versions of all our parameters so we don't
            // have to duplicate the numeric format logic and enumeration list lookups.
            foreach (ParamGroups value in Enum.GetValues(typeof(ParamGroups))) {
                // Prefilling every group with an empty string lets += below never hit a missing
                // key, and makes the output order follow the enum order.
                groupDict.Add(value, "");
            }
            IParamVMFactory factory = ParamVMFactory.Instance;

            foreach (INodeParameterBase param in allparams) {
                // ushort.MaxValue marks a parameter without a drive index; those get no row.
                ushort paramNum = param.DriveParamIndex();
                // don't bother with others right now, and we don't have a param audit for EC.
                if (paramNum != ushort.MaxValue)
                {
                    (bool created, IParameterVM paramVM) = factory.TryCreate(node, param);
                    
                    if (created) {
                        paramNums.Add(paramNum);
                        if (param.ParamGroup != ParamGroups.Null) {
                            // The first column takes the value in the view model's default mode,
                            // and the switch to Drive mode below produces the second column,
                            // giving Val(cfg) and Val(App) from one view model.
                            StringBuilder stringBuilder = new StringBuilder(paramVM.Value + (string.IsNullOrWhiteSpace(paramVM.Units) ? string.Empty : " (" + paramVM.Units + ")"));
                            paramVM.ParamViewMode = ParamViewMode.Drive;

                            stringBuilder.Append("\t" + paramVM.Value + (string.IsNullOrWhiteSpace(paramVM.Units) ? string.Empty : " (" + paramVM.Units + ")"));
                            stringBuilder.Append($"\t{param.ParamKey}");
                            stringBuilder.Append($"\t{param.DriveParamIndex()}");
                            stringBuilder.Append($"\t{param.ParamGroup}");
                            stringBuilder.Append($"\t{param.AccessLevel}");
                            // WriteAccess true means the R/O column says false.
                            stringBuilder.Append("\t" + (param.WriteAccess ? "false" : "true"));
                            stringBuilder.Append("\t" + (param.NonVolatile ? "false" : "true"));
                            stringBuilder.Append("\t" + paramVM.Label);

                            if (param is IBitFieldParam bitFieldParam) {
                                var bitFieldParams = bitFieldParam.GetAllFields();
                                if (bitFieldParams.Any()) {
                                    foreach (IParamField paramField in bitFieldParams) {
                                        // One column per bit field, with a trailing * on the key
                                        // when the field is hidden; the width is log2(mask + 1),
                                        // so a mask of 7 gives width 3.
                                        stringBuilder.Append(
                                            $"\t{paramField.Key}{(paramField.Visible ? string.Empty : "*")}" + // add "*" if it is hidden...
                                            $":{paramField.Value}(v={paramField.Value}," +
                                            $"width={(int)Math.Log2(paramField.Mask + 1)}," +
                                            $"LSB={paramField.LeastSignificantBit})"
                                        );
                                    }
                                }
                            }
                            groupDict[param.ParamGroup] += stringBuilder + Environment.NewLine;
                        }
                    }
                   paramVM.Dispose();
                }
            };

            // Ungrouped (Null) parameters are skipped here, so they appear only through paramNums.
            foreach (var group in groupDict) {
                if (group.Key != ParamGroups.Null) {
                    stream.WriteLine(group.Value);
                }
            }

            // Now research all the possible paramater values on the node and find what we don't have in
            //    the group dictionary.
            List<string> extraParams = new List<string>();
            // Scans four blocks of 128 numbers: 0–127, 256–383, 512–639 and 768–895.
            extraParams.AddRange(FillInMissingParams(node, paramNums,0));
            extraParams.AddRange(FillInMissingParams(node, paramNums,256));
            extraParams.AddRange(FillInMissingParams(node, paramNums,512));
            extraParams.AddRange(FillInMissingParams(node, paramNums,768));

            foreach (var param in extraParams) {
                stream.WriteLine(param);
            }

            // Each history line carries its timestamp only when the error is marked visible,
            // otherwise the line starts with an empty column.
            IList<ErrorObject> errorObjects = node.GetExceptionHistory();
            CreateSectionTitle(stream, "SHUTDOWN INFORMATION");
            if (errorObjects.Any()) {
                stream.WriteLine("(Note: Exception timestamps are cleared upon node restart and/or power-cycle.)");
                foreach (ErrorObject error in errorObjects) {
                    stream.WriteLine((error.Visible? error.ErrorTime : string.Empty) + "\t" + error.FullDescription);
                }
            } else {
                // CompactDash leaves off "Alarm History:" in this case.
                stream.WriteLine("No History Present");
            }
            
            CreateSectionTitle(stream, "GENERAL INFORMATION");
            stream.WriteLine($"Report Date\t{DateTime.Now:MM/dd/yyyy hh:mm tt}");

            // Item2 is the view model from TryCreate, used here without checking the created flag.
            IParameterVM modelParam = factory.TryCreate(node, sFndCLIWrapper.ParameterKeys.PartNumber, ParamNameFormat.DisplayLong).Item2;
            stream.WriteLine("Model\t" + modelParam.Value);
            modelParam.Dispose();

            IParameterVM firmwareString = new FirmwareStringVM(node, factory, "Firmware");
            stream.WriteLine("Firmware\t" + firmwareString.Value);
            firmwareString.Dispose();

            CreateSectionTitle(stream, "SOFTWARE INFORMATION");
            // One line per application and version pair returned by the helper.
            foreach ((string application, string version) in HelperFunctions.GetSoftwareInformation()) {
                stream.WriteLine($"{application} Version\t{version}");
            }
        }
        
        /// <summary>
        /// For each number in start..start+127 that is not in paramNums, reads the raw drive value
        /// and builds a row shaped like the header, with "Drive Param" as the group and -1 as the
        /// access level.
        /// </summary>
        private static IList<string> FillInMissingParams(INode node, ICollection<ushort> paramNums, ushort start) {
            IList<string> output = new List<string>();
            for (ushort paramNum = start; paramNum <= start + 127; paramNum++) {
                if (!paramNums.Contains(paramNum) ) {
                    const string strFormat = "{0}\t{1}\tParam-{2}\t{3}\tDrive Param\t-1\tfalse\tfalse";
                    // A value that cannot be read becomes NA-<number>, for example NA-300, and
                    // fills both value columns.
                    string byteBufferString = node.TryGetDriveParameterValue(paramNum)?.ToString(CultureInfo.CurrentCulture) ?? $"NA-{paramNum}";
                    output.Add(string.Format(strFormat, byteBufferString, byteBufferString, paramNum, paramNum));
                }
            }

            return output;
        }

        /// <summary>
        /// Two blank lines and 80-dash rules separate sections in both the audit and Hardware.txt.
        /// </summary>
        private static void CreateSectionTitle(StreamWriter stream, string title) {
            stream.WriteLine();
            stream.WriteLine();
            stream.WriteLine(new string('-', 80));
            stream.WriteLine(title);
            stream.WriteLine(new string('-', 80));
        }

        /// <summary>
        /// The text goes straight into the zip entry, one WMI class after another, all written
        /// through one writer.
        /// </summary>
        private static void SaveHardwareInfo(ZipArchive archive) {
            var hardwareEntry = archive.CreateEntry("Hardware.txt");
            
            using StreamWriter stream = new StreamWriter(hardwareEntry.Open());
            GenerateWMIClassInfo(stream, "Win32_Processor");
            GenerateWMIClassInfo(stream, "Win32_MemoryArray");
            GenerateWMIClassInfo(stream, "Win32_MotherboardDevice");
            GenerateWMIClassInfo(stream, "Win32_OnBoardDevice");
            GenerateWMIClassInfo(stream, "Win32_SerialPort");
            GenerateWMIClassInfo(stream, "Win32_SerialPortConfiguration");
            GenerateWMIClassInfo(stream, "CIM_USBHub");
        }

        private static void GenerateWMIClassInfo(StreamWriter writer, string wmiClassName) {
            // Centers the class name in an 80-character star banner: for "Win32_Processor" (15
            // chars) this gives 30 stars, two spaces, the name, two spaces and 31 stars. A name
            // longer than 76 characters would give a negative count and make the string
            // constructor throw.
            var leftTextSize = (76 - wmiClassName.Length) / 2;
            var rightTextSize = 76 - leftTextSize - wmiClassName.Length;

            //Add Title
            writer.WriteLine(new string('*', 80));
            writer.WriteLine(new string('*', leftTextSize) + "  " + wmiClassName + "  " + new string('*', rightTextSize));
            writer.WriteLine(new string('*', 80));
            writer.WriteLine();

            // Queries every instance of the class in the root\CIMV2 namespace; each instance gets
            // a section titled by its Name property, or a fallback title when Name is null.
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM " + wmiClassName);
            using ManagementObjectCollection results = searcher.Get();
            foreach (var queryObj in results) {
                CreateSectionTitle(writer, queryObj["Name"]?.ToString() ?? wmiClassName + " Property Name Not Found");

                foreach (PropertyData prop in queryObj.Properties) {
                    string valueRow = prop.Name + "=";
                    // Array properties are joined with ";" after each element and null elements
                    // are skipped, for example "Caps=1;4;".
                    if (prop.IsArray) {
                        if (prop.Value is IEnumerable values) {
                            foreach (var value in values) {
                                if (value != null) {
                                    valueRow += value.ToString() + ";";
                                }
                            }
                        }

                        writer.WriteLine(valueRow);
                    }
                    else {
                        // A null non-array value concatenates as an empty string, so the line ends
                        // at "=".
                        writer.WriteLine(valueRow + prop.Value);
                    }
                }

                writer.WriteLine();
                queryObj.Dispose();
            }

            writer.WriteLine();
            writer.WriteLine();
        }

        private void SaveMessages(string tempDir, ZipArchive archive) {
            // With no messages, neither a temp file nor a msgs.txt entry is created.
            if (MessageWindowLogger.Messages.Count == 0) { return; }

            const string messageFileName = "msgs.txt";
            string tempFilePath = Path.Join(tempDir, messageFileName);
            // The logger writes to a real file, which is then copied in like the other items.
            MessageWindowLogger.Save(tempFilePath);
            AddItemToArchive(archive, tempFilePath, messageFileName);
        }
        
        [SuppressMessage("Exception Handling", "CA1031:Do not catch general exception types",
            Justification =
                "We're intentionally catching exception so we can save that information and send it to the IT team for proper investigation to make the product better."
        )]
        private void AddItemToArchive(ZipArchive archive, string filePath, string fileName) {
            // Any failure here is recorded in m_errorMessages and logged instead of thrown, so the
            // calling step and the remaining steps keep going.
            try {
                using FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 4096, useAsync: false);
                var zipEntry = archive.CreateEntry(fileName);

                // Stamp entry with source file modified time (fallback to 1980 if out of ZIP range)
                DateTime source = File.GetLastWriteTime(filePath);
                // Zip entry timestamps can only hold years 1980 through 2107, and
                // ZipArchiveEntry.LastWriteTime throws outside that range, so such dates become 1
                // Jan 1980.
                if (source.Year < 1980 || source.Year > 2107) {
                    source = new DateTime(1980,1,1,0,0,0);
                }
                zipEntry.LastWriteTime = source;

                using var entryStream = zipEntry.Open();
                // The source is opened before CreateEntry, so a file that cannot be opened leaves
                // no empty entry, but a failure during the copy leaves a partial one.
                fileStream.CopyTo(entryStream);
            } catch (Exception e) {
                m_errorMessages.Add($"*** Failed adding file '{fileName}'. Err: {e.Message}");
                TekLogger.LogCritical("Support package failed to add file:", e);
            }
        }
    }
}
