using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.UseCases.Chart.ChartGetHistoricalCurrencyPairBySymbol;

/// <summary>
/// The klines of <see cref="GetHistoricalCurrencyPairBySymbolInput"/>, oldest first, and where they came from.
/// </summary>
public sealed class GetHistoricalCurrencyPairBySymbolOutput
{
    public required IReadOnlyList<HistoricalKline> Data { get; init; }
    public required DataUpdateType DataUpdateType { get; init; }
    public required DataServerType PriorityServerType { get; init; }
}

/// <summary>
/// A kline with its close time and its prices split by the market it was traded on (the other market's stay null).
/// </summary>
public sealed class HistoricalKline(
    decimal open,
    decimal high,
    decimal low,
    decimal close,
    DateTime start,
    TimeSpan span,
    decimal volume,
    decimal? quoteVolume = null)
    : Kline(open, high, low, close, start, span, volume, quoteVolume)
{
    public DateTime OpenTime => DateTime;
    public DateTime CloseTime => DateTime + TimeSpan;
    public TradeVolumeType TradeVolumeType { get; init; }
    public decimal? SpotOpen { get; init; }
    public decimal? SpotHigh { get; init; }
    public decimal? SpotLow { get; init; }
    public decimal? SpotClose { get; init; }
    public decimal? FuturesOpen { get; init; }
    public decimal? FuturesHigh { get; init; }
    public decimal? FuturesLow { get; init; }
    public decimal? FuturesClose { get; init; }
    public decimal? VolumeFutures { get; init; }
    public decimal? BuyVolumeBase { get; init; }
    public decimal? SellVolumeBase { get; init; }
    public decimal? VolumeDeltaBase { get; init; }
    public decimal? BuyVolumeQuote { get; init; }
    public decimal? SellVolumeQuote { get; init; }
    public decimal? VolumeDeltaQuote { get; init; }
    public long? TradeCount { get; init; }
}
