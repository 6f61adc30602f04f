using System.Collections.Generic;
// ReSharper disable StringLiteralTypo
// ReSharper disable CommentTypo

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS
{
    public interface IRASManager : System.IDisposable
    {
        /// <summary>
        /// Returns list of valid RAS Time values in string format.
        /// </summary>
        IReadOnlyCollection<string> RASTimeValues { get; }

        /// <summary>
        /// Gets or sets the currently selected RAS time.
        /// </summary>
        string SelectedRASTime { get; set; }

        /// <summary>
        /// Returns boolean value indicating whether the GStop parameters in the SelectedGStopMode property 
        /// should be enabled for modification.
        /// 
        /// Note that the SelectedGStopMode property can return "N/A" even when GStopAvailable is true if 
        /// the current value of the GStop parameter can't be matched with a valid GStop mode by the RASManager,
        /// in which case it will also attempt to force the SelectedGStopMode value to the default mode.  Therefore, 
        /// when exposing this functionality via the UI it might best to only enable controls on the UI visible to 
        /// the user if both GStopAvailable is true and SelectedGStopMode doesn't return "N/A".
        /// </summary>
        bool GStopAvailable { get; }

        /// <summary>
        /// Returns list of valid GoStop Mode values each containing a GStop type and an estimated average delay in ms.
        /// </summary>
        IReadOnlyCollection<string> GStopModeValues { get; }
        
        /// <summary>
        /// Gets or sets the currently selected GStop mode.
        /// </summary>
        string SelectedGStopMode { get; set; }
        
        /// <summary>
        /// Returns list of available velocity filter 'attack' values which are in ADU/ms.
        /// </summary>
        IReadOnlyCollection<int> AttackValues { get; }

        /// <summary>
        /// Returns list of available torque filter class index options which correspond to an aggressiveness value.
        /// </summary>
        IReadOnlyCollection<double> GStopValues { get; }

        /// <summary>
        /// Increments the current velocity filter attack value by one index in the AttackValues collection.
        /// </summary>
        public void IncrementAttack() { }

        /// <summary>
        /// Decrements the current velocity filter attack value by one index in the AttackValues collection.
        /// </summary>
        public void DecrementAttack() { }

        /// <summary>
        /// Increments the index of the current torque filter class by 1.
        /// </summary>
        public void IncrementGStop() { }

        /// <summary>
        /// Decrements the index of the current torque filter class by 1.
        /// </summary>
        public void DecrementGStop() { }
    }
}
