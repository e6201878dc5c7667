using System.Collections.Generic;
using System.Threading;

namespace WelmeVio.Zip
{
	/// <summary>
	/// A queue between the zip threads: Enqueue waits while the queue is full (when a capacity is
	/// given), Dequeue waits while it is empty, until the producers have all said they are done
	/// or the exit event is set.
	/// </summary>
	public class QueueOnWait<T>
	{
		private readonly Queue<T> queue = new Queue<T>();
		private readonly int capacity;
		private int producers;

		public QueueOnWait()
			: this(int.MaxValue)
		{
		}

		public QueueOnWait(int capacity)
		{
			this.capacity = capacity;
		}

		/// <summary>
		/// Each thread that will put items in the queue registers before it starts.
		/// </summary>
		public void AddProducer()
		{
			lock (queue)
				producers++;
		}

		/// <summary>
		/// A producer has put its last item; once all are done an empty queue ends the readers.
		/// </summary>
		public void ProducerDone()
		{
			lock (queue)
			{
				producers--;
				Monitor.PulseAll(queue);
			}
		}

		/// <summary>
		/// False when the exit event was set before there was room.
		/// </summary>
		public bool Enqueue(T item, WaitHandle exitEvent)
		{
			lock (queue)
			{
				while (queue.Count >= capacity)
				{
					if (exitEvent.WaitOne(0))
						return false;
					Monitor.Wait(queue, 100);
				}
				queue.Enqueue(item);
				Monitor.PulseAll(queue);
				return true;
			}
		}

		/// <summary>
		/// False when the queue is empty and every producer is done, or the exit event is set.
		/// </summary>
		public bool Dequeue(WaitHandle exitEvent, out T item)
		{
			lock (queue)
			{
				while (queue.Count == 0)
				{
					if (producers <= 0 || exitEvent.WaitOne(0))
					{
						item = default(T);
						return false;
					}
					Monitor.Wait(queue, 100);
				}
				item = queue.Dequeue();
				Monitor.PulseAll(queue);
				return true;
			}
		}
	}
}
