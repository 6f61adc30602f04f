/*
 * Creates view models by reflection for views, remembering the first view-model type that
 * succeeded for each view type. Failures do not propagate; they are logged as warnings naming the
 * innermost exception, and the caller receives null.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Syraren.Applications.ClearView.ViewModel
{
    internal class ViewModelDataContextFactory : IDataContextFactory
    {
        private readonly ILogger<ViewModelDataContextFactory> m_logger =
            Model.Logging.LoggerFactorySingleton.Instance.CreateLogger<ViewModelDataContextFactory>();

        /// <summary>
        /// Filled only after a successful creation, so a view type whose first attempt failed can
        /// be tried again with another type.
        /// </summary>
        private readonly IDictionary<Type, Type> m_viewToViewModelType = new Dictionary<Type, Type>();

        public object CreateViewModel(Type viewType, Type viewModelType)
        {
            object vmInstance = null;

            try
            {
                // Once a view type is cached, its stored type wins and the viewModelType argument
                // is ignored, even when it is null.
                if (m_viewToViewModelType.ContainsKey(viewType))
                {
                    vmInstance = Activator.CreateInstance(m_viewToViewModelType[viewType]);
                }
                else if (viewModelType != null)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // type.
                    vmInstance = Activator.CreateInstance(viewModelType);
                    m_viewToViewModelType.Add(viewType, viewModelType);
                }
            }
            catch (Exception e)
            {
                LogException(e, viewType.Name + " " + viewModelType?.Name);
            }

            return vmInstance;
        }

        public object CreateViewModel(Type viewModelType)
        {
            if (viewModelType == null)    
                return null;    
                
            object vmInstance = null;    
            
            try    
            {    
                vmInstance = Activator.CreateInstance(viewModelType);    
            }    
            catch (Exception e)    
            {    
                LogException(e, viewModelType.Name);    
            }    
                
            return vmInstance;
        }

        /// <summary>
        /// Constructor failures arrive wrapped, for example in a TargetInvocationException, so the
        /// loop walks to the innermost exception. Example output: "CreateViewModel(MyView MyVM)
        /// threw InvalidOperationException. Exception message: ...".
        /// </summary>
        private void LogException(Exception e, string args, [CallerMemberName] string memberName = "")
        {
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }

            m_logger.LogWarning(memberName + "(" + args + ") threw " + e.GetType().Name +
                                ". Exception message: " + e.Message + ".");
        }
    }
}
