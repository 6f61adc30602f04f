/*
 * Keeps only the newest Size items: each Enqueue adds the item, then drops items from the head
 * until Count is within Size.
 */
using System.Collections.Generic;


namespace Syraren.Controls.Scope
{
	/// <summary>
	///     Implements fixed-size queue, where the extra elements are 'pushed out' of the queue
	/// </summary>
	public class FixedSizeQueue<T>
		: Queue<T>
	{
		private readonly object m_lock = new object();

		public FixedSizeQueue(int size)
		{
			Size = size;
		}

		public int Size { get; private set; }

		/// <summary>
		/// Hides Queue&lt;T&gt;.Enqueue rather than overriding it, so the limit applies only
		/// through a FixedSizeQueue reference.
		/// </summary>
		public new void Enqueue(T item)
		{
			lock (m_lock)
			{
				base.Enqueue(item);
				// With Size 3 and three items held, a fourth Enqueue drops the oldest; a Size of
				// zero or less leaves the queue empty.
				while (Count > Size)
					TryDequeue(out _);
			}
		}
	}
}
