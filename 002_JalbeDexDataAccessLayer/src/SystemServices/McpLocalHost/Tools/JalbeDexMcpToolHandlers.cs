/*
 * Exposes three MCP tools that fetch market data and return it as a JSON string: historical
 * candles with optional RSI, the live screener density snapshot, and recorded heatmap densities
 * over a time window. Each tool first validates and normalizes its string arguments. When the
 * exchange, market or time bounds are invalid, it returns a plain "ERROR: ..." string instead of
 * JSON. The candle and heatmap tools build a CurrencyPair from the trimmed symbol and pass it to
 * an injected data source. The screener tool instead reads the in-memory book of screenerClient,
 * optionally after enabling a market and pushing configuration. Private static helpers filter,
 * sort and cap the rows, which are then serialized with the shared Json options.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Linq;
using CryptoExchange.Net.Interfaces;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.UseCases.Chart.ChartGetHistoricalCurrencyPairBySymbol;
using JalbeDex.ApplicationCore.UseCases.Heatmap.HeatmapGetDensitiesSnapshot;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    /// <summary>
    /// Loads up to limit klines through the chart candle source and can compute an RSI series over
    /// them. It serializes one envelope holding the request echo, source metadata and one row per
    /// bar. Bar i takes rsiValues[i], so the RSI series must be indexed in step with data.Data.
    /// </summary>
    [McpServerTool(Name = "get_candles")]
    [Description("Historical klines (UTC), up to 1000 bars per request (exchange APIs may cap lower). Field volume is quote-asset notional when the exchange provides it; otherwise base volume. Same chart pipeline as the terminal. Pass include_rsi=true to add Wilder's RSI (period rsi_period, default 14) on each bar; the first rsi_period bars have rsi=null (insufficient warmup).")]
    public async Task<string> GetCandles(
        [Description("Exchange")] string exchange,
        [Description("spot or futures")] string market,
        [Description("Symbol")] string symbol,
        [Description("Interval string from chart, e.g. 1m, 5m, 1h")] string interval,
        [Description("Kline count, default 100, max 1000")] int limit = 100,
        [Description("Include Wilder's RSI on each bar (default false). RSI uses Close prices, same algorithm as the chart's RSI indicator.")] bool includeRsi = false,
        [Description("RSI period when include_rsi=true (default 14, clamped 2–200). First rsi_period bars get rsi=null.")] int rsiPeriod = 14,
        CancellationToken cancellationToken = default)
    {
        // Validation failures return plain text rather than JSON, before any data request is made.
        if (!TryParseExchange(exchange, out var ex))
            return "ERROR: unknown exchange";
        if (!TryParseMarket(market, out var mk))
            return "ERROR: market must be spot or futures";

        // Only the symbol, exchange and market come from the caller. Base and quote assets are
        // left empty and the status is fixed to Trading, so the pair carries just enough to
        // address the request.
        var pair = new CurrencyPair
        {
            Symbol = symbol.Trim(), DisplaySymbol = symbol.Trim(), BaseAsset = string.Empty, QuoteAsset = string.Empty,
            ExchangeType = ex, MarketType = mk, Status = CommonSymbolStatus.Trading,
        };
        var tf = EnumParsing.ParseKlineInterval(interval);
        var adapter = _chartCandles;
        // Out-of-range counts are clamped, not rejected: 0 becomes 1 and 5000 becomes 1000. The
        // clamped value is what the envelope echoes as limit.
        limit = Math.Clamp(limit, 1, 1000);
        var data = await adapter.GetHistoricalCurrencyPairBySymbolAsync(
            new GetHistoricalCurrencyPairBySymbolInput(pair, tf, null, limit), cancellationToken);

        string rsiNote;
        double[]? rsiValues = null;
        if (includeRsi)
        {
            // The period is clamped the same way it is later echoed as rsi_period, e.g. 1 becomes
            // 2 and 500 becomes 200.
            int period = Math.Clamp(rsiPeriod, 2, 200);
            rsiValues = ComputeRsiSeries(data.Data, period);
            // NaN marks a bar without an RSI value, and the count of non-NaN entries decides which
            // note is used.
            int rsiCount = rsiValues.Count(v => !double.IsNaN(v));
            // The warmup count is capped at the bar count, so period 14 with 10 bars reports
            // "first 10 bar(s)". If no value was produced at all, the next line replaces the note
            // with the too-few-bars message.
            rsiNote = $"rsi_included, period={period}, first {Math.Min(period, data.Data.Count)} bar(s) rsi=null (warmup)";
            if (rsiCount == 0)
                rsiNote = $"rsi_included, period={period}, no RSI values (too few bars: {data.Data.Count} returned)";
        }
        else
        {
            rsiNote = "include_rsi=false";
        }

        // An anonymous object is used so its snake_case property names become the JSON keys,
        // subject to the Json serializer options.
        var envelope = new
        {
            exchange = pair.ExchangeType.ToString(),
            symbol = pair.Symbol,
            display_symbol = pair.DisplaySymbol,
            market_type = pair.MarketType.ToString(),
            interval = tf.ToString(),
            limit,
            include_rsi = includeRsi,
            rsi_period = includeRsi ? Math.Clamp(rsiPeriod, 2, 200) : (int?)null,
            bars_returned = data.Data.Count,
            source = data.DataUpdateType.ToString(),
            priority_server = data.PriorityServerType.ToString(),
            note = rsiNote,
            bars = data.Data.Select((k, i) =>
            {
                // price_auto falls back when the bar has no volume. With Volume > 0 it is Close.
                // Otherwise it is SpotClose when the priority server is SpotServer, and
                // FuturesClose when SpotClose is null or the priority server is anything else.
                var price = k.Volume > 0
                    ? k.Close
                    : (data.PriorityServerType == DataServerType.SpotServer ? k.SpotClose : null) ?? k.FuturesClose;
                return new
                {
                    open_time_utc = k.OpenTime.ToUniversalTime().ToString("O"),
                    close_time_utc = k.CloseTime.ToUniversalTime().ToString("O"),
                    open = k.Open,
                    high = k.High,
                    low = k.Low,
                    close = k.Close,
                    price_auto = price,
                    spot_open = k.SpotOpen,
                    spot_high = k.SpotHigh,
                    spot_low = k.SpotLow,
                    spot_close = k.SpotClose,
                    futures_open = k.FuturesOpen,
                    futures_high = k.FuturesHigh,
                    futures_low = k.FuturesLow,
                    futures_close = k.FuturesClose,
                    volume = k.Volume,
                    volume_futures = k.VolumeFutures,
                    volume_type = k.TradeVolumeType.ToString(),
                    buy_volume_base = k.BuyVolumeBase,
                    sell_volume_base = k.SellVolumeBase,
                    volume_delta_base = k.VolumeDeltaBase,
                    buy_volume_quote = k.BuyVolumeQuote,
                    sell_volume_quote = k.SellVolumeQuote,
                    volume_delta_quote = k.VolumeDeltaQuote,
                    trade_count = k.TradeCount,
                    rsi = rsiValues is { } series && !double.IsNaN(series[i]) ? series[i] : (double?)null,
                };
            }).ToList(),
        };
        return JsonSerializer.Serialize(envelope, Json);
    }

    /// <summary>
    /// Reads the screener's current density book, optionally after first enabling and syncing one
    /// exchange and market. It then filters the rows, splits them by side, sorts and caps each
    /// side, and serializes the result with the applied settings echoed back.
    /// </summary>
    [McpServerTool(Name = "get_screener_densities")]
    [Description("Screener density snapshot. Response JSON fields: screener_scope_config_synced, filter_exchange, filter_market_type, bids_total/asks_total (snapshot totals before filters), side, sort_by/sort_desc, applied_filters, bids[], asks[] (each row: side, symbol, exchange, market_type, price, price_level_volume, base_volume). exchange + market (optional together — e.g. Binance + futures) enable that screener market, push screener config to the account server and refresh the screener websocket. Filters applied to the snapshot: display_symbol (single pair), min_price_level_volume (density size), min_base_volume, min_price/max_price (price-level range), side (bid|ask|both). Result is sorted by sort_by (price_level_volume default | base_volume | price) and capped per side by max_per_side.")]
    public async Task<string> GetScreenerDensities(
        [Description("Optional: filter to one display symbol, e.g. BTCUSDT, or leave empty")]
        string? displaySymbol = null,
        [Description("Optional: exchange (e.g. Binance). If set, market must also be set.")]
        string? exchange = null,
        [Description("Optional: spot or futures. If set, exchange must also be set.")]
        string? market = null,
        [Description("Max rows per side after filtering+sorting (default 200, max 2000)")]
        int maxPerSide = 200,
        [Description("Min density size (price_level_volume); rows below excluded. Use this for 'big densities only' queries.")]
        decimal? minPriceLevelVolume = null,
        [Description("Min base-asset volume at the level; rows below excluded")]
        decimal? minBaseVolume = null,
        [Description("Min price level (filters out rows priced below this)")]
        decimal? minPrice = null,
        [Description("Max price level (filters out rows priced above this)")]
        decimal? maxPrice = null,
        [Description("Side filter: bid, ask, or both (default both)")]
        string side = "both",
        [Description("Sort field: price_level_volume (default), base_volume, price")]
        string sortBy = "price_level_volume",
        [Description("Sort descending (default true)")]
        bool sortDesc = true,
        CancellationToken cancellationToken = default)
    {
        CommonExchangeType? ex = null;
        MarketType? mk = null;
        // Exchange and market must be given together. A whitespace-only value counts as omitted,
        // so exactly one non-blank value returns an error.
        if ((!string.IsNullOrWhiteSpace(exchange) && string.IsNullOrWhiteSpace(market)) ||
            (string.IsNullOrWhiteSpace(exchange) && !string.IsNullOrWhiteSpace(market)))
            return "ERROR: pass both exchange and market together, or omit both.";

        if (!string.IsNullOrWhiteSpace(exchange))
        {
            if (!TryParseExchange(exchange!, out var parsedEx))
                return "ERROR: unknown exchange";
            ex = parsedEx;
        }
        if (!string.IsNullOrWhiteSpace(market))
        {
            if (!TryParseMarket(market!, out var parsedMk))
                return "ERROR: market must be spot or futures";
            mk = parsedMk;
        }

        bool synced;
        // When JalbeDexAppFeature.MockOff is false, no market is enabled or pushed and synced is
        // reported as true.
        if (!JalbeDex.Feature.JalbeDexAppFeature.MockOff)
        {
            synced = true;
        }
        else if (ex != null && mk != null)
        {
            // If the first EnableScreenerMarket call returns false, it is tried once more. Only a
            // true result leads to the config push.
            synced = EnableScreenerMarket(ex.Value, mk.Value);
            if (!synced)
            {
                synced = EnableScreenerMarket(ex.Value, mk.Value);
            }
            if (synced)
            {
                // The push runs before the session refresh. Any exception from either is logged
                // and swallowed, so the tool still returns the snapshot and synced stays true.
                try
                {
                    await screenerConfigurationService.PushScreenerConfigurationToServerAsync(cancellationToken);
                    await screenerClient.EnsureActiveSessionAfterRemoteConfigAsync(cancellationToken);
                }
                catch (Exception ex2)
                {
                    _logger.LogWarning(
                        "McpGetScreenerDensities: screener config push failed (continuing read-back): {Message}", ex2.Message);
                }
            }
        }
        else
        {
            // Without an exchange and market pair nothing is synced, and the flag is reported as
            // true.
            synced = true;
        }

        // Bids and asks are merged before filtering. The later split uses each row's IsBuyer flag,
        // not the list the row came from.
        var (bids, asks) = screenerClient.ScreenerBook.GetSnapshot();
        var list = bids.Concat(asks).ToList();
        // The exchange and market filters come from the parsed arguments, so a synced market also
        // limits the rows to that market.
        list = ApplyScreenerFilters(list, ex, mk, displaySymbol, minPriceLevelVolume, minBaseVolume, minPrice, maxPrice);
        // A maxPerSide of 0 or less becomes 1, and anything above 2000 becomes 2000.
        int cap = Math.Clamp(maxPerSide, 1, 2000);
        // Side is trimmed and lowercased before it is compared. Null, empty or any unrecognised
        // value falls back to Both.
        string sideNorm = (side ?? string.Empty).Trim().ToLowerInvariant();
        if (sideNorm != McpDensitySide.Bid && sideNorm != McpDensitySide.Ask)
            sideNorm = McpDensitySide.Both;
        string sortNorm = NormalizeScreenerSortBy(sortBy);

        var bidsKept = new List<ScreenerUpdate>();
        var asksKept = new List<ScreenerUpdate>();
        // The totals count every row that passed ApplyScreenerFilters. That includes rows of a
        // side excluded by the side filter and rows later cut by the cap.
        int bidsTotal = 0, asksTotal = 0;
        // Every row that is not a buyer's (bid) is counted as an ask.
        foreach (var d in list)
        {
            if (d.IsBuyer)
            {
                bidsTotal++;
                if (sideNorm != McpDensitySide.Ask) bidsKept.Add(d);
            }
            else
            {
                asksTotal++;
                if (sideNorm != McpDensitySide.Bid) asksKept.Add(d);
            }
        }

        // Each side is sorted and capped separately, so up to cap rows are returned per side. The
        // side label given to the mapper is fixed by which list the row is in.
        var bidsRows = SortScreenerRows(bidsKept, sortNorm, sortDesc).Take(cap).Select(d => MapScreenerDensity(d, McpDensitySide.Bid)).ToList();
        var asksRows = SortScreenerRows(asksKept, sortNorm, sortDesc).Take(cap).Select(d => MapScreenerDensity(d, McpDensitySide.Ask)).ToList();
        var payload = new
        {
            note = (ex != null && mk != null
                ? "exchange + market set: enabled that screener market (if not already), ensured its data subscription, then pushed screener config to account server. Bids/asks are in-server snapshot densities (market_density)."
                : "no exchange/market filter: using live screener feed only"),
            screener_scope_config_synced = synced,
            filter_exchange = ex?.ToString(),
            filter_market_type = mk?.ToString(),
            bids_total = bidsTotal,
            asks_total = asksTotal,
            is_snapshot = true,
            side = sideNorm,
            sort_by = sortNorm,
            sort_desc = sortDesc,
            applied_filters = new
            {
                max_per_side = cap,
                display_symbol = displaySymbol,
                min_price_level_volume = minPriceLevelVolume,
                min_base_volume = minBaseVolume,
                min_price = minPrice,
                max_price = maxPrice,
            },
            bids = bidsRows,
            asks = asksRows,
        };
        return JsonSerializer.Serialize(payload, Json);
    }

    /// <summary>
    /// Returns a new list of the rows that match every given criterion, skipping any criterion that
    /// is null. Numeric bounds are inclusive: with minPrice 100 and maxPrice 200, rows at 100 or
    /// 200 are kept and a row at 99.5 is dropped.
    /// </summary>
    private static List<ScreenerUpdate> ApplyScreenerFilters(
        IReadOnlyList<ScreenerUpdate> source,
        CommonExchangeType? filterExchange,
        MarketType? filterMarket,
        string? displaySymbol,
        decimal? minPriceLevelVolume,
        decimal? minBaseVolume,
        decimal? minPrice,
        decimal? maxPrice)
    {
        var filtered = new List<ScreenerUpdate>(source.Count);
        foreach (var d in source)
        {
            if (filterExchange.HasValue && d.CurrencyPair.ExchangeType != filterExchange.Value)
                continue;
            if (filterMarket.HasValue && d.CurrencyPair.MarketType != filterMarket.Value)
                continue;
            // The symbol match ignores case but does not trim. An empty string applies no symbol
            // filter.
            if (!string.IsNullOrEmpty(displaySymbol) && !d.CurrencyPair.DisplaySymbol.Equals(displaySymbol, StringComparison.OrdinalIgnoreCase))
                continue;
            if (minPriceLevelVolume.HasValue && d.PriceLevelVolume < minPriceLevelVolume.Value) continue;
            if (minBaseVolume.HasValue && d.BaseVolume < minBaseVolume.Value) continue;
            if (minPrice.HasValue && d.PriceLevel < minPrice.Value) continue;
            if (maxPrice.HasValue && d.PriceLevel > maxPrice.Value) continue;
            filtered.Add(d);
        }
        return filtered;
    }

    /// <summary>
    /// Trims and lowercases the sort name and accepts only the three screener sort keys. Anything
    /// else, including null, falls back to PriceLevelVolume.
    /// </summary>
    private static string NormalizeScreenerSortBy(string sortBy)
    {
        var norm = (sortBy ?? string.Empty).Trim().ToLowerInvariant();
        return norm is McpDensitySort.PriceLevelVolume or McpDensitySort.BaseVolume or McpDensitySort.Price
            ? norm
            : McpDensitySort.PriceLevelVolume;
    }

    /// <summary>
    /// Returns a deferred ordered sequence that is evaluated only when the caller applies Take and
    /// ToList. LINQ ordering is stable, so rows with equal keys keep their order from the filtered
    /// list.
    /// </summary>
    private static IEnumerable<ScreenerUpdate> SortScreenerRows(List<ScreenerUpdate> rows, string sortNorm, bool sortDesc)
    {
        var sorted = sortNorm == McpDensitySort.Price
            ? (sortDesc ? rows.OrderByDescending(x => x.PriceLevel) : rows.OrderBy(x => x.PriceLevel))
            : sortNorm == McpDensitySort.BaseVolume
                ? (sortDesc ? rows.OrderByDescending(x => x.BaseVolume) : rows.OrderBy(x => x.BaseVolume))
                : (sortDesc ? rows.OrderByDescending(x => x.PriceLevelVolume) : rows.OrderBy(x => x.PriceLevelVolume));
        return sorted;
    }

    /// <summary>
    /// Copies the display symbol, exchange, market, price and both volumes into the output DTO.
    /// Side is the label supplied by the caller, not a value read from the row.
    /// </summary>
    private static ScreenerUpdateDto MapScreenerDensity(ScreenerUpdate u, string side)
    {
        return new ScreenerUpdateDto
        {
            Side = side,
            Symbol = u.CurrencyPair.DisplaySymbol,
            Exchange = u.CurrencyPair.ExchangeType.ToString(),
            MarketType = u.CurrencyPair.MarketType.ToString(),
            Price = u.PriceLevel,
            PriceLevelVolume = u.PriceLevelVolume,
            BaseVolume = u.BaseVolume,
        };
    }

    /// <summary>
    /// Fetches the recorded densities for one pair over either an explicit UTC window or the last
    /// hoursBack hours. It then filters them by side, sorts and caps them, and serializes them as a
    /// HeatmapSnapshotDto.
    /// </summary>
    [McpServerTool(Name = "get_heatmap_densities")]
    [Description("Historical heatmap densities (largest standing limit-order clusters recorded by the heatmap pipeline) over a time window. Backed by the same per-exchange heatmap snapshot endpoint as the chart's Heatmap indicator. Use to ask 'where were the biggest densities on BTCUSDT futures over the last 24h?' and similar. Side filter (buy/sell/both) lets the AI ask only support or only resistance. Sort defaults to volume desc — i.e. biggest densities first.")]
    public async Task<string> GetHeatmapDensities(
        [Description("Exchange")] string exchange,
        [Description("spot or futures")] string market,
        [Description("Symbol, e.g. BTCUSDT")] string symbol,
        [Description("Hours of history to scan back from now (default 24, clamped 1–720). Used when start_utc/end_utc are omitted.")]
        int hoursBack = 24,
        [Description("Optional explicit window start (UTC ISO-8601). When set, end_utc must also be set.")]
        DateTime? startUtc = null,
        [Description("Optional explicit window end (UTC ISO-8601). When set, start_utc must also be set.")]
        DateTime? endUtc = null,
        [Description("Min density volume (server-side threshold). Default 0 = let the server decide.")]
        decimal minVolume = 0m,
        [Description("Side filter: buy (bid-side / support), sell (ask-side / resistance), or both. Default both.")]
        string side = "both",
        [Description("Sort field: volume (default) | price | start_time | duration")]
        string sortBy = "volume",
        [Description("Sort descending (default true)")]
        bool sortDesc = true,
        [Description("Max records returned (default 200, max 2000).")]
        int maxRecords = 200,
        [Description("Page size requested from the server (default 500, max 2000). Larger windows may need a bigger page to capture all densities.")]
        int pageSize = 500,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchange(exchange, out var ex))
            return "ERROR: unknown exchange";
        if (!TryParseMarket(market, out var mk))
            return "ERROR: market must be spot or futures";

        // Explicit bounds are converted to UTC. A DateTime of Unspecified kind is taken as UTC,
        // as documented.
        DateTime? start = AsUtc(startUtc);
        DateTime? end = AsUtc(endUtc);
        // Setting exactly one bound is an error; setting both or neither is accepted.
        if ((start is null) != (end is null))
            return "ERROR: specify either both start_utc and end_utc, or neither (to use hours_back).";

        // Both counts are clamped to 1–2000, so 0 becomes 1 and 5000 becomes 2000.
        maxRecords = Math.Clamp(maxRecords, 1, 2000);
        pageSize = Math.Clamp(pageSize, 1, 2000);

        var pair = new CurrencyPair
        {
            Symbol = symbol.Trim(), DisplaySymbol = symbol.Trim(), BaseAsset = string.Empty, QuoteAsset = string.Empty,
            ExchangeType = ex, MarketType = mk, Status = CommonSymbolStatus.Trading,
        };
        var src = _heatmapServiceFactory;

        DensityList snapshot;
        DateTime windowStart;
        DateTime windowEnd;
        // In the explicit window, minVolume is passed unchanged to the source, so the default 0
        // goes through as given.
        if (start is not null && end is not null)
        {
            // Equal or reversed bounds are rejected. This check applies only to the explicit
            // window.
            if (end <= start) return "ERROR: end_utc must be after start_utc";
            windowStart = start.Value;
            windowEnd = end.Value;
            var input = new HeatmapGetDensitiesSnapshotInput(ex, pair, windowStart, windowEnd, minVolume);
            snapshot = await src.GetDensitiesSnapshotAsync(input).ConfigureAwait(true);
        }
        else
        {
            // hoursBack is clamped to 1–720 (24 × 30), so 0 becomes 1 and 1000 becomes 720. The
            // window ends at the current UTC time.
            int h = Math.Clamp(hoursBack, 1, 24 * 30);
            var endUtcNow = DateTime.UtcNow;
            var startUtcNow = endUtcNow.AddHours(-h);
            windowStart = startUtcNow;
            windowEnd = endUtcNow;
            var input = new HeatmapGetDensitiesSnapshotInput(ex, pair, startUtcNow, endUtcNow, minVolume);
            snapshot = await src.GetDensitiesSnapshotAsync(input).ConfigureAwait(true);
        }

        // Heatmap sides are buy and sell rather than bid and ask. Any other value, null included,
        // falls back to Both.
        var sideNorm = (side ?? string.Empty).Trim().ToLowerInvariant();
        if (sideNorm != McpDensitySide.Buy && sideNorm != McpDensitySide.Sell) sideNorm = McpDensitySide.Both;

        // The window passed here is the one actually queried, so in the hours-back case the
        // response reports the computed bounds.
        var payload = MapHeatmapDensityList(snapshot, pair, ex, mk, windowStart, windowEnd, minVolume,
            sideNorm, sortBy, sortDesc, maxRecords, pageSize);
        return JsonSerializer.Serialize(payload, Json);
    }

    /// <summary>
    /// Null Records are treated as empty. Rows are filtered by EffectiveSide only when a single
    /// side is requested, then ordered by the normalized key, cut to maxRecords and mapped.
    /// ReturnedCount is the count after the cut.
    /// </summary>
    private static HeatmapSnapshotDto MapHeatmapDensityList(
        DensityList list,
        CurrencyPair pair,
        CommonExchangeType exchange,
        MarketType market,
        DateTime startUtc,
        DateTime endUtc,
        decimal minVolume,
        string side,
        string sortByRaw,
        bool sortDesc,
        int maxRecords,
        int pageSize)
    {
        IEnumerable<DensityRecord> rows = list.Records ?? Array.Empty<DensityRecord>();
        if (side != McpDensitySide.Both)
            rows = rows.Where(r => EffectiveSide(r) == side);

        string sortNorm = MapSortBy(sortByRaw);
        // Any key other than price, start time or duration orders by Volume. The ordering is
        // stable, so ties keep their source order.
        var sorted = sortNorm switch
        {
            McpDensitySort.Price => sortDesc ? rows.OrderByDescending(r => r.Price) : rows.OrderBy(r => r.Price),
            McpDensitySort.StartTime => sortDesc ? rows.OrderByDescending(r => r.StartTime) : rows.OrderBy(r => r.StartTime),
            McpDensitySort.Duration => sortDesc ? rows.OrderByDescending(r => r.Duration) : rows.OrderBy(r => r.Duration),
            _ => sortDesc ? rows.OrderByDescending(r => r.Volume) : rows.OrderBy(r => r.Volume),
        };

        var finalRows = sorted
            .Take(maxRecords)
            .Select(MapDensityRecord)
            .ToList();

        return new HeatmapSnapshotDto
        {
            Exchange = exchange.ToString(),
            MarketType = market.ToString(),
            Symbol = pair.DisplaySymbol,
            StartUtc = startUtc,
            EndUtc = endUtc,
            MinVolume = minVolume,
            ReturnedCount = finalRows.Count,
            PageSizeRequested = pageSize,
            Side = side,
            SortBy = sortNorm,
            SortDesc = sortDesc,
            Records = finalRows,
        };
    }

    /// <summary>
    /// Null stays null. Local values are converted with ToUniversalTime, Utc values come back
    /// unchanged, and Unspecified values keep their clock reading with only the kind changed.
    /// </summary>
    private static DateTime? AsUtc(DateTime? value)
    {
        if (value is not { } v) return null;
        return v.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(v, DateTimeKind.Utc)
            : v.ToUniversalTime();
    }

    /// <summary>
    /// Trims and lowercases the input, then keeps only Price, StartTime or Duration. Everything
    /// else, including null or empty, maps to Volume.
    /// </summary>
    private static string MapSortBy(string raw)
    {
        var norm = (raw ?? string.Empty).Trim().ToLowerInvariant();
        return norm switch
        {
            McpDensitySort.Price => McpDensitySort.Price,
            McpDensitySort.StartTime => McpDensitySort.StartTime,
            McpDensitySort.Duration => McpDensitySort.Duration,
            _ => McpDensitySort.Volume,
        };
    }
}
