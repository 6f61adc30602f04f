/*
 * Prepares the auto-tune torque settings. It wraps the node's torque limit and auto-tune maximum
 * torque as parameter view models, shows a peak torque derived from the motor's Ke and maximum
 * current, and maps a 1–11 slider onto the auto-tune maximum. Whenever the torque limit or the
 * slider changes, TorqueLimit_ValueChanged recomputes the auto-tune maximum as a percentage
 * between 40% and the torque limit; changes to Ke or maximum current refresh the peak label.
 * Construction fails when either view model or either motor parameter is missing, and Dispose
 * removes every handler the constructor added.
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
  public class TorqueLimitsVM : ObservableObject, IRebindToActiveNode
  {
    #region Constants
    private const int MIN_AT_TRQ_PCT = 40;
    private const double KE_TO_KV = 1.3524;  // number of cycles/sec that the law of induction will produce 
                                             // 1 Volt (RMS) at the motor’s terminals for each RPM of shaft speed
    private const double OZ_IN_TO_NM = 0.00706155183333;
    private const double COS_30_DEG = 0.866025;
    #endregion

    #region Fields
    private readonly IParameter<double> m_keParam;
    private readonly IParameter<double> m_iMaxParam;
    private readonly IParameterVM m_autoTuneMaxTorque;
    private int m_torqueSliderValue;
    #endregion

    #region Constructor

    /// <summary>
    /// If any piece is missing, the constructor disposes whichever view models were created and
    /// then throws.
    /// </summary>
    internal TorqueLimitsVM(INode node, IParamVMFactory paramFactory)
    {
      (bool bSuccess1, IParameterVM torqueVM) = paramFactory.TryCreate(node, ParameterKeys.TorqueLimit, ParamNameFormatEnum.Long);
      TorqueLimit = torqueVM;
      bool bSuccess = bSuccess1;
      node.TryGetParam(ParameterKeys.MotorKeIntegrated, out IParameter<double> ke);
      node.TryGetParam(ParameterKeys.MotorCurMax, out IParameter<double> iMax);
      (bool bSuccess2, IParameterVM atTorqueLimitVM) = paramFactory.TryCreate(node, ParameterKeys.AtMaxTorqueLimit, ParamNameFormatEnum.Long);
      m_autoTuneMaxTorque = atTorqueLimitVM;
      bSuccess = bSuccess && bSuccess2;

      if (!bSuccess || ke == null || iMax == null)
      {
        torqueVM?.Dispose();
        atTorqueLimitVM?.Dispose();
        throw new Exception();
      }
      // TorqueLimit and m_autoTuneMaxTorque must be assigned before the slider is set below,
      // because the slider setter runs TorqueLimit_ValueChanged, which reads the first and writes
      // the second.
      m_keParam = ke;
      m_iMaxParam = iMax;
      m_keParam.ValueChanged.AddHandler(PeakTorqueLabel_ValueChanged);
      m_iMaxParam.ValueChanged.AddHandler(PeakTorqueLabel_ValueChanged);
      // Starting at the slider maximum makes the auto-tune limit equal to the torque limit.
      TorqueSliderValue = TorqueSliderMax;
      TorqueLimit.ValueChanged.AddHandler(TorqueLimit_ValueChanged);
      TorqueLimit_ValueChanged(this, EventArgs.Empty);
    }
    #endregion Constructor

    #region Properties
    public IParameterVM TorqueLimit { get; set; }

    public string PeakTorqueLabel
    {
      get
      {
        // The #,### format rounds to whole oz-in, so 1234.6 shows as "1,235", while a value of 0
        // prints an empty oz-in figure and ".00" for N-m.
        double ozInPeakTorque = KE_TO_KV * m_keParam.Value * m_iMaxParam.Value * COS_30_DEG;
        double mNPeakTorque = ozInPeakTorque * OZ_IN_TO_NM;  // Convert to metric system
        string displayString = String.Format("{0:#,###} (oz-in); {1:#,###.00} (N-m)", ozInPeakTorque, mNPeakTorque);
        return displayString;
      }
    }

    private void PeakTorqueLabel_ValueChanged(object sender, EventArgs args)
    {
      OnPropertyChanged(nameof(PeakTorqueLabel));
    }

    public bool TorqueLimitUnderMinPercent
    {
      get
      {
        // Text that does not parse leaves 0, which counts as under the minimum.
        double.TryParse(TorqueLimit.Value, out double trqLimitPercent);
        // Since the slider value starts at 1, we can't have the torque limit go below
        // 40%
        return trqLimitPercent <= MIN_AT_TRQ_PCT;
      }
    }

    public int TorqueSliderMax
    {
      get { return 11; }
    }

    public int TorqueSliderMin
    {
      get { return 1; }
    }

    public int TorqueSliderValue
    {
      get => m_torqueSliderValue;
      set
      {
        if (SetProperty(ref m_torqueSliderValue, value))
        {
          TorqueLimit_ValueChanged(this, EventArgs.Empty);
        }
      }
    }
    #endregion Properties

    #region Event Handlers
    private void TorqueLimit_ValueChanged(object sender, EventArgs e)
    {
      // The under-minimum flag is announced on every change, even when the text does not parse and
      // nothing else is updated.
      OnPropertyChanged(nameof(TorqueLimitUnderMinPercent));

      if (double.TryParse(TorqueLimit.Value, out double torqueLimitPercent))
      {
        // At or below 40% there is no room to scale, so the auto-tune limit copies the torque
        // limit unchanged.
        if (TorqueLimitUnderMinPercent)
        {
          m_autoTuneMaxTorque.Value = TorqueLimit.Value;
          return;
        }
        // Linear map: slider 11 keeps the full limit and slider 1 drops it to 40%. With a limit of
        // 100, the range is 60, and slider 6 gives a factor of 5, so 60*5/10 = 30 and the
        // auto-tune limit is 70.
        double MaxTorqueLimitRange = torqueLimitPercent - MIN_AT_TRQ_PCT;
        double sliderFactor = TorqueSliderMax - TorqueSliderValue;
        double torqueFactor = (MaxTorqueLimitRange * sliderFactor) / (TorqueSliderMax - 1);
        // The result is written back as text in the current culture, the same culture TryParse
        // reads it with.
        double autoTuneLimitAdjust =  torqueLimitPercent - torqueFactor;
        // Convert back to string
        m_autoTuneMaxTorque.Value = autoTuneLimitAdjust.ToString();
      }
    }

    #endregion Event Handlers

    #region Destructors
    /// <summary>
    /// Guarded by IsDisposed so a second call does nothing; the handlers are removed before the
    /// wrapped view models are disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        base.Dispose(disposing);
        if (disposing)
        {
          m_keParam.ValueChanged.RemoveHandler(PeakTorqueLabel_ValueChanged);  // don't want to keep resubscribing each time node's rediscovered
          m_iMaxParam.ValueChanged.RemoveHandler(PeakTorqueLabel_ValueChanged);
          TorqueLimit.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);
          m_autoTuneMaxTorque.Dispose();
          TorqueLimit.Dispose();
        }
      }
    }
    #endregion Destructors
  }
}
