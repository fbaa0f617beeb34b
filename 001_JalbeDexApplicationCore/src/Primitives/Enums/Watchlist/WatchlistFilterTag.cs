/*
 * Metrics a watchlist can filter on. Price is 0 here but 1 in WatchlistColumn, so members with the
 * same name have different values.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;

public enum WatchlistFilterTag
{
    Price,
    Volume24h,
    Natr,
    BtcCorr,
    RelativeVolume,
    ChangePercent1h,
    ChangePercent4h,
    ChangePercent24h,
    Volatility,
    VolatilityExpand,
    ImpulsePercent,
    Trades5m,
    Trades1h,
    Trades4h,
    Trades24h,
    VolumeExpand,
    Funding
}
