/*
 * Contract for one exchange's chart feed, set up with a currency pair and interval. It pushes live
 * candles to a callback and fetches candles or klines ending at a UTC time. It also reports
 * supported intervals and whether history and aggregated trades are used.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public interface IExchangeChartSubService : IDisposable
{
    void Initialize(CurrencyPair currencyPair, string interval);
    void BeginUpdating(Action<VolumedOHLC> onUpdate);

    /// <summary>
    /// A null klinesLimit leaves the number of returned candles to the implementation.
    /// </summary>
    Task<List<VolumedOHLC>> GetVolumedOhlcAsync(DateTimeOffset utcEndTime, int? klinesLimit = null,
        CancellationToken cancellationToken = default);

    Task<List<Kline>> GetKlinesAsync(DateTimeOffset utcEndTime, int? klinesLimit = null,
        CancellationToken cancellationToken = default);

    List<string> GetSupportedIntervals();
    bool IsHistoricalKlinesSupported();
    bool UseAggTrades();
    ValueTask DisposeAsync();
}
