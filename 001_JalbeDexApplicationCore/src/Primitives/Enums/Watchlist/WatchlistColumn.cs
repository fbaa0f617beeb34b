/*
 * Watchlist columns. Apart from Symbol and Favorite, each shares a name with a WatchlistFilterTag,
 * except Vol24h, which is Volume24h there; the numeric values differ.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;

public enum WatchlistColumn
{
    Symbol,
    Price,
    Vol24h,
    ChangePercent1h,
    ChangePercent4h,
    ChangePercent24h,
    Natr,
    BtcCorr,
    RelativeVolume,
    Volatility,
    VolatilityExpand,
    ImpulsePercent,
    Trades5m,
    Trades1h,
    Trades4h,
    Trades24h,
    VolumeExpand,
    Funding,
    Favorite
}
