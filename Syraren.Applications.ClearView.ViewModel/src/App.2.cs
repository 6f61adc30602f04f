/*
 * Builds the application-wide singleton that starts file logging, installs custom number
 * converters and loads persisted window locations, then brings the ClearView singleton into
 * existence. Creating App.Instance runs OnStartup before ClearView.Instance is touched, so the
 * rolling log provider is already registered with the shared logger factory when the rest of the
 * model starts. OnShutdown tears things down in a fixed order under a lock: ClearView first, then
 * runtime settings, the log provider and the window-location persistence.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ExceptionServices;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Production.Logging.Standalone;
using Syraren.Utilities.Persistence;
using TM = Syraren.Utilities.MvvmToolKit.ThreadingManager;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class App
    {
        public const string AppName = "Syraren.Applications.ClearView";
        public const Environment.SpecialFolder LogFolder = Environment.SpecialFolder.CommonApplicationData;

        private const string SYRAREN = "Syraren";
        private const string LOG_FILE_NAME = "log.txt";

        /// <summary>
        /// Created from the shared factory at field initialization; its messages reach the rolling
        /// file only once OnStartup has added the provider to that factory.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<App> m_logger =
            Model.Logging.LoggerFactorySingleton.Instance.CreateLogger<App>();

        private readonly object m_lock = new object();
        private RollingFileLoggerProvider m_loggerProvider;

        private IPersistenceManager<WindowLocationSettings> m_persistedWindowLoc;

        private App()
        {
            // Must come before the ClearView access below, so logging, converters and persistence
            // exist before ClearView's constructor runs.
            OnStartup();

            var inst = ClearView.Instance;
        }

        public static App Instance
        {
            get;
        } = new App();
        public static Utilities.MvvmToolKit.MessageBoxCreator ShowMessageBox
        {
            get;
            set;
        } = m => System.Windows.MessageBoxResult.None;
        public static Action WaitForMessageBox
        {
            get;
            set;
        } = () => { };

        public WindowLocationSettings WindowLocations => m_persistedWindowLoc.Persisted;

        private static string CreateDefaultPath()
        {
            // Joins the common application data folder, "Syraren", AppName and "log.txt", giving
            // <CommonApplicationData>\Syraren\Syraren.Applications.ClearView\log.txt.
            return Path.Combine(
                Environment.GetFolderPath(LogFolder),
                SYRAREN,
                AppName,
                LOG_FILE_NAME);
        }

        /// <summary>
        /// Lets nullable analysis treat both fields as assigned once the constructor has called
        /// this method.
        /// </summary>
        [MemberNotNull(nameof(m_loggerProvider), nameof(m_persistedWindowLoc))]
        private void OnStartup()
        {
            //Ensure we always create a log.
            m_loggerProvider = new RollingFileLoggerProvider(CreateDefaultPath());
            m_loggerProvider.AddRollingStrategy(new MaxFileSizeRollingStrategy(10000000));
            m_loggerProvider.Start();

            Model.Logging.LoggerFactorySingleton.Instance.AddProvider(m_loggerProvider);
            // Exceptions no thread catches are written to the log as errors before the runtime
            // ends the process.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Replaces the converters that TypeDescriptor returns for double, int and uint
            // process-wide, so any conversion through TypeDescriptor.GetConverter for these types
            // uses the StringConverters versions.
            TypeDescriptor.AddAttributes(typeof(double),
                new TypeConverterAttribute(typeof(StringConverters.DoubleConverterEx)));
            TypeDescriptor.AddAttributes(typeof(int),
                new TypeConverterAttribute(typeof(StringConverters.Int32ConverterEx)));
            TypeDescriptor.AddAttributes(typeof(uint),
                new TypeConverterAttribute(typeof(StringConverters.UInt32ConverterEx)));

            var pmf = PersistenceManagerFactory.Instance(App.LogFolder);
            // Window locations are persisted under AppName in the same special folder used for the
            // log.
            m_persistedWindowLoc = pmf.Create<WindowLocationSettings>(AppName, "");

            // Static initializers run in declaration order, so while Instance is being built the
            // ShowMessageBox initializer has not run yet; this assigns the same do-nothing
            // fallback so the property is not null during startup.
            if (ShowMessageBox == null)
                ShowMessageBox = m => System.Windows.MessageBoxResult.None;
        }

        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            m_logger.LogError($"Unhandled Exception: {e.ExceptionObject}");
        }

        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            m_logger.LogError($"First Chance Exception: {e.Exception}");
        }

        /// <summary>
        /// Guarded by m_lock so concurrent calls do not interleave; ClearView shuts down before the
        /// log provider is disposed.
        /// </summary>
        public void OnShutdown()
        {
            lock (m_lock)
            {
                ClearView.Instance.OnShutdown();
                RuntimeAppSettings.Instance.Dispose();
                m_loggerProvider.Dispose();

                //lets kill any persistence that we may have leaking around.
                m_persistedWindowLoc.Dispose();
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when the provider reports no path.
        /// </summary>
        public string LogFilePath => m_loggerProvider.LogFilePath ?? string.Empty;
    }
}
