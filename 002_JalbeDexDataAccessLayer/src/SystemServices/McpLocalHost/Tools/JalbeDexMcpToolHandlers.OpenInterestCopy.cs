// Second copy of the get_open_interest tool; the build serves the copy in JalbeDexMcpToolHandlers.FundingOrderBookOpenInterest.cs.
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.DataAccessLayer.Services.AutoLevels;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;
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
    /// Open interest history + latest sample for a futures perpetual,
    /// resampled into timeframe buckets. Read-only.
    /// </summary>
    [McpServerTool(Name = "get_open_interest")]
    [Description("Open interest history + latest sample for a futures perpetual. "
               + "Supported exchanges: Binance, Bybit, OKX, Bitget, BingX (futures only). "
               + "Intervals: 1m, 5m, 15m, 30m, 1h, 2h, 4h, 6h, 12h, 1d. "
               + "History is exchange-bounded (Binance returns ~30d for 5m+). "
               + "Use to ask 'is OI rising while price drops on BTCUSDT 1h?' or "
               + "'show last 100 OI bars for SOLUSDT 15m'.")]
    public async Task<string> GetOpenInterest(
        [Description("Exchange (futures only): Binance, Bybit, OKX, Bitget, BingX")]
            string exchange,
        [Description("Symbol, e.g. BTCUSDT")] string symbol,
        [Description("Interval: 1m, 5m, 15m, 30m, 1h, 2h, 4h, 6h, 12h, 1d")]
            string interval,
        [Description("Max history bars to return (default 100, max 1000). Latest bars first if sort_desc=true.")]
            int limit = 100,
        [Description("Return latest bars first (default true). Set false for ascending chronological order.")]
            bool sortDesc = true,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchange(exchange, out var parsedExchange))
            return EncodeError($"Invalid exchange '{exchange}'.");
        if (_openInterestService is null)
            return EncodeError("Open interest service is not available.");

        // A null symbol becomes an empty string, and the open interest service decides how to
        // handle it.
        var jalbeDexSymbol = symbol?.Trim() ?? string.Empty;

        try
        {
            var response = await _openInterestService.GetOpenInterest(
                exchange:     parsedExchange,
                marketType:   MarketType.Futures,
                tradingPair:  jalbeDexSymbol,
                interval:     interval,
                limit:        limit,
                sortDirection: sortDesc ? SortDirection.Desc : SortDirection.Asc,
                ct:           cancellationToken);

            // A missing latest sample or an empty history is reported as a no-data error, not as
            // an empty array.
            if (response?.LatestSample is null || response.HistoryTimeframe.Count == 0)
                return EncodeError(NoOiDataError);

            // Keeps only buckets of the requested interval, takes the newest
            // ChartOpenInterestService.MaxLimit of them, then reverses them so the array runs
            // oldest to newest. For example, 1500 matching buckets become the latest MaxLimit in
            // ascending time order.
            var historyBucket = response.HistoryTimeframe
                .Where(p => p.Timeframe == interval)
                .OrderByDescending(p => p.BucketTimestampUtc)
                .Take(ChartOpenInterestService.MaxLimit)
                .Reverse()
                .ToList();

            return JsonSerializer.Serialize(new
            {
                exchange      = parsedExchange.ToString(),
                symbol        = jalbeDexSymbol,
                market_type   = MarketType.Futures.ToString(),
                interval,
                latest_sample = ToWireFormat(response.LatestSample),
                history       = historyBucket.Select(ToWireFormat).ToArray(),
            }, Json);
        }
        catch (Exception ex)
        {
            // Any failure from the service becomes a JSON error payload, so the tool never throws
            // to the MCP caller.
            return EncodeError(ex.Message);
        }
    }

}
