/*
 * Event data carrying one trigger flag, fixed at construction and read-only afterwards.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
  public class DataAcquisitionPointEventArgs : EventArgs
  {
    public DataAcquisitionPointEventArgs(bool trigger)
    {
      Trigger = trigger;
    }

    public bool Trigger { get; }
  }
}
