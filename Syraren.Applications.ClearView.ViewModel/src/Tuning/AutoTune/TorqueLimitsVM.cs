/*
 * Builds the torque-limit step of auto-tune. It wraps the node's torque-limit parameter as an
 * editable TorqueLimit and derives a separate auto-tune maximum torque from it and a slider
 * position. A change to TorqueLimit or to the slider recomputes and writes that maximum, while
 * changes to the motor's Ke or IMax only refresh the peak-torque label. The constructor throws if
 * any required parameter is missing, and Dispose unhooks the handlers and disposes both parameter
 * view models it created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
   public class TorqueLimitsVM : ObservableObject, IRebindToActiveNode, IDisposable
   {
      /// <summary>
      /// Threshold in the same units as the text of TorqueLimit; at or below it, the maximum torque
      /// simply copies TorqueLimit.
      /// </summary>
      private const int MIN_AT_TRQ_PCT = 40;
      private const double KE_TO_KV = 1.3514;
      private const double OZ_IN_TO_NM = 0.00706155183333;
      private const double COS_30_DEG = 0.866025;

      private readonly IParameter<double> m_keParam;
      private readonly IParameter<double> m_iMaxParam;
      private readonly IParameterVM m_autoTuneMaxTorque;
      private int m_torqueSliderValue;
      private bool m_disposed;

      internal TorqueLimitsVM(INode node, IParamVMFactory paramFactory)
      {
         bool isSuccess = true;

         // TorqueLimit is displayed on the tuning page just under the motor selection textbox
         (bool torqueLimitCreated, IParameterVM torqueLimit) = paramFactory.TryCreate(node, ParameterKeys.TorqueLimit, ParamNameFormat.DisplayLong);
         TorqueLimit = torqueLimit;
         isSuccess &= torqueLimitCreated;

         node.TryGetParam(ParameterKeys.MotorKe, out IParameter<double>  keParam);
         node.TryGetParam(ParameterKeys.IMax, out IParameter<double> iMaxParam);
         (bool maxTorqueCreated, IParameterVM maxTorque) = paramFactory.TryCreate(node, ParameterKeys.AutoTuneMaxTorque, ParamNameFormat.DisplayLong);
         m_autoTuneMaxTorque = maxTorque;

         // A failed view-model creation or a missing Ke or IMax parameter aborts construction
         // before any handler is attached.
         if (!(isSuccess & maxTorqueCreated) || keParam == null || iMaxParam == null)
         {
            torqueLimit?.Dispose();
            maxTorque?.Dispose();
            throw new InvalidOperationException(
               "Error initializing AutoTune - TorqueLimitsVM: Node Parameter or Field missing.");
         }

         m_keParam = keParam;
         m_iMaxParam = iMaxParam;

         m_keParam.ValueChanged.AddHandler(PeakTorqueLabel_ValueChanged);
         m_iMaxParam.ValueChanged.AddHandler(PeakTorqueLabel_ValueChanged);

         // Starting at the slider maximum makes the derived maximum equal TorqueLimit; the setter
         // already calls TorqueLimit_ValueChanged, so m_autoTuneMaxTorque must be assigned before
         // this line.
         TorqueSliderValue = TorqueSliderMax;
         TorqueLimit.ValueChanged.AddHandler(TorqueLimit_ValueChanged);

         // Trigger initial update of the TorqueLimit>PureController (maxTorque) since the maxTorque defaults to 
         // matching the TorqueLimit setting. Failure to do this will leave the value as whatever it was previously.
         TorqueLimit_ValueChanged(this, System.EventArgs.Empty);
      }

      public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
      {
         cliNodeIds.NODEID_CS,
         cliNodeIds.NODEID_EC,
         cliNodeIds.NODEID_IP,
         cliNodeIds.NODEID_IP_NATIVE
      };

      public IParameterVM TorqueLimit { get; set; }

      public string PeakTorqueLabel
      {
         get
         {
            // The first figure is the product of KE_TO_KV, Ke, IMax and COS_30_DEG, and the second
            // is that product scaled by OZ_IN_TO_NM; both are recomputed on every read.
            double ozIn = KE_TO_KV * m_keParam.Value * m_iMaxParam.Value * COS_30_DEG;
            double nm = ozIn * OZ_IN_TO_NM;            return $"{ozIn:#,###} (oz-in); {nm:#,###.00} (N-m)";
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
            // Parses with the current culture; text that does not parse counts as under the
            // minimum.
            if (double.TryParse(TorqueLimit.Value, out double torque))
            {
               return torque <= MIN_AT_TRQ_PCT;
            }

            return true;
         }
      }

      public static int TorqueSliderMax => 11;

      public static int TorqueSliderMin => 1;

      public int TorqueSliderValue
      {
         get => m_torqueSliderValue;
         set
         {
            if (SetProperty(ref m_torqueSliderValue, value))
            {
               TorqueLimit_ValueChanged(this, System.EventArgs.Empty);
            }
         }
      }

      /// <summary>
      /// Recomputes the auto-tune maximum from TorqueLimit and the slider. At or under the minimum,
      /// the text is copied as is; above it, the value is pulled down linearly toward the minimum
      /// as the slider moves down.
      /// </summary>
      private void TorqueLimit_ValueChanged(object sender, System.EventArgs e)
      {
         // Recompute value
         OnPropertyChanged(nameof(TorqueLimitUnderMinPercent));
         // Text that does not parse leaves the maximum unchanged.
         if (double.TryParse(TorqueLimit.Value, out double torque))
         {
            if (TorqueLimitUnderMinPercent)
            {
               m_autoTuneMaxTorque.Value = TorqueLimit.Value;
            }
            else
            {
               // Example: torque 100 and slider 6 give remainder 60, delta 5, addend 60*5/10 = 30
               // and a maximum of 70; slider 11 gives 100, and slider 1 gives exactly 40.
               double remainder = torque - MIN_AT_TRQ_PCT;
               double delta = TorqueSliderMax - TorqueSliderValue;
               double addend = (remainder * delta) / (TorqueSliderMax - 1);
               double maxTorque = torque - addend;
               // The result is written back as text in the current culture, the same culture used
               // to parse TorqueLimit.
               m_autoTuneMaxTorque.Value = maxTorque.ToString(CultureInfo.CurrentCulture);
            }
         }
      }
           

      protected virtual void Dispose(bool disposing)
      {
         if (!m_disposed)
         {
            if (disposing)
            {
               m_keParam.ValueChanged.RemoveHandler(PeakTorqueLabel_ValueChanged);
               m_iMaxParam.ValueChanged.RemoveHandler(PeakTorqueLabel_ValueChanged);
               TorqueLimit.ValueChanged.RemoveHandler(TorqueLimit_ValueChanged);

               // The constructor created both view models, so this instance disposes them.
               m_autoTuneMaxTorque.Dispose();
               TorqueLimit.Dispose();
            }
            m_disposed = true;
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
