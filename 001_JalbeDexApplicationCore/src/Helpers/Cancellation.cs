/*
 * Hands out shared flag tokens so that a newer request supersedes older ones. Next cancels every
 * queued token and then queues a fresh one. Last returns the oldest queued token, or creates and
 * queues one.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace JalbeDex.ApplicationCore.Helpers
{
	public sealed class SimpleCancel
	{
		private int flag;
		public void Cancel() { Interlocked.Exchange(ref flag, 1); }
		/// <summary>
		/// The volatile read pairs with the interlocked write so that other threads see the cancel.
		/// </summary>
		public bool IsCanceled => Volatile.Read(in flag) == 1;
	}

	public sealed class SimpleCancellation
	{
		private readonly ConcurrentQueue<SimpleCancel> tokens = new();

		public SimpleCancel Next()
		{
			while (tokens.TryDequeue(out var item))
			{
				item.Cancel();
			}

			var token = new SimpleCancel();
			tokens.Enqueue(token);
			return token;
		}

		public SimpleCancel Last()
		{
			if (tokens.TryPeek(out var item))
			{
				return item;
			}

			var token = new SimpleCancel();
			tokens.Enqueue(token);
			return token;
		}
	}
}
