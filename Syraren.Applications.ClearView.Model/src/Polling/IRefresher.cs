/*
 * Describes a refresh unit that can nest child refreshers, collects exceptions and raises
 * NewException for each one, and refreshes either partly or fully on request.
 */
using System;
using System.Collections.Generic;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{

    public interface IRefresher
    {
        IWeakEvent<ExceptionEventArgs> NewException { get; }
        IEnumerable<IRefresher> NestedRefreshers { get; }
        IEnumerable<System.Exception> Exceptions { get; }
        string Name { get; }
        bool IsHalted { get; }
        bool FullRefreshRequested { get; }
        uint RefreshItemCount { get; }
        void RequestFullRefresh();
        /// <summary>
        /// full is false unless passed; RequestFullRefresh raises FullRefreshRequested instead of
        /// refreshing at once.
        /// </summary>
        void Refresh(bool full = false);
    }
}
