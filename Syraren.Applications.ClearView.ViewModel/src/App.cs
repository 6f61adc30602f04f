/*
 * Builds the process-wide singleton that starts logging, hooks the crash handlers, installs number
 * converters and loads saved window positions, all before the model's ClearView singleton is first
 * touched. OnShutdown winds this down in a fixed order: it shuts the model down, lets the settings
 * save by disposing them, disposes the window-location store and unhooks the crash handlers. All
 * of this runs under one lock, so concurrent shutdown calls run one after another.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.StringConverters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class App
    {
        public const string APP_NAME = "Syraren.Applications.ClearView";

        public const Environment.SpecialFolder APP_DATA_FOLDER = Environment.SpecialFolder.CommonApplicationData;
        /// <summary>
        /// Initialized before the message-box properties below because static initializers run in
        /// declaration order, so the constructor runs while ShowMessageBox and WaitForMessageBox
        /// are still null.
        /// </summary>
        public static App Instance { get; } = new App();

        public static MessageBoxCreator ShowMessageBox { get; set; } = m => MessageBoxResult.None;
        public static Action WaitForMessageBox { get; set; } = () => { };
        public WindowLocationSettings WindowLocations => m_persistedWindowLoc.Persisted;
        private IPersistenceManager<WindowLocationSettings> m_persistedWindowLoc;
        private readonly object m_lock = new object();
        #region constructor

        private App()
        {
            // Startup runs first so logging and the crash handlers exist before ClearView's own
            // construction can log or throw.
            OnStartup();
            _ = ClearView.Instance;
        }
        
        [MemberNotNull(nameof(m_persistedWindowLoc))]
        private void OnStartup()
        {
            TekLogger.LogToConsole = true;
            TekLogger.EnableTrace = false;
            TekLogger.AddTargetRollingLogfile(APP_NAME, RollingStrategies.RollMaxSize(10000000), 1, LogLevel.Verbose | LogLevel.Critical, "log", new LogFormat((string)null, "%s | %L [%f] %m"), TargetOptions.BufferedWithFlushesAtEveryWrite);

            // The following line sets a 'catch-all' for Unhandled Exceptions that might occur.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Needs a running WPF Application; with Application.Current null this line throws, so
            // App must first be used after the application object exists.
            Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;

            // Registering through TypeDescriptor is process-wide: any code that asks
            // TypeDescriptor.GetConverter for double, int or uint gets these converters.
            TypeDescriptor.AddAttributes(typeof(double), new TypeConverterAttribute(typeof(DoubleConverterEx)));
            TypeDescriptor.AddAttributes(typeof(int), new TypeConverterAttribute(typeof(Int32ConverterEx)));
            TypeDescriptor.AddAttributes(typeof(uint), new TypeConverterAttribute(typeof(UInt32ConverterEx)));

            
            var factory = PersistenceManagerFactory.Instance(Environment.SpecialFolder.CommonApplicationData);
            m_persistedWindowLoc = factory.Create<WindowLocationSettings>(APP_NAME, "", true);

            // Needed because Instance is built before ShowMessageBox's own initializer runs; that
            // initializer then assigns the same kind of no-op creator again.
            ShowMessageBox ??= m => MessageBoxResult.None;
        }
        #endregion
        #region Application Functions

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            if (args.ExceptionObject is Exception ex)
            {
                TekLogger.LogCritical($"Unhandled Exception:", ex);
            }
            else
            {
                TekLogger.LogCritical($"Unhandled Exception: {args.ExceptionObject}");
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            TekLogger.LogCritical($"Unhandled Exception:", args.Exception);
            // Marking it handled keeps the dispatcher running, so a UI-thread exception is logged
            // instead of ending the application.
            args.Handled = true;
        }

        private void CurrentDomain_FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs args)
        {
            TekLogger.LogCritical($"First Chance Exception:", args.Exception);
        }

        public void OnShutdown()
        {
            lock (m_lock)
            {
                ClearView.Instance.OnShutdown();
                // Let the settings save manager save the settings.
                RuntimeAppSettings.Instance.Dispose();
                ((IDisposable)m_persistedWindowLoc).Dispose();

                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                Application.Current.DispatcherUnhandledException -= App_DispatcherUnhandledException;
            }
        }
        #endregion
    }
}
