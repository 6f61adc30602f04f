/*
 * Shows an About/splash dialog with identification data for one node and for the host. The
 * constructor asks the parameter factory for hardware version, serial number and model view
 * models, and builds a firmware string view model for the same node. The Windows and assembly
 * version strings are read on every property get. CancelClick sets DialogResult to false, which
 * raises a property change the view can react to. Dispose releases the four parameter view models
 * and the command it owns.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class AboutSplashVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly RelayCommand m_cancelCmd;
        private Nullable<bool> m_dialogResult;

        /// <summary>
        /// Binds to whatever node is active in the ClearView network tree when the dialog is
        /// created; the view model does not follow later active-node changes.
        /// </summary>
        public AboutSplashVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        { }
        public AboutSplashVM(INode node, IParamVMFactory paramViewModelFactory)
        {
            // The command only writes DialogResult through its private setter, so the change
            // notification comes from SetProperty.
            m_cancelCmd = new RelayCommand(() => { DialogResult = false; });

            (_, IParameterVM hw) = paramViewModelFactory.TryCreate(node, ParameterKeys.MN_GEN_HARDWARE_VERSION, ParamNameFormatEnum.Long, null, null, null, null);
            (_, IParameterVM sn) = paramViewModelFactory.TryCreate(node, ParameterKeys.MN_GEN_SERIAL_NUM, ParamNameFormatEnum.Long, null, null, null, null);
            (_, IParameterVM model) = paramViewModelFactory.TryCreate(node, ParameterKeys.CLEARVIEW_MODEL, ParamNameFormatEnum.Long, null, null, null, null);
            paramViewModelFactory.TryCreate(node, ParameterKeys.MN_AC_SOURCETYPE, ParamNameFormatEnum.Long, null, null, null, null);
            Hardware = hw;
            SerialNumber = sn;
            Model = model;
            Firmware = new FirmwareStringVM(node, paramViewModelFactory, "Firmware");
        }

        public IParameterVM Hardware { get; }
        public IParameterVM Model { get; }
        public IParameterVM Firmware { get; }
        public IParameterVM SerialNumber { get; }

        public string WindowsVersion
        {
            get
            {
                // Each registry value is read separately and may come back null if the key or
                // value is absent.
                const string versionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                string productName = Registry.GetValue(versionKey, "ProductName", null)?.ToString();
                string releaseId = Registry.GetValue(versionKey, "ReleaseId", null)?.ToString();
                string buildIdString = Registry.GetValue(versionKey, "CurrentBuild", null)?.ToString();
                string bits = (Environment.Is64BitOperatingSystem) ? "64-bit" : "32-bit";
                // All three values must exist, otherwise the whole string falls back to "Unknown
                // OS"; the bitness alone is never shown. For example, ProductName "Windows 10
                // Pro", ReleaseId "2004", CurrentBuild "19041" on a 64-bit OS yields "Windows 10
                // Pro release 2004 (build 19041), 64-bit".
                if (productName != null && releaseId != null && buildIdString != null)
                {
                    return productName + " release " + releaseId + " (build " + buildIdString + "), " + bits;
                }

                return "Unknown OS";
            }
        }
        public string AssemblyProductVersionBind
        {
            get
            {
                Assembly codeAssembly = Assembly.GetExecutingAssembly();
                // Reads the ProductVersion from the file-version resource of the executing
                // assembly's file on disk, not from the assembly name version.
                return FileVersionInfo.GetVersionInfo(codeAssembly.Location).ProductVersion;
            }
        }
        public string InstallerVersion { get { return "1.0.0"; } }

        public IRelayCommand CancelClick
        {
            get
            {
                // After disposal the binding gets null, so the view has no command to run against
                // the disposed m_cancelCmd.
                if (IsDisposed)
                    return null;
                return m_cancelCmd;
            }
        }
        public Nullable<bool> DialogResult
        {
            get { return m_dialogResult; }
            private set { SetProperty(ref m_dialogResult, value); }
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // The base class is disposed first, so IsDisposed is already set when the owned
                // objects below are released, and a second Dispose call skips everything.
                base.Dispose(disposing);
                if (disposing)
                {
                    Hardware.Dispose();
                    SerialNumber.Dispose();
                    Model.Dispose();
                    Firmware.Dispose();
                    m_cancelCmd.Dispose();
                }
            }
        }
    }
}
