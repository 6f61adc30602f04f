/*
 * Holds one flag recording whether the auto-tune safety warning has been acknowledged; it starts
 * false, and its setter raises a change notification through SetProperty. The class keeps no node
 * state even though it implements IRebindToActiveNode.
 */
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Events;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
   public class SafetyWarningVM:ObservableObject, IRebindToActiveNode
   {
      #region Fields

      private bool m_warningAcknowledged;

      #endregion Fields

      #region Constructor

      internal SafetyWarningVM()
      {
         //no-op
      }

      #endregion Constructor

      #region Properties

      public bool SafetyWarningAcknowledged
      {
         get { return m_warningAcknowledged; }
         set
         {
            SetProperty(ref m_warningAcknowledged, value);
         }
      }

      #endregion Properties

      
   }
}
