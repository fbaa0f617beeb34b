using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

/// <summary>
/// The shared chart core that an <see cref="ExchangeChartService"/> facade wraps: one live sub-service per pair and
/// interval, with a subscriber list the facades join and leave.
/// </summary>
internal interface IExchangeChartApiCore
{
    Task StartProcessingOHLCVUpdatesAsync(Action<VolumedOHLC> callback, ExchangeChartService subscriber);

    Task<List<VolumedOHLC>> GetVolumedOHLCAsync(DateTimeOffset timestamp, int? limit = null,
        CancellationToken cancellationToken = default);

    Task<List<Kline>> GetKlinesAsync(DateTimeOffset timestamp, int? limit = null,
        CancellationToken cancellationToken = default);

    List<string> GetSupportedIntervals();

    bool IsHistoricalKlinesSupported();

    bool UseAggTrades { get; }

    /// <summary>Removes the subscriber; the live feed keeps running for the others.</summary>
    Task RefreshOHLCVAsync(ExchangeChartService subscriber);
}
