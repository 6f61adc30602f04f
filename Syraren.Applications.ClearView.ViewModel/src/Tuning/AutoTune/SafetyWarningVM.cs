/*
 * Holds the auto-tune safety acknowledgement step: a single bindable flag that the user sets, plus
 * the list of node types the step applies to. It holds no node references or subscriptions, so
 * disposal only marks the instance as disposed.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Utilities.Logging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
   public class SafetyWarningVM : ObservableObject, IRebindToActiveNode, IDisposable
   {
      bool m_warningAcknowledged;
      bool m_disposed;

      internal SafetyWarningVM()
      { }

      /// <summary>
      /// A new list is built on each read, so callers never share or change one instance.
      /// </summary>
      public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds>
      {
         sFndCLIWrapper.cliNodeIds.NODEID_CS,
         sFndCLIWrapper.cliNodeIds.NODEID_EC,
         sFndCLIWrapper.cliNodeIds.NODEID_IP,
         sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE
      };

      public bool SafetyWarningAcknowledged
      {
         get => m_warningAcknowledged;
         // SetProperty raises PropertyChanged only when the value actually changes.
         set => SetProperty(ref m_warningAcknowledged, value);
      }

      protected virtual void Dispose(bool disposing)
      {
         if (!m_disposed)
         { m_disposed = true; }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
