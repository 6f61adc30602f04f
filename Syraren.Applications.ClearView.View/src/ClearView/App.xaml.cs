/*
 * Application start and exit hooks. Startup creates the view-model App singleton before the
 * StartupUri main window opens and makes the implicit Window style the default for every window.
 * Exit passes control to that singleton's OnShutdown.
 */
using System.Windows;

namespace ClearView
{
    public partial class App : Application
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Create references that are shared amongst all windows in the application.
            var instance = Syraren.Applications.ClearView.ViewModel.App.Instance;

            // Force all windows to honor the application-level resources for themes
            var windowType = typeof(Window);
            // Windows are derived types, so an implicit style keyed on Window would not reach
            // them. Overriding the default style metadata applies it to all windows. FindResource
            // throws if App.xaml has no Window style.
            FrameworkElement.StyleProperty.OverrideMetadata(windowType,
                new FrameworkPropertyMetadata { DefaultValue = FindResource(windowType) });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Due to the singleton relationship between the app-wide instance and the main window,
            //  normal shutdown cannot occur when the main window's Close method is called
            // Provided now, this finalizing code should be called whenever the application is exited
            Syraren.Applications.ClearView.ViewModel.App.Instance.OnShutdown();
        }
    }
}
