namespace Updater.Extensions;

public static class TaskExtensions
{
    /// <summary>
    /// Awaits the task for at most the given time; throws TimeoutException when it takes longer.
    /// </summary>
    public static Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
    {
        return task.WaitAsync(timeout);
    }
}
