/*
 * Wraps a chart API core and passes data queries straight through to it. A one-slot semaphore
 * guards the start and stop of live OHLCV updates. BeginUpdatingAsync subscribes to updates only
 * once. Disposal also runs only once: it calls core.RefreshOHLCVAsync if updates were started,
 * then invokes the injected refresh delegate.
 */
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;

public class ExchangeChartService : IDisposable, IAsyncDisposable
{
    private readonly IExchangeChartApiCore core;
    private readonly Func<ValueTask> refreshAsync;
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Stored as an int so that Interlocked.Exchange can flip it to 1 exactly once.
    /// </summary>
    private int _disposed;
    private bool _ready;

    internal ExchangeChartService(
        IExchangeChartApiCore core,
        Func<ValueTask> refreshAsync)
    {
        this.core = core;
        this.refreshAsync = refreshAsync;
    }

    public async Task BeginUpdatingAsync(Action<VolumedOHLC> action)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Checked under the gate, so concurrent calls start updates at most once. The action
            // passed by a later call is ignored, as is any call made after disposal has begun.
            if (!_ready && _disposed != 1)
            {
                await core.StartProcessingOHLCVUpdatesAsync(
                    action,
                    this).ConfigureAwait(false);
                _ready = true;
            }
        }
        finally
        {
            _gate.Release();
        }
    }
    
    public Task<List<VolumedOHLC>> GetVolumedOhlcAsync(
        DateTimeOffset utcEndTime,
        int? klinesLimit = null,
        CancellationToken cancellationToken = default)
        => core.GetVolumedOHLCAsync(utcEndTime, klinesLimit, cancellationToken);

    public Task<List<Kline>> GetKlinesAsync(DateTimeOffset utcEndTime, int? klinesLimit = null)
        => core.GetKlinesAsync(utcEndTime, klinesLimit);

    public List<string> GetSupportedIntervals() => core.GetSupportedIntervals();

    public bool IsHistoricalKlinesSupported() => core.IsHistoricalKlinesSupported();

    public bool UseAggTrades => core.UseAggTrades;

    /// <summary>
    /// Queues the async cleanup on the thread pool and returns without waiting, so neither its
    /// completion nor its exceptions are observed here.
    /// </summary>
    public void Dispose() => Task.Run(DisposeCoreAsync);

    public async ValueTask DisposeAsync()
    {
        try
        {
            await DisposeCoreAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
    }

    private async Task DisposeCoreAsync()
    {
        // Only the first disposal call goes on; later calls return at once, even while the first
        // is still running.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
            return;

        // Waiting on the gate keeps teardown from interleaving with a BeginUpdatingAsync that is
        // still in progress.
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_ready)
            {
                await core.RefreshOHLCVAsync(this).ConfigureAwait(false);
                _ready = false;
            }

            await refreshAsync().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
            _gate.Dispose();
        }
    }
}
