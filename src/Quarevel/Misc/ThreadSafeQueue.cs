/*
 * Blocking FIFO of objects shared between threads: Dequeue waits on the inner queue's monitor
 * until Enqueue adds an item and pulses, rechecking emptiness after every wake.
 */
using System.Collections;

namespace Quarevel.Misc
{
	public class ThreadSafeQueue
	{
		private Queue queue = new Queue();

		public ThreadSafeQueue()
		{
		}

		public object Dequeue()
		{
			object res;

			lock (this.queue)
			{
				while (this.queue.Count == 0)
				{
					System.Threading.Monitor.Wait(this.queue);
				}

				res = this.queue.Dequeue();
			}

			return res;
		}


		
		public void Enqueue(object obj)
		{
			lock (this.queue)
			{
				this.queue.Enqueue(obj);
				System.Threading.Monitor.PulseAll(this.queue);
			}
		}

	}
}
