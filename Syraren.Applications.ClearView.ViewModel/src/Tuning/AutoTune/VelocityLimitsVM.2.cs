/*
 * Exposes the node's auto-tune maximum velocity as a parameter view model shown with one decimal
 * place, and on construction requests the auto-tuner's default maximum speed as that parameter's
 * value. Construction throws when the view model cannot be created.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
  public class VelocityLimitsVM : ObservableObject, IRebindToActiveNode
  {
    #region Fields
#pragma warning disable IDE0052 // Remove unread private members
    private readonly IParameter<double> m_atMaxVel;
#pragma warning restore IDE0052 // Remove unread private members
    #endregion

    #region Constructor

    internal VelocityLimitsVM(INode node, IParamVMFactory parameterFactory)
    {
      (bool bSuccess, IParameterVM velocityVM) = parameterFactory.TryCreate(node, ParameterKeys.AtMaxVel, ParamNameFormatEnum.Long);
      MaxVelocity = velocityVM;
      // The raw parameter is looked up apart from the view model; if it is not found, the
      // default-speed request below is skipped.
      node.TryGetParam(ParameterKeys.AtMaxVel, out m_atMaxVel);
      MaxVelocity.FormatString = "{0:N1}";
      if (!bSuccess)
      {
        velocityVM.Dispose();
        throw new Exception();
      }
      // This runs on every construction, so each new instance sends the tuner's default maximum
      // speed again.
      m_atMaxVel?.ValueSetRequest(node.AutoTuner.DefaultMaxSpeed());
    }
    #endregion Constructor

    #region Properties

    public IParameterVM MaxVelocity { get; set; }

    #endregion Properties 

    #region Destructors

    /// <summary>
    /// Only the MaxVelocity wrapper is disposed, and IsDisposed keeps a second call from disposing
    /// it twice.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        base.Dispose(disposing);
        if (disposing)
        {
          MaxVelocity.Dispose();
        }
      }
    }
    #endregion Destructors
  }
}
