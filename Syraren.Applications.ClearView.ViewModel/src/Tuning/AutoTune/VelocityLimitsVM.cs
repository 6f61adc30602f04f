/*
 * Builds the velocity-limit step of auto-tune. It exposes the node's max-speed parameter as an
 * editable view model and seeds it with the tuner's default maximum. ShowVelocityWarning is true
 * when the chosen speed sits at its ceiling and that ceiling does not line up with a speed grid
 * derived from the step resolution and speed limit. Any change to the max speed, its maximum, the
 * speed limit or the step resolution raises a change notification for the warning. The raw
 * parameters are optional, and every use of them is null-guarded.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.ViewModel.Node;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
   public class VelocityLimitsVM : ObservableObject, IRebindToActiveNode, IDisposable
   {
      readonly IParameter<double> m_atMaxVel;
      readonly IParameter<double> m_speedLimit;
      readonly IParameter<int> m_stepResActive;
      bool m_disposed;

      internal VelocityLimitsVM(INode node, IParamVMFactory parameterFactory)
      {
         (bool isSuccess, IParameterVM maxVelocity) = parameterFactory.TryCreate(node, ParameterKeys.AutoTuneMaxVelocity, ParamNameFormat.DisplayLong);

         MaxVelocity = maxVelocity;

         // Uses the same key as MaxVelocity: the view model is for display and editing, while this
         // raw parameter feeds the warning.
         node.TryGetParam(ParameterKeys.AutoTuneMaxVelocity, out m_atMaxVel);
         node.TryGetParam(ParameterKeys.SpeedLimit, out m_speedLimit);
         node.TryGetParam(ParameterKeys.StepResolution, out m_stepResActive);

         MaxVelocity.FormatString = "{0:N1}";

         // Throws if the view model could not be created or the node has no auto-tuner; the is {}
         // pattern also binds autoTuner for use below.
         if (!isSuccess || !(node.AutoTuner is {} autoTuner))
         {
            maxVelocity.Dispose();
            throw new InvalidOperationException(
            "Error initializing AutoTune - VelocityLimitsVM: AutoTuner, Parameter, or Field missing.");
         }

         // Seeds the tuning maximum from the tuner's default before the handlers are attached.
         m_atMaxVel?.ValueSetRequest(autoTuner.DefaultMaxSpeed());
         m_atMaxVel?.ValueChanged.AddHandler(AutoTuneMaxVel_ValueChanged);
         m_atMaxVel?.MaxValueChanged.AddHandler(AutoTuneMaxVel_ValueChanged);
         m_speedLimit?.ValueChanged.AddHandler(AutoTuneMaxVel_ValueChanged);
         m_stepResActive?.ValueChanged.AddHandler(AutoTuneMaxVel_ValueChanged);
      }

      public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
      {
         cliNodeIds.NODEID_CS,
         cliNodeIds.NODEID_EC,
         cliNodeIds.NODEID_IP,
         cliNodeIds.NODEID_IP_NATIVE
      };

      public IParameterVM MaxVelocity { get; set; }

      private void AutoTuneMaxVel_ValueChanged(object sender, EventArgs eventArgs)
      {
         OnPropertyChanged(nameof(ShowVelocityWarning));
      }
      public bool ShowVelocityWarning
      {
         get
         {
            // # of Encoder Counts per stepper microstep
            if (m_stepResActive is null ||
                m_speedLimit is null ||
                m_atMaxVel is null ||
                m_atMaxVel.Value < m_atMaxVel.MaxValue - 1.0)
            { return false; }

            // Example: resolution 600 gives a grid step of 1000; speed limit 4600 gives round(3.6)
            // = 4, so 4*1000 = 4000 is compared with the floored maximum, and the warning shows
            // when they differ.
            double microsteppingResolution = (1000.0 / 600.0) * m_stepResActive.Value;
            double temp = Math.Round((m_speedLimit.Value - microsteppingResolution) / microsteppingResolution, 0, MidpointRounding.AwayFromZero);
            return Math.Floor(temp * microsteppingResolution) != Math.Floor(m_atMaxVel.MaxValue);
         }
      }

      protected virtual void Dispose(bool disposing)
      {
         if (!m_disposed)
         {
            if (disposing)
            {
               // Removes the constructor's subscriptions one for one.
               m_atMaxVel?.ValueChanged.RemoveHandler(AutoTuneMaxVel_ValueChanged);
               m_atMaxVel?.MaxValueChanged.RemoveHandler(AutoTuneMaxVel_ValueChanged);
               m_speedLimit?.ValueChanged.RemoveHandler(AutoTuneMaxVel_ValueChanged);
               m_stepResActive?.ValueChanged.RemoveHandler(AutoTuneMaxVel_ValueChanged);

               MaxVelocity.Dispose();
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
