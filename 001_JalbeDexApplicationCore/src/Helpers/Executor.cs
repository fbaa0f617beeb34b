/*
 * Routes work relative to the WPF dispatcher thread. The AvoidMainThread methods move work to the
 * thread pool only when called on the dispatcher thread, and otherwise run it inline.
 * UseMainThread runs work on the dispatcher and waits for it, while the Defer methods queue work
 * without waiting. With no Application.Current, every method except UseMainThread runs the action
 * directly on the calling thread, and UseMainThread does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace JalbeDex.ApplicationCore.Helpers
{
	public static class Executor
	{
		public static void AvoidMainThreadAndForget(Action action, CancellationToken cancellationToken = default)
		{
			if (Application.Current == null)
			{
				action();
				return;
			}

			if (Application.Current.Dispatcher.CheckAccess())
			{
				// The task is not awaited, so the caller returns at once; the token can only stop
				// a run that has not yet started.
				Task.Run(action, cancellationToken).ConfigureAwait(false);
			}
			else
			{
				action();
			}
		}

		public static async Task AvoidMainThread(Func<Task> action, CancellationToken cancellationToken = default)
		{
			if (Application.Current == null)
			{
				await action();
				return;
			}

			if (Application.Current.Dispatcher.CheckAccess())
			{
				await Task.Run(action, cancellationToken);
			}
			else
			{
				await action();
			}
		}

		public static Task<T> AvoidMainThread<T>(Func<Task<T>> action, CancellationToken cancellationToken = default)
		{
			if (Application.Current == null)
			{
				return action();
			}

			// Returns the task directly, with the same routing as the non-generic overload.
			return Application.Current.Dispatcher.CheckAccess() ? Task.Run(action, cancellationToken) : action();
		}

		public static void UseMainThread(Action action, CancellationToken cancellationToken = default)
		{
			if (Application.Current is not { } app)
			{
				return;
			}

			Dispatcher dispatcher = app.Dispatcher;
			// Once dispatcher shutdown has begun, the action is dropped instead of invoked.
			if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
			{
				return;
			}

			if (dispatcher.CheckAccess())
			{
				action();
				return;
			}

			try
			{
				// Blocks the calling thread until the dispatcher has run the action; a
				// TaskCanceledException raised here is swallowed.
				dispatcher.Invoke(action);
			}
			catch (TaskCanceledException)
			{
			}
		}

		public static void DeferToMainThread(Action action)
		{
			if (Application.Current == null)
			{
				action();
				return;
			}

			Application.Current.Dispatcher.BeginInvoke(action);
		}

		public static void DeferToMainThread(Action action, DispatcherPriority priority)
		{
			if (Application.Current == null)
			{
				action();
				return;
			}

			Application.Current.Dispatcher.BeginInvoke(priority, action);
		}

		public static void DeferToMainThreadWhenIdle(Action action)
		{
			if (Application.Current == null)
			{
				action();
				return;
			}

			// ApplicationIdle runs the action only after pending input and rendering work on the
			// dispatcher.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, action);
		}
	}
}
