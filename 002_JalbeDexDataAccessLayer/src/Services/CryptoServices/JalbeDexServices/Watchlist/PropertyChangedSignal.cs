namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;

/// <summary>
/// Tells which of an owner's properties are still changing, and lets a caller wait until one has
/// settled.
/// </summary>
public class PropertyChangedSignal
{
    private readonly Lock sync = new();
    private readonly Dictionary<string, TaskCompletionSource> unsettled = [];

    /// <summary>
    /// A property raised as not settled keeps waiters waiting until it is raised as settled.
    /// </summary>
    public void Raise(string propertyName, bool settled)
    {
        TaskCompletionSource? waiting;
        lock (sync)
        {
            if (!settled)
            {
                unsettled.TryAdd(propertyName, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously));
                return;
            }

            unsettled.Remove(propertyName, out waiting);
        }

        waiting?.TrySetResult();
    }

    /// <summary>
    /// Completes at once when the property is settled, otherwise when it settles or the timeout
    /// passes, whichever comes first.
    /// </summary>
    public Task AfterChangesSettled(string propertyName, TimeSpan timeout)
    {
        Task settling;
        lock (sync)
        {
            if (!unsettled.TryGetValue(propertyName, out var waiting))
                return Task.CompletedTask;

            settling = waiting.Task;
        }

        return Task.WhenAny(settling, Task.Delay(timeout));
    }
}
