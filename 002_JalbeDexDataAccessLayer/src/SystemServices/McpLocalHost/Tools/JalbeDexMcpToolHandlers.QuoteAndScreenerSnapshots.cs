/*
 * Two read-only MCP tools of this partial class answer queries over cached market data and return
 * JSON text, with validation failures returned through EncodeError. The quote tool either reads
 * one pair through a temporary subscription or, in bulk mode, gets quotes for many pairs. In bulk
 * mode it selects a sorted, capped set of catalog pairs, collects their snapshots, and then
 * filters and sorts them with helper methods. The densities tool may enable a screener scope for
 * one exchange and market. It pushes that configuration and waits for the screener session before
 * taking a book snapshot, then filters, sorts and caps each side.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    /// <summary>
    /// Snapshot of last quote row for a pair on exchange + market, or a filtered bulk snapshot of many pairs.
    /// </summary>
    [McpServerTool(
        Name = "get_quote_snapshot",
        Title = "Get quote snapshot",
        Idempotent = true,
        ReadOnly = true,
        OpenWorld = false)]
    [Description("Returns the most recent cached quote for a currency pair id (e.g. btcusdt) on the given exchange and market type, or, in bulk mode, quotes for many pairs on that market filtered by quote asset, price, volume, change, NATR, impulse, relative volume and trades. For open interest (delta, change %), call get_open_interest_timeline.")]
    public async Task<string> GetQuoteSnapshotAsync(
        [Description("Pair id such as btcusdt")] string currencyPairId,
        [Description("Exchange enum name, e.g. Binance")] string exchange,
        [Description("Market type enum name, e.g. Futures")] string marketType,
        [Description("TimeSpan in seconds to wait for quote snapshot, default 45. Range 5-90 seconds (5-45 in bulk mode).")] int timeoutSeconds = 45,
        [Description("Bulk mode: max symbols, 1..1000")] int maxSymbols = 100,
        [Description("Bulk mode: optional quote asset filter, e.g. USDT")] string? quoteAsset = null,
        [Description("Bulk mode: inclusive minimum last price")] decimal? minPrice = null,
        [Description("Bulk mode: inclusive maximum last price")] decimal? maxPrice = null,
        [Description("Bulk mode: inclusive minimum 24h volume")] decimal? minVolume24H = null,
        [Description("Bulk mode: inclusive minimum 24h change percent")] decimal? minChange24HPercent = null,
        [Description("Bulk mode: inclusive maximum 24h change percent")] decimal? maxChange24HPercent = null,
        [Description("Bulk mode: inclusive minimum NATR percent")] decimal? minNatrPercent = null,
        [Description("Bulk mode: inclusive minimum absolute impulse percent")] decimal? minImpulseAbsPercent = null,
        [Description("Bulk mode: inclusive minimum relative volume percent")] decimal? minRelativeVolumePercent = null,
        [Description("Bulk mode: inclusive minimum 24h trades count")] decimal? minTrades24H = null,
        [Description("Bulk mode: sort key")] string? sortBy = null,
        [Description("Bulk mode: sort descending")] bool sortDesc = true,
        CancellationToken cancellationToken = default)
    {
        // Both names must parse, and either failure gives the same error; because of
        // short-circuiting, the market name is not parsed when the exchange name fails.
        if (!TryParseExchange(exchange, out CommonExchangeType ex) ||
            !TryParseMarket(marketType, out MarketType mt))
        {
            return EncodeError(JalbeDexMcpToolResultErrors.ExchangeOrMarketTypeInvalid);
        }

        // The pair id alone decides between the bulk branch and the single-pair branch.
        if (IsBulkQuoteRequest(currencyPairId))
        {
            // Out-of-range caps are pulled into range rather than rejected: 0 becomes 1 and 5000
            // becomes 1000.
            int maxSymbolsClamped = Math.Clamp(maxSymbols, 1, 1000);

            List<CurrencyPair> pairs;
            // Only a KeyNotFoundException from the catalog becomes a tool error here; any other
            // exception propagates to the caller.
            try
            {
                pairs = instrumentCatalogService.GetAllCurrencyPairs(ex);
            }
            catch (KeyNotFoundException)
            {
                return EncodeError(JalbeDexMcpToolResultErrors.NoPairsForExchangeType);
            }

            var candidates = pairs.Where(p => p.MarketType == mt).ToList();
            // This count is taken before the quote asset filter and is reported as
            // TradingPairsTotal, so the caller can compare it with PairsAfterPreFilter.
            int tradingPairsTotal = candidates.Count;
            if (tradingPairsTotal == 0)
            {
                return EncodeError(JalbeDexMcpToolResultErrors.NoPairsForMarketType);
            }

            string? quoteAssetFilter = string.IsNullOrWhiteSpace(quoteAsset)
                ? null
                : quoteAsset.Trim();

            if (quoteAssetFilter is not null)
            {
                // The comparison ignores case, so a filter of "usdt" matches pairs whose quote
                // asset is "USDT".
                candidates = candidates
                    .Where(p => string.Equals(p.QuoteAsset, quoteAssetFilter, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            int pairsAfterPreFilter = candidates.Count;
            if (pairsAfterPreFilter == 0)
            {
                return EncodeError(JalbeDexMcpToolResultErrors.NoPairsForQuoteAsset);
            }

            // Ordering by base asset makes the capped subset the same on every call. The cap is
            // applied before any quote is fetched, so with 1500 candidates and maxSymbols 100,
            // only the first 100 names alphabetically are collected and the price or volume
            // filters see just those.
            var selected = candidates
                .OrderBy(p => p.BaseAsset, StringComparer.OrdinalIgnoreCase)
                .Take(maxSymbolsClamped)
                .ToList();
            // Truncated only reflects the symbol cap, not the later filters: 250 candidates with a
            // cap of 100 gives true even if the filters then return 3 quotes.
            bool truncated = pairsAfterPreFilter > selected.Count;
            // Bulk mode uses a shorter ceiling than the single-pair path: 60 seconds is cut to 45
            // here, while a single pair would allow it.
            var bulkTimeout = TimeSpan.FromSeconds(Math.Clamp(timeoutSeconds, 5, 45));

            List<QuoteSnapshotDto> snapshots =
                await CollectQuoteSnapshotsAsync(selected, bulkTimeout, cancellationToken).ConfigureAwait(false);
            // The numeric filters run on the collected snapshots, not on catalog data, so they can
            // only remove pairs that were already selected under the cap.
            List<QuoteSnapshotDto> filtered = FilterQuoteSnapshots(
                snapshots,
                minPrice,
                maxPrice,
                minVolume24H,
                minChange24HPercent,
                maxChange24HPercent,
                minNatrPercent,
                minImpulseAbsPercent,
                minRelativeVolumePercent,
                minTrades24H);
            // The normalized key, not the raw argument, is echoed in SortBy, so the response shows
            // which key actually ordered the quotes.
            string sortKey = NormalizeQuoteSortKey(sortBy);
            List<QuoteSnapshotDto> sorted = SortQuoteSnapshots(filtered, sortKey, sortDesc);

            // AppliedFilters stays null when no filter was supplied, and the quote asset echoed is
            // the trimmed value actually used.
            QuoteFiltersDto? quoteFiltersEcho = HasQuoteFilters(
                quoteAssetFilter,
                minPrice,
                maxPrice,
                minVolume24H,
                minChange24HPercent,
                maxChange24HPercent,
                minNatrPercent,
                minImpulseAbsPercent,
                minRelativeVolumePercent,
                minTrades24H)
                ? new QuoteFiltersDto
                {
                    QuoteAsset = quoteAssetFilter,
                    MinPrice = minPrice,
                    MaxPrice = maxPrice,
                    MinVolume24H = minVolume24H,
                    MinChange24HPercent = minChange24HPercent,
                    MaxChange24HPercent = maxChange24HPercent,
                    MinNatrPercent = minNatrPercent,
                    MinImpulseAbsPercent = minImpulseAbsPercent,
                    MinRelativeVolumePercent = minRelativeVolumePercent,
                    MinTrades24H = minTrades24H
                }
                : null;

            // ReturnedCount is the count after filtering, which can be smaller than MaxSymbols
            // even when Truncated is false.
            return JsonSerializer.Serialize(
                new QuotesBulkSnapshotDto
                {
                    SnapshotKind = "bulk",
                    Exchange = ex.ToString(),
                    MarketType = mt.ToString(),
                    TradingPairsTotal = tradingPairsTotal,
                    PairsAfterPreFilter = pairsAfterPreFilter,
                    MaxSymbols = maxSymbolsClamped,
                    ReturnedCount = sorted.Count,
                    Truncated = truncated,
                    SortBy = sortKey,
                    SortDesc = sortDesc,
                    AppliedFilters = quoteFiltersEcho,
                    Quotes = sorted
                },
                Json);
        }

        // The id is trimmed and lowercased before lookup, so " BTCUSDT " is searched as "btcusdt".
        CurrencyPair? pair = instrumentCatalogService.GetCurrencyPair(
            currencyPairId.Trim().ToLowerInvariant(),
            ex,
            mt);

        if (pair is null)
        {
            return EncodeError(JalbeDexMcpToolResultErrors.CurrencyPairNotFoundForPair);
        }

        // This rejects a catalog result whose own exchange or market differs from the requested
        // pair, instead of reading quotes for the wrong market.
        if (pair.ExchangeType != ex || pair.MarketType != mt)
        {
            return EncodeError(JalbeDexMcpToolResultErrors.PairExchangeMarketMismatch);
        }

        var key = new ExchangeAndMarketTypeKey(ex, mt);
        // A single pair may wait up to 90 seconds: a request of 2 becomes 5 and 120 becomes 90.
        var timeout = TimeSpan.FromSeconds(Math.Clamp(timeoutSeconds, 5, 90));
        // The result object is serialized as returned, so its own shape and any error state come
        // from the helper.
        var result = await ReadQuoteWithTemporarySubscriptionAsync(pair, key, timeout, cancellationToken).ConfigureAwait(false);
        return JsonSerializer.Serialize(result, Json);
    }

    /// <summary>
    /// Price-level total (density) rows from the aggregated order-book screener <see cref="ScreenerUpdate"/> book.
    /// </summary>
    [McpServerTool(
        Name = "get_screener_densities_snapshot",
        Title = "Get screener densities snapshot",
        Idempotent = true,
        ReadOnly = true,
        OpenWorld = false)]
    [Description("Returns aggregated density rows (Bids / Asks); filter optional exchange and marketType by display symbol, volumes, price. Before reading display settings and reading books, this tool synchronizes the remote enabled screener scopes to ensure those scopes correspond exactly to the currently enabled markets. When scopes change, this tool waits for the local/remote screener connection to stabilize before reading the screener book.")]
    public async Task<string> GetScreenerDensitiesSnapshotAsync(
        [Description("Optional filter: CommonExchangeType enum name, e.g. Binance")] string? exchange,
        [Description("Optional filter with exchange: MarketType enum name, e.g. Futures; both exchange and marketType must be set together when filtering")]
        string? marketType,
        [Description("Side to return: newbids, newasks or droppedbids")]
        string? level = "newbids",
        [Description("Optional display symbol substring filter (case-insensitive Contains). Include a slash when needed, e.g. BTC/USDT.")]
        string? displaySymbol = null,
        [Description("Inclusive minimum strange level volume (Volume on price level; ScreenerDensity.Volume equals LevelVolume constructor value).")]
        decimal? minPriceLevelVolume = null,
        [Description("Inclusive minimum base volume (MarketFundamentals.BaseVolume, 24h base turnover at update time).")]
        decimal? minBaseVolume = null,
        [Description("Inclusive minimum price on low edge of density level.")]
        decimal? minPrice = null,
        [Description("Inclusive maximum price on low edge of density level.")]
        decimal? maxPrice = null,
        [Description("Server sort key: DisplaySymbol, LevelVolume, BaseVolume, OccurredAt, OpeningPrice, LevelLow as a tie breaker")]
        string? sortBy = "OccurredAt",
        [Description("Sort descending")]
        bool sortDesc = true,
        [Description("Max rows per bid/ask list, 1..2000, default 2000")]
        int maxDensitiesPerSide = 2000,
        CancellationToken cancellationToken = default)
    {
        // Exchange and market filters must be given together; supplying only one returns the same
        // error as an unparsable name.
        bool hasExchange = !string.IsNullOrWhiteSpace(exchange);
        bool hasMarketType = !string.IsNullOrWhiteSpace(marketType);
        if (hasExchange != hasMarketType)
        {
            return EncodeError(JalbeDexMcpToolResultErrors.ExchangeOrMarketTypeInvalid);
        }

        CommonExchangeType? ex = null;
        MarketType? mt = null;
        bool screenerScopeConfigSynced = false;
        if (hasExchange && hasMarketType)
        {
            if (!TryParseExchange(exchange!, out CommonExchangeType parsedEx) ||
                !TryParseMarket(marketType!, out MarketType parsedMt))
            {
                return EncodeError(JalbeDexMcpToolResultErrors.ExchangeOrMarketTypeInvalid);
            }

            // Only exchanges in the screener support list can be filtered; others are rejected
            // before any configuration is touched.
            if (!ExchangeUtils.JalbeDexScreenerSupportedExchanges.Contains(parsedEx))
            {
                return EncodeError(JalbeDexMcpToolResultErrors.ScreenerExchangeNotSupportedForBookProv);
            }

            ScreenerMarketConfiguration? screenerScope =
                applicationSettingsService.ScreenerGenericConfiguration.GetMarketConfiguration(parsedEx, parsedMt);
            if (screenerScope is null)
            {
                return EncodeError(JalbeDexMcpToolResultErrors.ScreenerMarketConfigMissing);
            }

            // This turns the scope on in the shared settings object so that the configuration
            // pushed next includes this market; nothing here turns it back off.
            if (!screenerScope.IsEnabled)
            {
                screenerScope.IsEnabled = true;
            }

            // Always push desired UI/screener scopes to the remote desktop process and refresh the remote
            // stream allow-lists, so this read is deterministic before we snapshot the screener book.
            await screenerConfigurationService.PushScreenerConfigurationToServerAsync(cancellationToken).ConfigureAwait(false);
            // The session check comes after the push, so the book read below reflects the remote
            // process running with the updated scopes.
            await screenerClient.EnsureActiveSessionAfterRemoteConfigAsync(cancellationToken).ConfigureAwait(false);
            // Only the filtered branch syncs configuration; a call without exchange and market
            // reads the book as it is, and the flag stays false.
            screenerScopeConfigSynced = true;

            ex = parsedEx;
            mt = parsedMt;
        }

        // A null level defaults to "newbids", and lowercasing makes the side names
        // case-insensitive, so "NewAsks" is accepted.
        string side = (level ?? "newbids").Trim().ToLowerInvariant();
        if (side != "newbids" && side != "newasks" && side != "droppedbids")
        {
            return EncodeError(JalbeDexMcpToolResultErrors.ScreenerDensityLevelInvalid);
        }

        (List<ScreenerUpdate> Bids, List<ScreenerUpdate> Asks) book = screenerClient.ScreenerBook.GetSnapshot();
        // The per-side cap is applied after sorting, so values outside 1..2000 are clamped and
        // each list keeps its top rows by the chosen key.
        int take = Math.Clamp(maxDensitiesPerSide, 1, 2000);
        // A blank symbol filter counts as no filter, so it is neither applied nor echoed in
        // AppliedFilters.
        string? symbolFilter = string.IsNullOrWhiteSpace(displaySymbol) ? null : displaySymbol.Trim();

        // Only side "newbids" fills the bid list; "newasks" and "droppedbids" leave it empty and
        // fill the ask list.
        List<ScreenerUpdate> bidsFiltered = side != "newbids"
            ? []
            : FilterDensities(book.Bids, ex, mt, symbolFilter, minPriceLevelVolume, minBaseVolume, minPrice, maxPrice);
        // The ask list of the snapshot feeds both "newasks" and "droppedbids"; for either side the
        // bid list in the response stays empty.
        List<ScreenerUpdate> asksFiltered = side == "newbids"
            ? []
            : FilterDensities(book.Asks, ex, mt, symbolFilter, minPriceLevelVolume, minBaseVolume, minPrice, maxPrice);

        // The same normalized key orders both lists and is echoed back, so an unrecognized sortBy
        // value shows in the response as whatever key it was mapped to.
        string effectiveSortKey = NormalizeScreenerSortKey(sortBy);
        List<ScreenerUpdate> bidsSorted = SortScreenerDensities(bidsFiltered, effectiveSortKey, sortDesc);
        List<ScreenerUpdate> asksSorted = SortScreenerDensities(asksFiltered, effectiveSortKey, sortDesc);

        // Rows are mapped to DTOs only after the cap, so at most the capped number are converted
        // per side.
        var bidsOut = bidsSorted.Take(take).Select(u => MapScreenerUpdateToDto(u)).ToList();
        var asksOut = asksSorted.Take(take).Select(u => MapScreenerUpdateToDto(u)).ToList();

        // The exchange and market filters are not part of this echo; they are reported separately
        // as FilterExchange and FilterMarketType.
        ScreenerDensityFiltersDto? filtersEcho = symbolFilter is not null ||
                                                  minPriceLevelVolume.HasValue ||
                                                  minBaseVolume.HasValue ||
                                                  minPrice.HasValue ||
                                                  maxPrice.HasValue
            ? new ScreenerDensityFiltersDto
            {
                DisplaySymbol = symbolFilter,
                MinPriceLevelVolume = minPriceLevelVolume,
                MinBaseVolume = minBaseVolume,
                MinPrice = minPrice,
                MaxPrice = maxPrice
            }
            : null;

        // BidsTotal and AsksTotal are the raw book counts before side selection or any filter,
        // while Bids and Asks hold the filtered, sorted and capped rows.
        string json = JsonSerializer.Serialize(
            new ScreenerDensitiesSnapshotDto
            {
                ScreenerScopeConfigSynced = screenerScopeConfigSynced,
                FilterExchange = ex?.ToString(),
                FilterMarketType = mt?.ToString(),
                BidsTotal = book.Bids.Count,
                AsksTotal = book.Asks.Count,
                Side = side,
                SortBy = effectiveSortKey,
                SortDesc = sortDesc,
                AppliedFilters = filtersEcho,
                Bids = bidsOut,
                Asks = asksOut
            },
            Json);
        return json;
    }
}
