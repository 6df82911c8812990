/*
 * Hands an awaiting consumer only the newest value set since its last take and discards the older
 * ones.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ZalraTix.DataStructure
{
	public class AsyncMostRecentValueQueue<T>
	{
		private readonly SemaphoreSlim _semaphore;
		private readonly ConcurrentQueue<T> _queue;

		public AsyncMostRecentValueQueue()
		{
			_semaphore = new SemaphoreSlim(0);
			_queue = new ConcurrentQueue<T>();
		}

		public void Set(T value)
		{
			_queue.Enqueue(value);
			_semaphore.Release();
		}

		public async Task<T> TakeAsync(CancellationToken cancellationToken = default)
		{
			T value;
			do
			{
				await _semaphore.WaitAsync(cancellationToken);
			} while (!_queue.TryDequeue(out value));

			// Drains everything left and keeps the last value. After Set(1), Set(2), Set(3), one
			// take returns 3. The two leftover semaphore counts later pass with an empty queue,
			// and the retry loop above absorbs them.
			while (_queue.TryDequeue(out var newer))
				value = newer;

			return value;
		}
	}
}
