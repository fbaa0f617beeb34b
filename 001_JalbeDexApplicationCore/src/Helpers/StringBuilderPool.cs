/*
 * Keeps returned StringBuilders for reuse across threads; Rent clears a pooled builder or makes a
 * new one.
 */
using System.Collections.Concurrent;
using System.Text;

namespace JalbeDex.ApplicationCore.Helpers
{
	public static class StringBuilderPool
	{
		private static readonly ConcurrentBag<StringBuilder> pool = [];

		public static StringBuilder Rent()
		{
			if (!pool.TryTake(out var sb))
			{
				return new StringBuilder();
			}

			sb.Clear();
			return sb;
		}

		public static void Return(StringBuilder stringBuilder)
		{
			if (stringBuilder != null)
			{
				// The pool has no size limit, and a returned builder keeps its capacity.
				pool.Add(stringBuilder);
			}
		}
	}
}
