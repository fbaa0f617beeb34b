/*
 * Turns exchange pairs into the JSON objects that the MCP tools return, and implements the
 * get_auto_levels tool. GetAutoLevels checks its arguments and builds a CurrencyPair from them. It
 * reads the live auto-levels cache unless the caller forces a compute. If that gives nothing, it
 * computes levels headlessly through the analysis service. The two builder methods apply the same
 * side and price filters, sort by price and cut the list to the limit. The quote and instrument
 * projections read a pair's screener metrics, funding data and trading filters into flat DTOs.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Infrastructure;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;

// ReSharper disable once CheckNamespace
namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// Read-only MCP tools over exchange market data: open interest, auto-levels,
/// live quote snapshots and instrument metadata.
/// </summary>
public sealed partial class JalbeDexMcpToolHandlers
{
    /// <summary>
    /// True when the updater holds no active subscription for the pair, or when the market price is
    /// exactly zero; either case means the price shown is not a live tick.
    /// </summary>
    private bool IsSnapshotPrice(CurrencyPair pair) =>
        !_priceUpdater.HasActivePriceSubscription(pair) || pair.MarketPrice == 0m;

    /// <summary>
    /// Needs screener metrics that exist and are updating, plus at least one positive activity
    /// reading; a pair whose metrics update but show zero price, volume and trades counts as not
    /// live.
    /// </summary>
    private static bool HasLiveService(CurrencyPair pair)
    {
        var m = pair.ScreenerMetrics;
        if (m is null || !m.IsUpdating) return false;
        return m.LatestCandlePrice > 0m || m.Volume24h > 0m || m.Trades24h > 0m;
    }

    /// <summary>
    /// Fills a quote snapshot from three sources: the pair's own fields, values taken through
    /// ScreenerMetricsUtils, and funding data that is fetched only for futures.
    /// </summary>
    private QuoteSnapshotDto ProjectSnapshot(CurrencyPair pair)
    {
        // Spot pairs skip the funding lookup, so every funding field on the DTO stays null for
        // them.
        var funding = pair.MarketType == MarketType.Futures
            ? _fundingService.GetFunding(pair)
            : null;

        var dto = new QuoteSnapshotDto
        {
            SnapshotKind  = McpLocalHostImplementation.QuotePayloadSnapshotKindExact,
            DisplaySymbol = pair.DisplaySymbol,
            Symbol        = pair.Symbol,
            BaseAsset     = pair.BaseAsset.ToUpperInvariant(),
            QuoteAsset    = pair.QuoteAsset.ToUpperInvariant(),
            Exchange      = pair.ExchangeType.ToString(),
            MarketType    = pair.MarketType.ToString(),

            MarketPrice   = ScreenerMetricsUtils.GetMarketPrice(pair),
            Volume24H     = ScreenerMetricsUtils.GetVolume24h(pair),
            Change24H     = ScreenerMetricsUtils.GetChangePercent24h(pair),

            FuturesMarkPrice  = pair.FuturesMarkPrice,
            FuturesIndexPrice = pair.FuturesIndexPrice,
        };

        // Missing metrics give false here, not null, so callers can always read this flag as a
        // plain bool.
        dto.ScreenerUpdating        = pair.ScreenerMetrics?.IsUpdating ?? false;
        dto.Change1HPercent         = ScreenerMetricsUtils.GetChangePercent1h(pair);
        dto.Change4HPercent         = ScreenerMetricsUtils.GetChangePercent4h(pair);
        dto.NatrPercent             = ScreenerMetricsUtils.GetNatr(pair);
        dto.BtcCorrelation          = ScreenerMetricsUtils.GetBtcCorrelation(pair);
        dto.RelativeVolumePercent   = ScreenerMetricsUtils.GetRelativeVolume(pair);
        dto.LatestCandleVolume      = ScreenerMetricsUtils.GetLatestCandleVolume(pair);
        dto.AverageVolume           = ScreenerMetricsUtils.GetAverageVolume(pair);
        dto.VolatilityPercent        = ScreenerMetricsUtils.GetVolatility(pair);
        dto.VolatilityExpandPercent  = ScreenerMetricsUtils.GetVolatilityExpand(pair);
        dto.ImpulsePercent           = ScreenerMetricsUtils.GetImpulsePercent(pair);
        dto.Trades5m                 = ScreenerMetricsUtils.GetTrades5m(pair);
        dto.Trades1h                 = ScreenerMetricsUtils.GetTrades1h(pair);
        dto.Trades4h                 = ScreenerMetricsUtils.GetTrades4h(pair);
        dto.Trades24h                = ScreenerMetricsUtils.GetTrades24h(pair);
        dto.VolumeExpand             = ScreenerMetricsUtils.GetVolumeExpand(pair);

        // Turns the funding rate from a fraction into a percent, for example 0.0001 becomes 0.01;
        // with no funding record the field stays null rather than 0.
        dto.FundingRatePercent  = funding is not null ? funding.Rate * 100m : (decimal?)null;
        dto.FundingNextTimeUtc  = funding?.NextFundingTimeUtc;
        dto.FundingMarkPrice    = funding?.MarkPrice;
        dto.FundingIndexPrice   = funding?.IndexPrice;

        return dto;
    }

    // ── Tools ─────────────────────────────────────────────────────────────

    /// <summary>
    /// Auto-levels snapshot for a pair — same data the chart's <c>AutoLevelsIndicator</c> renders.
    /// Default behaviour: return the cache (errors if a chart for this pair isn't open). When the
    /// cache is empty AND an <c>interval</c> is provided, fall back to a headless compute over
    /// fresh klines from the exchange.
    /// </summary>
    [McpServerTool(Name = "get_auto_levels")]
    [Description("Auto-levels for a pair: same automatic horizontal support/resistance lines as the chart's "
               + "AutoLevels indicator. Default behaviour: prefer cache (AutoLevelsService — populated by chart sources "
               + "WHILE a chart for this pair is open). If cache is empty and `interval` is provided, falls back to a headless compute over fresh klines "
               + "(Wilder ATR + swing pivots, identical algorithm as the chart). Returns `source`=cache | computed_from_klines "
               + "so the caller can tell which path was used. Side filter: buy = support, sell = resistance, both = all.")]
    public async Task<string> GetAutoLevels(
        [Description("Exchange")]                  string exchange,
        [Description("spot or futures")]            string market,
        [Description("Symbol")]                    string symbol,
        [Description("Side filter: buy (support), sell (resistance), both (default)")] string side = "both",
        [Description("Cache-only: keep only triggered levels (default false). Ignored when source=computed_from_klines.")] bool onlyTriggered = false,
        [Description("Optional: min price level filter")] decimal? minPrice = null,
        [Description("Optional: max price level filter")] decimal? maxPrice = null,
        [Description("Max levels returned (default 200, max 1000)")] int maxLevels = 200,
        [Description("Optional kline interval (e.g. 15m, 1h, 4h) used when cache is empty to compute levels on the fly. Set to enable the headless fallback.")]   string? interval = null,
        [Description("Number of klines used for the headless compute (default 1000, clamped 200–1000). Bigger window = older levels considered.")] int klinesLimit = 1000,
        [Description("Headless compute: minimum pivot touches required (default 2, min 1). Higher = stricter / fewer levels.")] int minTouches = 2,
        [Description("Force headless compute even when cache has rows (default false).")] bool forceCompute = false,
        CancellationToken cancellationToken = default)
    {
        // Checks run in order and the first failure returns an encoded error string instead of
        // throwing, so a bad exchange is reported before a bad market or a blank symbol.
        if (!TryParseExchange(exchange, out var pExchange))           return EncodeError($"Exchange '{exchange}' invalid.");
        if (!TryParseMarket(market,    out var pMarket))             return EncodeError($"Market '{market}' invalid.");
        if (string.IsNullOrWhiteSpace(symbol))                            return EncodeError("Symbol required.");

        // Keeps the level count between 1 and 1000: 0 or a negative value becomes 1, and 5000
        // becomes 1000.
        var klimit = Math.Clamp(maxLevels, 1, 1000);

        // Builds the pair from the caller's exchange, market and trimmed symbol. The same trimmed
        // text fills both Symbol and DisplaySymbol, so responses echo the input without
        // surrounding spaces. Base and quote are fixed constants whatever the symbol is.
        var pair = new CurrencyPair
        {
            BaseAsset     = "MCP",
            QuoteAsset    = "MCP",
            Status        = CommonSymbolStatus.Trading,
            ExchangeType  = pExchange,
            MarketType    = pMarket,
            Symbol        = symbol.Trim(),
            DisplaySymbol = symbol.Trim(),
        };

        // ── Cache path ────────────────────────────────────────────────────
        // Try the live chart-populated cache first unless the caller forced a
        // headless compute. A non-empty cache is filtered, serialized and
        // returned, skipping the rest of the tool body.
        if (!forceCompute && _autoLevelsService is not null)
        {
            // Normalises the side case-insensitively to buy, sell or both. Anything else, such as
            // "short" or an empty string, becomes both, so no side filter is applied.
            const string Snap_Support = "buy";
            const string Snap_Resist  = "sell";
            const string Snap_Both    = "both";
            var normalizedSide = string.Equals(side, Snap_Both, StringComparison.OrdinalIgnoreCase) ? Snap_Both
                              : string.Equals(side, Snap_Resist, StringComparison.OrdinalIgnoreCase) ? Snap_Resist
                              : string.Equals(side, Snap_Support, StringComparison.OrdinalIgnoreCase) ? Snap_Support
                              : Snap_Both;

            // A null or empty snapshot does not return here; control falls through to the headless
            // path below.
            var cachedLevels = _autoLevelsService.GetSnapshot(pair);

            if (cachedLevels is not null && cachedLevels.Count > 0)
            {
                // The cache result is returned even when the filters remove every level, in which
                // case the snapshot is marked Empty; filtering never triggers the headless
                // fallback.
                return JsonSerializer.Serialize(
                    BuildCachedLevelsSnapshot(pair, pExchange, pMarket, cachedLevels, normalizedSide,
                        onlyTriggered, minPrice, maxPrice, klimit), Json);
            }
        }

        // ── Headless compute path ─────────────────────────────────────────
        if (_fundingService is null || _priceUpdater is null || _chartCandles is null)
            return EncodeError("Auto-levels headless path is not available in the host (missing dependencies).");

        // This check comes after the dependency check, so a forced compute without an interval
        // also fails here, with the message about the empty cache.
        if (string.IsNullOrWhiteSpace(interval))
            return EncodeError("auto-levels cache is empty for this pair/side; pass `interval` (e.g. 15m, 1h, 4h) to enable the headless fallback.");

        // The interval is trimmed before use, while klinesLimit and minTouches are passed on
        // exactly as the caller gave them.
        var computedLevels = await _analysisService.ComputeAutoLevelsAsync(
            currencyPair: pair,
            interval:     interval.Trim(),
            klinesLimit:  klinesLimit,
            minTouches:   minTouches,
            ct:           cancellationToken);

        // Unlike the cache path, a compute that yields no levels is reported as an error rather
        // than as an empty snapshot.
        if (computedLevels.Count == 0)
            return EncodeError($"auto-levels headless compute produced 0 levels for {pair.DisplaySymbol} on {pExchange}/{pMarket}/{interval} (klines_limit={klinesLimit}, min_touches={minTouches}).");

        // The side passed here is the raw argument, not the normalised one used on the cache path.
        // The builder only filters on exact lowercase "buy" or "sell", so any other spelling
        // returns both sides.
        return JsonSerializer.Serialize(
            BuildComputedLevelsSnapshot(pair, pExchange, pMarket, computedLevels, side,
                minPrice, maxPrice, klimit, interval, computedLevels.Count), Json);
    }

    /// <summary>
    /// Chains the filters lazily and runs them once in the final ToList. Levels are sorted by
    /// ascending price before the limit is applied, so with 300 matches and maxLevels 200 the 200
    /// lowest-priced levels are kept.
    /// </summary>
    private static AutoLevelsSnapshotDto BuildCachedLevelsSnapshot(
        CurrencyPair pair, CommonExchangeType exchange, MarketType market,
        IReadOnlyList<GenericLevel> levels, string side, bool onlyTriggered,
        decimal? minPrice, decimal? maxPrice, int maxLevels)
    {
        IEnumerable<GenericLevel> filtered = levels;
        // Compares the level's side enum name with the wanted side case-insensitively; "both"
        // leaves the sequence unfiltered.
        if (side == "buy")
            filtered = filtered.Where(l => string.Equals(l.Side.ToString(), "buy", StringComparison.OrdinalIgnoreCase));
        else if (side == "sell")
            filtered = filtered.Where(l => string.Equals(l.Side.ToString(), "sell", StringComparison.OrdinalIgnoreCase));

        // Only cached levels carry a triggered flag that can be filtered on; the computed builder
        // has no such step.
        if (onlyTriggered)
            filtered = filtered.Where(l => l.IsTriggered);

        if (minPrice.HasValue)
        {
            // Copies the bound into a non-nullable local before the lambda, so the deferred query
            // captures a plain decimal.
            var min = minPrice.GetValueOrDefault();
            filtered = filtered.Where(l => l.Price >= min);
        }

        // Both bounds are inclusive. If minPrice is greater than maxPrice no level can pass, and
        // the snapshot comes back with Empty set.
        if (maxPrice.HasValue)
        {
            var max = maxPrice.GetValueOrDefault();
            filtered = filtered.Where(l => l.Price <= max);
        }

        // Each DTO stores the side in lower case and the route as its enum name, so clients see
        // the same text on both paths.
        var cachedView = filtered
            .OrderBy(l => l.Price)
            .Take(maxLevels)
            .Select(l => new AutoLevelDto
            {
                Price     = l.Price,
                Side      = l.Side.ToString().ToLowerInvariant(),
                AzThreshold = l.AzThreshold,
                DzThreshold = l.DzThreshold,
                Route       = l.Route.ToString(),
                Color       = l.Color
            })
            .ToList();

        // Empty and ReturnedCount are taken from the filtered list, not from the cache size, so a
        // full cache can still yield Empty=true.
        return new AutoLevelsSnapshotDto
        {
            Exchange        = exchange.ToString(),
            MarketType      = market.ToString(),
            Symbol          = pair.DisplaySymbol,
            Empty           = cachedView.Count == 0,
            Source          = AutoLevelsSnapshotDto.SourceCache,
            Side            = side,
            ReturnedCount   = cachedView.Count,
            Levels          = cachedView,
        };
    }

    /// <summary>
    /// Works the same way as the cached builder except for the triggered filter. It also sets
    /// Source to computed and adds the interval and a count supplied by the caller.
    /// </summary>
    private static AutoLevelsSnapshotDto BuildComputedLevelsSnapshot(
        CurrencyPair pair, CommonExchangeType exchange, MarketType market,
        IReadOnlyList<AutoLevelDescriptor> levels, string side,
        decimal? minPrice, decimal? maxPrice, int maxLevels, string interval, int klinesCount)
    {
        IEnumerable<AutoLevelDescriptor> filtered = levels;
        if (side == "buy")
            filtered = filtered.Where(l => string.Equals(l.Side.ToString(), "buy", StringComparison.OrdinalIgnoreCase));
        else if (side == "sell")
            filtered = filtered.Where(l => string.Equals(l.Side.ToString(), "sell", StringComparison.OrdinalIgnoreCase));

        if (minPrice.HasValue)
        {
            var min = minPrice.GetValueOrDefault();
            filtered = filtered.Where(l => l.Price >= min);
        }

        if (maxPrice.HasValue)
        {
            var max = maxPrice.GetValueOrDefault();
            filtered = filtered.Where(l => l.Price <= max);
        }

        // The same ordering as the cache path, ascending by price and then cut to the limit, so
        // results from the two paths can be compared in the same order.
        var computedView = filtered
            .OrderBy(l => l.Price)
            .Take(maxLevels)
            .Select(l => new AutoLevelDto
            {
                Price     = l.Price,
                Side      = l.Side.ToString().ToLowerInvariant(),
                AzThreshold = l.AzThreshold,
                DzThreshold = l.DzThreshold,
                Route       = l.Route.ToString(),
                Color       = l.Color,
            })
            .ToList();

        // The interval is stored as the caller passed it, untrimmed, even though the compute used
        // the trimmed value.
        return new AutoLevelsSnapshotDto
        {
            Exchange        = exchange.ToString(),
            MarketType      = market.ToString(),
            Symbol          = pair.DisplaySymbol,
            Empty           = computedView.Count == 0,
            Source          = AutoLevelsSnapshotDto.SourceComputed,
            Interval        = interval,
            KlinesCount     = klinesCount,
            Side            = side,
            ReturnedCount   = computedView.Count,
            Levels          = computedView,
        };
    }

    /// <summary>
    /// Copies the instrument metadata and trading limits across. The base and quote assets are
    /// upper-cased, and the three fee fields are null when the pair has no fee record.
    /// </summary>
    private static InstrumentSearchResultDto ProjectInstrument(CurrencyPair p)
    {
        var fee = p.Fee;
        return new InstrumentSearchResultDto
        {
            DisplaySymbol          = p.DisplaySymbol,
            Symbol                 = p.Symbol,
            BaseAsset              = p.BaseAsset.ToUpperInvariant(),
            QuoteAsset             = p.QuoteAsset.ToUpperInvariant(),
            Exchange               = p.ExchangeType.ToString(),
            MarketType             = p.MarketType.ToString(),
            Status                 = p.Status.ToString(),
            IsTrading              = p.IsTrading,

            TickSize               = p.TickSize,
            PricePrecision         = p.PricePrecision,
            Leverage               = p.Leverage,
            MinNotional            = p.MinNotional,
            MinLot                 = p.MinLotFilter,
            MaxLot                 = p.MaxLotFilter,
            MarketMinLot           = p.MarketMinLotFilter,
            MarketMaxLot           = p.MarketMaxLotFilter,

            LotQuantityPrecision   = p.LotQuantityPrecision,
            LotQuantityStep        = p.LotQuantityStep,
            ContractMultiplier     = p.ContractMultiplier,

            FeeAsset               = fee?.FeeAsset,
            TakerFee               = fee?.TakerFee,
            MakerFee               = fee?.MakerFee,
        };
    }

    /// <summary>
    /// A null, empty or whitespace market means any market. Otherwise the trimmed text is compared
    /// case-insensitively with the two catch-all constants, and every other value counts as a
    /// specific market.
    /// </summary>
    private static bool IsAnyMarket(string? market)
    {
        if (string.IsNullOrWhiteSpace(market)) return true;
        var trimmed = market.Trim();
        return trimmed.Equals(MarketSideBoth, StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals(MarketSideAll, StringComparison.OrdinalIgnoreCase);
    }
}
