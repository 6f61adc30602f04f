/*
 * Backs the About dialog. It reads hardware, serial number, MAC address, model and firmware
 * parameter view models for one node, plus the installer version, the OS description and the
 * application file version. Each parameter view model is created through the factory and may be
 * null when the node lacks that parameter. Dispose releases them all. The cancel command sets
 * DialogResult to false and is withheld once the instance is disposed.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;


namespace Syraren.Applications.ClearView.ViewModel
{
    public class AboutSplashVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly IRelayCommand m_cancelCmd;
        private bool? m_dialogResult;
        private bool m_disposed;
        private bool m_isIpHub;

        public AboutSplashVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        {
        }

        /// <summary>
        /// The node may be null. Every TryCreate result may then be a null paramVM, and IsIpHub is
        /// false.
        /// </summary>
        public AboutSplashVM(INode? node, IParamVMFactory paramVmFactory)
        {
            IsIpHub = node?.NodeID == cliNodeIds.NODEID_IP_HUB;
            m_cancelCmd = new RelayCommandWrapper(() =>
            {
                DialogResult = false;
            });
            // TryCreate returns a tuple, and only its paramVM member is kept; the null checks in
            // Dispose reflect that it may be null.
            Hardware = paramVmFactory.TryCreate(node, ParameterKeys.HardwareRevision, ParamNameFormat.DisplayLong).vm;
            SerialNumber = paramVmFactory.TryCreate(node, ParameterKeys.SerialNumber, ParamNameFormat.DisplayLong).vm;
            MacAddress = paramVmFactory.TryCreate(node, ParameterKeys.MAC_ADDRESS_STR, ParamNameFormat.DisplayLong).vm;
            Model = paramVmFactory.TryCreate(node, ParameterKeys.PartNumber, ParamNameFormat.DisplayLong).vm;
            // Always built, unlike the TryCreate results, which is why Dispose calls it without a
            // null check.
            Firmware = new FirmwareStringVM(node, paramVmFactory, "Firmware");
            InstallerVersion = ClearView.Instance.VersionInfo.InstallerVersion;
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        public bool IsIpHub
        {
            get => m_isIpHub;
            private set
            {
                SetProperty(ref m_isIpHub, value); 
            }
        }

        public IParameterVM Hardware { get; }
        public IParameterVM Model { get; }
        public IParameterVM Firmware { get; }

        public IParameterVM SerialNumber { get; }

        public IParameterVM MacAddress { get; }

        /// <summary>
        /// Reads three values from the Windows NT CurrentVersion key and the process's view of
        /// 64-bit status. If any value is missing, Registry.GetValue returns the null default and
        /// the result is "Unknown OS". With values P, R and B it gives "P release R (build B),
        /// 64-bit".
        /// </summary>
        public static string WindowsVersion
        {
            get
            {
                var subkey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

                var productName = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null)?.ToString();
                var releaseId = Registry.GetValue(subkey, "ReleaseId", null)?.ToString();
                var currentBuild = Registry.GetValue(subkey, "CurrentBuild", null)?.ToString();

                var systemVersion = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                
                if (productName != null && releaseId != null && currentBuild != null)
                {
                    return (productName + " release " + releaseId + " (build " + currentBuild + "), " + systemVersion);
                }

                return "Unknown OS";
            }
        }

        /// <summary>
        /// Reads the same assembly file version that MainWindowVM uses in its title.
        /// </summary>
        public static string AssemblyProductVersionBind
        {
            get
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return (info.FileVersion);
            }
        }

        public string InstallerVersion { get; }

        public IRelayCommand CancelClick
        {
            get
            {
                // Returns null after disposal, so a bound button loses its command.
                return m_disposed ? null : m_cancelCmd;
            }
        }

        public bool? DialogResult
        {
            get => m_dialogResult;
            private set
            {
                SetProperty(ref m_dialogResult, value);
            }
        }

        /// <summary>
        /// Repeated calls do nothing because of m_disposed. The four TryCreate results need null
        /// checks, while Firmware does not.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Hardware?.Dispose();
                    SerialNumber?.Dispose();
                    MacAddress?.Dispose();
                    Model?.Dispose();
                    Firmware.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
