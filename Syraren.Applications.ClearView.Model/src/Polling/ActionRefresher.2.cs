/*
 * A leaf refresher that runs one supplied callback per refresh pass, gated by cancellation and by
 * an optional predicate that sees whether the pass is full. It has no children and records no
 * exceptions, and anything the callback throws is not caught here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class ActionRefresher : RefresherBase
    {
        private readonly Action m_action;
        private readonly Func<bool, bool> m_shouldRefresh;
        private readonly CancellationToken m_cancellationToken;
        public override IWeakEvent<ClearView.Model.Polling.ExceptionEventArgs> NewException { get; } = new WeakEvent<ExceptionEventArgs>();

        public ActionRefresher(string name, Action action, CancellationToken cancellationToken)
        {
            m_action = action;
            m_cancellationToken = cancellationToken;
            Name = name;
            // The default predicate ignores the full flag, so the action runs on every partial and
            // full pass until the token is cancelled.
            m_shouldRefresh = _ => true;
        }

        public ActionRefresher(string name, Action action, Func<bool, bool> shouldRefresh, CancellationToken cancellationToken)
        {
            m_action = action;
            m_cancellationToken = cancellationToken;
            Name = name;
            m_shouldRefresh = shouldRefresh;
        }

        public override string Name { get; }

        public override IEnumerable<IRefresher> NestedRefreshers => Enumerable.Empty<IRefresher>();

        public override IEnumerable<Exception> Exceptions => Enumerable.Empty<Exception>();

        public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

        protected override void _Refresh(bool full)
        {
            if (IsHalted)
            {
                return;
            }

            // The predicate receives the full flag; for example, a predicate that returns full
            // runs the action only on full passes.
            if (!m_shouldRefresh(full))
            {
                return;
            }

            m_action();
            // The count rises only after the action returns, so a throwing action leaves it
            // unchanged.
            RefreshItemCount++;
        }
    }
}
