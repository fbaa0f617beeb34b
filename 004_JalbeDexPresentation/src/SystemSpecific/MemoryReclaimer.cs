/*
 * Asks the .NET garbage collector to reclaim memory in two ways: a throttled background collection
 * that returns at once, and a recurring loop that compacts the large object heap. The soft path
 * keeps a shared timestamp across threads, so at most one nudge starts per fifteen-second window.
 * BeginIdleCompaction starts the loop and EndIdleCompaction stops it. Each start cancels the
 * previous loop's token source, and an interlocked flag keeps two compactions from overlapping.
 */
using System.Runtime;

namespace JalbeDex.Presentation.SystemSpecific;

public static class MemoryReclaimer
{
    static readonly TimeSpan SoftNudgeMinInterval = TimeSpan.FromSeconds(15);

    static long _lastSoftNudgeTicks;

    public static void RequestSoftCollect()
    {
        var now = DateTime.UtcNow.Ticks;
        var last = Interlocked.Read(ref _lastSoftNudgeTicks);

        // On the first call the stored ticks are 0, so the difference is huge and the check
        // passes.
        if (now - last < SoftNudgeMinInterval.Ticks)
            return;

        // Only the thread whose swap succeeds goes on. A thread that raced past the interval check
        // sees a changed value and returns.
        if (Interlocked.CompareExchange(ref _lastSoftNudgeTicks, now, last) != last)
            return;

        _ = Task.Run(() =>
        {
            // An optimized, non-blocking request, so the runtime may choose not to collect.
            // Failures are logged rather than thrown.
            try { GC.Collect(2, GCCollectionMode.Optimized, blocking: false); }
            catch (Exception ex) { Serilog.Log.Warning(ex, "[MemoryReclaimer] Soft GC nudge failed"); }
        });
    }

    static readonly TimeSpan RecurringIdleCompactInterval = TimeSpan.FromMinutes(2);
    static readonly Lock _idleCompactionLock = new();

    /// <summary>
    /// 1 while a compaction is running, 0 otherwise.
    /// </summary>
    static int _isLohRunning;

    static CancellationTokenSource? _idleCompactionCts;

    public static void BeginIdleCompaction(TimeSpan firstDelay)
    {
        CancellationTokenSource cts;
        using (_idleCompactionLock.EnterScope())
        {
            _idleCompactionCts?.Cancel();
            _idleCompactionCts?.Dispose();
            // The token comes from this local, so the new loop keeps its own source even if a
            // later call replaces the field.
            _idleCompactionCts = cts = new();
        }

        _ = RunIdleCompactionLoop(firstDelay, cts.Token);
    }

    public static void EndIdleCompaction()
    {
        using (_idleCompactionLock.EnterScope())
        {
            _idleCompactionCts?.Cancel();
            _idleCompactionCts?.Dispose();
            _idleCompactionCts = null;
        }
    }

    static async Task RunIdleCompactionLoop(TimeSpan firstDelay, CancellationToken ct)
    {
        try
        {
            // Cancelling during either delay throws OperationCanceledException, which ends the
            // loop silently.
            await Task.Delay(firstDelay, ct).ConfigureAwait(false);

            while (!ct.IsCancellationRequested)
            {
                CompactLohNow();
                await Task.Delay(RecurringIdleCompactInterval, ct).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "[MemoryReclaimer] Idle compaction loop failed");
        }
    }

    static void CompactLohNow()
    {
        if (Interlocked.Exchange(ref _isLohRunning, 1) == 1)
            return;

        try
        {
            // CompactOnce makes the next blocking gen-2 collection also compact the large object
            // heap, after which the runtime resets the mode.
            GCSettings.LargeObjectHeapCompactionMode =
                GCLargeObjectHeapCompactionMode.CompactOnce;

            GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
            // Finalizers run between the two passes, so the second collection can free objects
            // they released.
            GC.WaitForPendingFinalizers();
            GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);

        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "[MemoryReclaimer] LOH compaction failed");
        }
        finally
        {
            Interlocked.Exchange(ref _isLohRunning, 0);
        }
    }
}
