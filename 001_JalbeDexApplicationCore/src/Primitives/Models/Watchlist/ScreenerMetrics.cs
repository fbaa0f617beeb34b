/*
 * Holds the latest screener figures for one watchlist entry, all as decimals that start at zero.
 * The constructor and later updates go through the same Initialize method, which merges a partial
 * snapshot into the current values. Any argument passed as null keeps the value already stored, so
 * a caller can refresh just the figures it has. Only Initialize can change the metric properties,
 * since their setters are private.
 */
#pragma warning disable MA0048 // Имя файла должно совпадать с именем первого класса верхнего уровня в нем.
namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class ScreenerMetrics
{
    /// <summary>
    /// Initialize sets this to true on every call, and nothing in this class sets it back to false,
    /// so any reset has to come from outside through the public setter.
    /// </summary>
    public bool IsUpdating { get; set; }
    public decimal Natr { get; private set; }
    public decimal BtcCorrelation { get; private set; }
    public decimal RelativeVolume { get; private set; }
    public decimal LatestCandleVolume { get; private set; }
    public decimal LatestCandlePrice { get; private set; }
    public decimal Volume24h { get; private set; }
    public decimal AverageVolume { get; private set; }
    public decimal ChangePercent1h { get; private set; }
    public decimal ChangePercent4h { get; private set; }
    public decimal ChangePercent24h { get; private set; }
    public decimal Volatility { get; private set; }
    public decimal VolatilityExpand { get; private set; }
    public decimal ImpulsePercent { get; private set; }
    public decimal Trades5m { get; private set; }
    public decimal Trades1h { get; private set; }
    public decimal Trades4h { get; private set; }
    public decimal Trades24h { get; private set; }
    public decimal VolumeExpand { get; private set; }



    /// <summary>
    /// Runs the same merge as a later update. Because every property still holds decimal's default
    /// at this point, a null argument leaves that metric at 0.
    /// </summary>
    public ScreenerMetrics(
        decimal? natr,
        decimal? btcCorrelation,
        decimal? relativeVolume,
        decimal? latestCandleVolume,
        decimal? latestCandlePrice,
        decimal? volume24h,
        decimal? averageVolume,
        decimal? changePercent1h,
        decimal? changePercent4h,
        decimal? changePercent24h,
        decimal? volatility,
        decimal? volatilityExpand,
        decimal? impulsePercent,
        decimal? trades5m,
        decimal? trades1h,
        decimal? trades4h,
        decimal? trades24h,
        decimal? volumeExpand)
    {
        Initialize(natr, btcCorrelation, relativeVolume, latestCandleVolume, latestCandlePrice, volume24h, averageVolume, changePercent1h,
            changePercent4h, changePercent24h, volatility, volatilityExpand, impulsePercent, trades5m, trades1h, trades4h, trades24h,
            volumeExpand);
    }

    /// <summary>
    /// Merges a partial update: each non-null argument replaces its property and each null keeps
    /// the previous value. For example, after Initialize(natr: 2.5, ...) a later call with natr
    /// null leaves Natr at 2.5. Zero is a real value, so passing 0 overwrites the stored figure.
    /// </summary>
    public void Initialize(
        decimal? natr,
        decimal? btcCorrelation,
        decimal? relativeVolume,
        decimal? latestCandleVolume,
        decimal? latestCandlePrice,
        decimal? volume24h,
        decimal? averageVolume,
        decimal? changePercent1h,
        decimal? changePercent4h,
        decimal? changePercent24h,
        decimal? volatility,
        decimal? volatilityExpand,
        decimal? impulsePercent,
        decimal? trades5m,
        decimal? trades1h,
        decimal? trades4h,
        decimal? trades24h,
        decimal? volumeExpand)
    {
        // Set before the metrics are copied, so it is already true while the fields below are
        // being replaced.
        IsUpdating = true;

        Natr = natr ?? Natr;
        BtcCorrelation = btcCorrelation ?? BtcCorrelation;
        RelativeVolume = relativeVolume ?? RelativeVolume;
        LatestCandleVolume = latestCandleVolume ?? LatestCandleVolume;
        LatestCandlePrice = latestCandlePrice ?? LatestCandlePrice;
        Volume24h = volume24h ?? Volume24h;
        AverageVolume = averageVolume ?? AverageVolume;
        ChangePercent1h = changePercent1h ?? ChangePercent1h;
        ChangePercent4h = changePercent4h ?? ChangePercent4h;
        ChangePercent24h = changePercent24h ?? ChangePercent24h;
        Volatility = volatility ?? Volatility;
        VolatilityExpand = volatilityExpand ?? VolatilityExpand;
        ImpulsePercent = impulsePercent ?? ImpulsePercent;
        Trades5m = trades5m ?? Trades5m;
        Trades1h = trades1h ?? Trades1h;
        Trades4h = trades4h ?? Trades4h;
        Trades24h = trades24h ?? Trades24h;
        VolumeExpand = volumeExpand ?? VolumeExpand;
    }
}
#pragma warning restore MA0048 // Имя файла должно совпадать с именем первого класса верхнего уровня в нем.
