using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS
{
    /// <summary>
    /// Interface for the GStop/RAS Manager
    /// </summary>
    public interface IRASManager : System.IDisposable
    {
        /// <summary>
        /// Returns the current list of RAS Time Strings
        /// </summary>
        IReadOnlyCollection<string> RASTimeValues { get; }

        /// <summary>
        /// Gets/Sets the selected RAS Time
        /// </summary>
        string SelectedRASTime { get; set; }

        /// <summary>
        /// Returns if GStop is availible for the current node
        /// </summary>
        bool GStopAvailable { get; }

        /// <summary>
        /// Returns the current list of GStop Mode Strings
        /// </summary>
        IReadOnlyCollection<string> GStopModeValues { get; }

        /// <summary>
        /// Gets/Sets the selected GStop Mode
        /// </summary>
        string SelectedGStopMode { get; set; }

        /// <summary>
        /// Returns the current list of Attack Values
        /// </summary>
        IReadOnlyCollection<int> AttackValues { get; }

        /// <summary>
        /// Returns the current list of GStop Values
        /// </summary>
        IReadOnlyCollection<double> GStopValues { get; }

        /// <summary>
        /// Will increment the attack index
        /// </summary>
        public void IncrementAttack() { }

        /// <summary>
        /// Will decrement the attack index
        /// </summary>
        public void DecrementAttack() { }

        /// <summary>
        /// Will increment the GStop index
        /// </summary>
        public void IncrementGStop() { }

        /// <summary>
        /// Will decrement the GStop index
        /// </summary>
        public void DecrementGStop() { }
    }
}
