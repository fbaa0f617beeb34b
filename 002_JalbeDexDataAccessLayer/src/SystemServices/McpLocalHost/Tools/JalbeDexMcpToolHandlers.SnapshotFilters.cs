using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// Filters, sort keys and row mapping of get_quote_snapshot (bulk mode) and get_screener_densities_snapshot, and which
/// pairs the bulk snapshot (JalbeDexMcpToolHandlers.QuoteSnapshotCollection.cs) starts.
/// </summary>
public sealed partial class JalbeDexMcpToolHandlers
{
    private const string QuoteSortVolume24H = "volume_24h";

    // Keywords IsAnyMarket (JalbeDexMcpToolHandlers.AutoLevelsAndProjections.cs) takes for "no market filter".
    private const string MarketSideBoth = "both";
    private const string MarketSideAll = "all";

    /// <summary>
    /// A pair needs its price stream started for a quote snapshot when no price subscription is running for it.
    /// </summary>
    private bool ShouldBeginUpdating(CurrencyPair pair) => !_coinsManager.HasActivePriceSubscription(pair);

    /// <summary>
    /// Bulk mode is asked for with an empty pair id, "*" or "all".
    /// </summary>
    private static bool IsBulkQuoteRequest(string? currencyPairId)
    {
        if (string.IsNullOrWhiteSpace(currencyPairId)) return true;
        var trimmed = currencyPairId.Trim();
        return trimmed == "*" || trimmed.Equals("all", StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasQuoteFilters(
        string? quoteAsset,
        decimal? minPrice,
        decimal? maxPrice,
        decimal? minVolume24H,
        decimal? minChange24HPercent,
        decimal? maxChange24HPercent,
        decimal? minNatrPercent,
        decimal? minImpulseAbsPercent,
        decimal? minRelativeVolumePercent,
        decimal? minTrades24H) =>
        quoteAsset is not null || minPrice.HasValue || maxPrice.HasValue || minVolume24H.HasValue
        || minChange24HPercent.HasValue || maxChange24HPercent.HasValue || minNatrPercent.HasValue
        || minImpulseAbsPercent.HasValue || minRelativeVolumePercent.HasValue || minTrades24H.HasValue;

    /// <summary>
    /// All bounds are inclusive. A quote without the value a minimum asks for (a null metric) is left out.
    /// </summary>
    private static List<QuoteSnapshotDto> FilterQuoteSnapshots(
        List<QuoteSnapshotDto> snapshots,
        decimal? minPrice,
        decimal? maxPrice,
        decimal? minVolume24H,
        decimal? minChange24HPercent,
        decimal? maxChange24HPercent,
        decimal? minNatrPercent,
        decimal? minImpulseAbsPercent,
        decimal? minRelativeVolumePercent,
        decimal? minTrades24H)
    {
        return snapshots.Where(q =>
            (!minPrice.HasValue || q.MarketPrice >= minPrice.Value)
            && (!maxPrice.HasValue || q.MarketPrice <= maxPrice.Value)
            && (!minVolume24H.HasValue || q.Volume24H >= minVolume24H.Value)
            && (!minChange24HPercent.HasValue || q.Change24H >= minChange24HPercent.Value)
            && (!maxChange24HPercent.HasValue || q.Change24H <= maxChange24HPercent.Value)
            && (!minNatrPercent.HasValue || q.NatrPercent >= minNatrPercent.Value)
            && (!minImpulseAbsPercent.HasValue || (q.ImpulsePercent.HasValue && Math.Abs(q.ImpulsePercent.Value) >= minImpulseAbsPercent.Value))
            && (!minRelativeVolumePercent.HasValue || q.RelativeVolumePercent >= minRelativeVolumePercent.Value)
            && (!minTrades24H.HasValue || q.Trades24h >= minTrades24H.Value))
            .ToList();
    }

    /// <summary>
    /// Sort keys: price, volume_24h (default), change_24h, natr, impulse, relative_volume, trades_24h, symbol.
    /// </summary>
    private static string NormalizeQuoteSortKey(string? sortBy)
    {
        var norm = (sortBy ?? string.Empty).Trim().ToLowerInvariant();
        return norm is "price" or QuoteSortVolume24H or "change_24h" or "natr" or "impulse" or "relative_volume" or "trades_24h" or "symbol"
            ? norm
            : QuoteSortVolume24H;
    }

    private static List<QuoteSnapshotDto> SortQuoteSnapshots(List<QuoteSnapshotDto> quotes, string sortKey, bool sortDesc)
    {
        if (sortKey == "symbol")
        {
            return (sortDesc
                ? quotes.OrderByDescending(q => q.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
                : quotes.OrderBy(q => q.DisplaySymbol, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        Func<QuoteSnapshotDto, decimal?> key = sortKey switch
        {
            "price" => q => q.MarketPrice,
            "change_24h" => q => q.Change24H,
            "natr" => q => q.NatrPercent,
            "impulse" => q => q.ImpulsePercent,
            "relative_volume" => q => q.RelativeVolumePercent,
            "trades_24h" => q => q.Trades24h,
            _ => q => q.Volume24H,
        };
        return (sortDesc ? quotes.OrderByDescending(key) : quotes.OrderBy(key)).ToList();
    }

    /// <summary>
    /// The symbol filter is a case-insensitive substring of the display symbol; the price bounds apply to the low edge
    /// of the density level. All bounds are inclusive.
    /// </summary>
    private static List<ScreenerUpdate> FilterDensities(
        List<ScreenerUpdate> rows,
        CommonExchangeType? exchange,
        MarketType? marketType,
        string? displaySymbol,
        decimal? minPriceLevelVolume,
        decimal? minBaseVolume,
        decimal? minPrice,
        decimal? maxPrice)
    {
        return rows.Where(u =>
            (!exchange.HasValue || u.CurrencyPair.ExchangeType == exchange.Value)
            && (!marketType.HasValue || u.CurrencyPair.MarketType == marketType.Value)
            && (displaySymbol is null || u.CurrencyPair.DisplaySymbol.Contains(displaySymbol, StringComparison.OrdinalIgnoreCase))
            && (!minPriceLevelVolume.HasValue || u.PriceLevelVolume >= minPriceLevelVolume.Value)
            && (!minBaseVolume.HasValue || u.BaseVolume >= minBaseVolume.Value)
            && (!minPrice.HasValue || u.PriceLevelLow >= minPrice.Value)
            && (!maxPrice.HasValue || u.PriceLevelLow <= maxPrice.Value))
            .ToList();
    }

    /// <summary>
    /// Sort keys: DisplaySymbol, LevelVolume, BaseVolume, OccurredAt (default), OpeningPrice; matched without case.
    /// </summary>
    private static string NormalizeScreenerSortKey(string? sortBy)
    {
        var trimmed = (sortBy ?? string.Empty).Trim();
        foreach (var key in new[] { "DisplaySymbol", "LevelVolume", "BaseVolume", "OccurredAt", "OpeningPrice" })
        {
            if (trimmed.Equals(key, StringComparison.OrdinalIgnoreCase))
                return key;
        }

        return "OccurredAt";
    }

    /// <summary>
    /// The low edge of the level breaks ties.
    /// </summary>
    private static List<ScreenerUpdate> SortScreenerDensities(List<ScreenerUpdate> rows, string sortKey, bool sortDesc)
    {
        IOrderedEnumerable<ScreenerUpdate> sorted = sortKey switch
        {
            "DisplaySymbol" => sortDesc
                ? rows.OrderByDescending(u => u.CurrencyPair.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
                : rows.OrderBy(u => u.CurrencyPair.DisplaySymbol, StringComparer.OrdinalIgnoreCase),
            "LevelVolume" => sortDesc ? rows.OrderByDescending(u => u.PriceLevelVolume) : rows.OrderBy(u => u.PriceLevelVolume),
            "BaseVolume" => sortDesc ? rows.OrderByDescending(u => u.BaseVolume) : rows.OrderBy(u => u.BaseVolume),
            "OpeningPrice" => sortDesc ? rows.OrderByDescending(u => u.PriceLevel) : rows.OrderBy(u => u.PriceLevel),
            _ => sortDesc ? rows.OrderByDescending(u => u.FoundTimestamp) : rows.OrderBy(u => u.FoundTimestamp),
        };
        return (sortDesc ? sorted.ThenByDescending(u => u.PriceLevelLow) : sorted.ThenBy(u => u.PriceLevelLow)).ToList();
    }

    private static ScreenerUpdateDto MapScreenerUpdateToDto(ScreenerUpdate u) => new()
    {
        Symbol = u.CurrencyPair.DisplaySymbol,
        Exchange = u.CurrencyPair.ExchangeType.ToString(),
        MarketType = u.CurrencyPair.MarketType.ToString(),
        Price = u.PriceLevel,
        PriceLevelVolume = u.PriceLevelVolume,
        BaseVolume = u.BaseVolume,
    };
}
