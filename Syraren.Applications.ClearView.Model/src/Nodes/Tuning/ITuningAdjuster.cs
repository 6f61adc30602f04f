/*
 * Exposes the fine-tune limits, the torque table, and per-index default gains used when adjusting
 * tuning, along with an Initializing flag callers can set and a readiness check.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    public interface ITuningAdjuster : IDisposable
    {
        int FineTuneMax { get; }
        int FineTuneMin { get; }
        int TrqTableIndex { get; }
        bool Initializing { get; set; }

        bool IsReady();
        int TorqueTableSize();
        int DefaultKip(int index);
        int DefaultKii(int index);
        double DefaultKr(int index);
    }
}
