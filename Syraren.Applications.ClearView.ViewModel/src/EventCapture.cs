/*
 * Pairs an event with a decay state that a repeating 2-second timer moves from New to HalfLife to
 * Decayed, raising DecayChanged on each change; the tick after reaching Decayed stops the timer.
 * System.Timers.Timer raises Elapsed on a thread-pool thread, so DecayChanged handlers run there.
 */
using System;
using System.Text.RegularExpressions;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
	internal class EventCapture : IDisposable
	{
		private readonly System.Timers.Timer m_timer;
		private EventDecay m_eventDecay;
		private readonly WeakEvent<EventArgs> m_decayChanged = new WeakEvent<EventArgs>();
		/// <summary>
		/// Skips an optional node-error prefix; fullMsg takes the rest, and shortMsg takes the text
		/// before the first colon, so "Foo: bar" gives shortMsg "Foo".
		/// </summary>
		internal static readonly Regex CnErrorMessageRegex = new Regex(@"(Node @ [0-9]+ error\. Reported by function: .*\n\nError: )?(?<fullMsg>(?<shortMsg>[^:]*):?.*)(\n)?");

		public EventCapture(IEvent @event)
		{
			Event = @event;
			m_eventDecay = EventDecay.New;
			m_timer = new System.Timers.Timer {Interval = 2000d, Enabled = true, AutoReset = true};
			m_timer.Elapsed += Timer_Elapsed;
			m_timer.Start();
		}

		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			switch (Decay)
			{
				case EventDecay.New:
					Decay = EventDecay.HalfLife;
					break;
				case EventDecay.HalfLife:
					Decay = EventDecay.Decayed;
					break;
				case EventDecay.Decayed:
					m_timer.Stop();
					break;
				default:
					// Any unexpected value jumps straight to Decayed.
					Decay = EventDecay.Decayed;
					break;
			}
		}

		public IWeakEvent<EventArgs> DecayChanged
		{
			get { return m_decayChanged; }
		}

		public EventDecay Decay
		{
			get { return m_eventDecay; }
			private set
			{
				if (value == m_eventDecay)
				{
					return;
				}

				m_eventDecay = value;
				m_decayChanged.Invoke(this, EventArgs.Empty);
			}
		}

		public IEvent Event { get; }

		public void Dispose()
		{
			m_decayChanged.Dispose();
			m_timer.Elapsed -= Timer_Elapsed;
			m_timer.Dispose();
		}
	}
}
