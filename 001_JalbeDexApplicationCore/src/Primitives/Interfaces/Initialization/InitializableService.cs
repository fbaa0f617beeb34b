/*
 * Wraps a subclass's InitializeService between Initializing and Initialized events, and exposes
 * the running task so other code can await it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;

public abstract class InitializableService
{
    public  Task InitializeTask { get; private set; } = Task.CompletedTask;

    public event Action Initializing;
    public event Action Initialized;

    public async Task Initialize(CancellationToken ct = default)
    {
        Initializing?.Invoke();

        try
        {
            InitializeTask        = InitializeService(ct);
            await InitializeTask;
        }
        finally
        {
            // Runs even when initialization throws or is cancelled, so listeners are told that it
            // ended.
            Initialized?.Invoke();
        }
    }

    protected abstract Task InitializeService(CancellationToken ct = default);
}
