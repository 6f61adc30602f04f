/*
 * Creates view models through their parameterless constructors by reflection. The instance method
 * remembers the first view-model type seen for each view type and uses it for every later call
 * with that view, whatever type is passed; the static overload keeps no map. Any construction
 * failure is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.ViewModel
{
    internal class ViewModelDataContextFactory : IDataContextFactory
    {
        private readonly IDictionary<Type, Type> m_viewToViewModelType = new Dictionary<Type, Type>();

        public object CreateViewModel(Type viewType, Type viewModelType)
        {
            object viewModel = null;
            try
            {
                // Example: after (V, M) succeeds once, a later call with (V, null) or (V, N) still
                // builds an M.
                if (m_viewToViewModelType.ContainsKey(viewType))
                {
                    viewModel = Activator.CreateInstance(m_viewToViewModelType[viewType]);
                }
                else if (viewModelType != null)
                {
                    viewModel = Activator.CreateInstance(viewModelType);
                    // Recorded only after the constructor succeeds, so a type that throws is tried
                    // again on the next call.
                    m_viewToViewModelType.Add(viewType, viewModelType);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                //this catch block will handle the cannot find node 0 error gracefully and log the error while preventing
                //exception limit in debug output and flooding the log for 100s of errors thrown for the same error
                if (ex.InnerException != null && ex.InnerException is QuietLogException)
                {
                    // Activator wraps constructor exceptions in TargetInvocationException, hence
                    // the InnerException test; a QuietLogException is passed with noErrorLog set,
                    // so nothing is written.
                    LogException(ex, $"{viewType.Name} {viewModelType?.Name}", "", true);

                }
                else
                {
                    LogException(ex, $"{viewType.Name} {viewModelType?.Name}", nameof(CreateViewModel));
                }
                //catch everything--if we can't set the context, there's not much we can do
            }

            return viewModel;
        }

        public static object CreateViewModel(Type viewModelType)
        {
            if (viewModelType == null)
            {
                return null;
            }

            object viewModel = null;
            try
            {
                viewModel = Activator.CreateInstance(viewModelType);
            }
            catch (Exception ex)
            {
                LogException(ex, viewModelType.Name, nameof(CreateViewModel));
            }

            return viewModel;
        }

        private static void LogException(Exception e, string args, [CallerMemberName] string memberName = "", bool noErrorLog = false)
        {
            // Unwraps to the innermost exception so the log names the constructor's own error, not
            // the reflection wrapper.
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }
            if (!noErrorLog)
                TekLogger.LogError($"{memberName}({args}) threw {e.GetType().Name}. Exception message: {e.Message}.");
        }
    }
}
