/*
 * Runs queued actions one at a time on a single background thread. Normal tasks go into a first-in
 * first-out queue and priority tasks onto a last-in first-out stack. Each enqueue releases the
 * semaphore once, and the worker waits on it and then takes from the stack before the queue. Every
 * action is followed by its optional callback on the same thread, and exceptions from either are
 * swallowed. StopProcessing makes the worker exit at its next wake-up, and items still pending are
 * not run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot
{
    public class TaskProcessor
    {
        public TaskProcessor()
        {
            // As a background thread it does not keep the process alive on exit.
            taskProcessor = new Thread(ProcessQueue)
            {
                IsBackground = true,
            };

            taskProcessor.Start();
        }

        public void EnqueueTask(Action task, Action? after = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // After StopProcessing, new tasks are dropped without error.
            if (isStopped)
            {
                return;
            }

            try
            {
                // Add throws InvalidOperationException once CompleteAdding has run. That covers a
                // stop racing with this call, and the method then returns without releasing the
                // semaphore.
                taskQueue.Add((task, after));
            }
            catch (InvalidOperationException)
            {
                return;
            }

            try
            {
                // Exactly one release per stored item keeps the semaphore count in step with the
                // pending work.
                semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void EnqueuePriorityTask(Action task, Action? after = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (isStopped)
            {
                return;
            }

            // Because this is a stack, if P1 and then P2 are pushed before the worker wakes, P2
            // runs first.
            priorityTaskStack.Push((task, after));

            try
            {
                semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void StopProcessing()
        {
            if (isStopped)
            {
                return;
            }

            // isStopped is volatile, so the worker sees it after the release below wakes it.
            isStopped = true;

            try
            {
                taskQueue.CompleteAdding();
            }
            catch
            {
            }

            try
            {
                semaphore.Release();
            }
            catch
            {
            }
        }

        #region Private

        private readonly Thread taskProcessor;
        private volatile bool isStopped;

        private readonly BlockingCollection<(Action action, Action? callback)> taskQueue = new();
        private readonly ConcurrentStack<(Action action, Action? callback)> priorityTaskStack = new();
        /// <summary>
        /// Starting at zero, the worker blocks until an enqueue or StopProcessing releases it.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new(0);

        private void ProcessQueue()
        {
            while (true)
            {
                semaphore.Wait();

                // The flag is checked before anything is taken, so once stopped the worker exits
                // even if both containers still hold tasks.
                if (isStopped)
                {
                    break;
                }

                // Priority wins each wake-up. With queue [A] and stack [P], the next wake-up runs
                // P and the one after runs A.
                if (priorityTaskStack.TryPop(out var priorityTask))
                {
                    Process(priorityTask.action, priorityTask.callback);
                }
                else if (taskQueue.TryTake(out var task))
                {
                    Process(task.action, task.callback);
                }
                else if (taskQueue.IsCompleted && priorityTaskStack.IsEmpty)
                {
                    break;
                }
            }
        }

        private static void Process(Action action, Action? callback)
        {
            try
            {
                // A throwing action does not stop the worker, and its callback still runs
                // afterward.
                action();
            }
            catch
            {
                // ignored
            }

            if (callback != null)
            {
                try
                {
                    callback();
                }
                catch
                {
                    // ignored
                }
            }
        }

        #endregion
    }
}
