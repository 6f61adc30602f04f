/*
 * A weak event reaches a live subscriber, drops one whose target was collected, and with
 * InvokeAggregateExceptions still runs the later handlers after one throws.
 */
using System.Runtime.CompilerServices;
using Syraren.Utilities.WeakEvents;
using Xunit;

namespace Utilities.Tests
{
    public class WeakEventTests
    {
        private class Listener
        {
            /// <summary>
            /// Static so the collected listener's calls can be counted after it is gone. It must
            /// stay 0.
            /// </summary>
            public static int Collected;
            public readonly List<int> Seen = new List<int>();

            public void OnValue(object sender, EventArgs args) => Seen.Add(((Args)args).Value);

            public void OnValueCounted(object sender, EventArgs args) => Collected++;
        }

        private class Args(int value) : EventArgs
        {
            public int Value { get; } = value;
        }

        /// <summary>
        /// Not inlined, so the temporary listener is unreachable once this method returns and a
        /// collection can free it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference SubscribeTemporary(IWeakEvent<Args> weakEvent)
        {
            var temporary = new Listener();
            weakEvent.AddHandler(temporary.OnValueCounted);
            return new WeakReference(temporary);
        }

        [Fact]
        public void ReachesLiveHandlerAndDropsCollectedOne()
        {
            var weakEvent = new WeakEvent<Args>();
            var live = new Listener();
            weakEvent.AddHandler(live.OnValue);
            var gone = SubscribeTemporary(weakEvent);

            // Collecting, running finalizers and collecting again gives the collector a full
            // chance to free the temporary listener.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The weak event did not keep its subscriber's target alive.
            Assert.False(gone.IsAlive);
            weakEvent.Invoke(this, new Args(7));

            Assert.Equal(new[] { 7 }, live.Seen);
            Assert.Equal(0, Listener.Collected);

            weakEvent.RemoveHandler(live.OnValue);
            // False here shows the entry of the collected listener is also gone, not just the
            // removed live one.
            Assert.False(weakEvent.HasHandlers);
            // Keeps the live listener reachable up to this point, so the collections above cannot
            // drop it.
            GC.KeepAlive(live);
        }

        [Fact]
        public void InvokeAggregateExceptionsRunsEveryHandlerThenThrows()
        {
            var weakEvent = new WeakEvent<EventArgs>();
            var order = new List<string>();
            weakEvent.AddHandler((s, e) => { order.Add("first"); throw new InvalidOperationException(); });
            weakEvent.AddHandler((s, e) => order.Add("second"));

            // The first handler throws, yet the second still runs. The single failure comes back
            // wrapped in one AggregateException.
            var thrown = Assert.Throws<AggregateException>(() => weakEvent.InvokeAggregateExceptions(this, EventArgs.Empty));

            Assert.Equal(new[] { "first", "second" }, order);
            Assert.IsType<InvalidOperationException>(Assert.Single(thrown.InnerExceptions));
        }
    }
}
