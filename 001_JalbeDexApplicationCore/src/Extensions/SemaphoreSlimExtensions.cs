using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Extensions;

public static class SemaphoreSlimExtensions
{
    /// <summary>
    /// Runs the work once the semaphore is free, one call at a time, and frees it afterwards.
    /// </summary>
    public static async Task RunOnceAtATime(this SemaphoreSlim semaphore, Func<CancellationToken, Task> work,
        CancellationToken cancellationToken = default)
    {
        await semaphore.WaitAsync(cancellationToken);
        try
        {
            await work(cancellationToken);
        }
        finally
        {
            semaphore.Release();
        }
    }
}
