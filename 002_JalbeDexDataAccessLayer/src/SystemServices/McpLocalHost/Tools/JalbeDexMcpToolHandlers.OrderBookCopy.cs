// Second copy of the get_order_book tool (and its snapshot builder); the build serves the copy in JalbeDexMcpToolHandlers.FundingOrderBookOpenInterest.cs.
// This one calls OrderBookFactory.GetMcpOrderBookAsync/MaxMcpOrderBookDepth, which OrderBookFactory lacks, so it stays out of the build.
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Linq;
using CryptoExchange.Net.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Abstract.Services.Chart;
using JalbeDex.ApplicationCore.Abstract.Repositories.Chart;
using JalbeDex.ApplicationCore.UseCases.Chart.ChartGetHistoricalCurrencyPairBySymbol;
using JalbeDex.ApplicationCore.UseCases.Heatmap.HeatmapGetDensitiesSnapshot;
using JalbeDex.ApplicationCore.Primitives.Models.Heatmap;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    [McpServerTool(Name = "get_order_book")]
    [Description("Top-of-book and depth (up to 1000 levels per side). Uses the shared OrderBookFactory: if the book is not open in the workspace, subscribes temporarily until Synced, reads a snapshot, then releases only this MCP subscription.")]
    public async Task<string> GetOrderBook(
        [Description("Exchange")] string exchange,
        [Description("spot or futures")] string market,
        [Description("Symbol")] string symbol,
        [Description("Max levels per side, default 20, max 1000")] int depth = 20,
        [Description("Seconds to wait for order book sync (default 20)")] int syncTimeoutSeconds = 20,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchange(exchange, out var ex))
            return "ERROR: unknown exchange";
        if (!TryParseMarket(market, out var mk))
            return "ERROR: market must be spot or futures";

        // The depth is clamped to between 1 and the factory's MCP limit, so zero or negative
        // requests still return one level.
        depth = Math.Clamp(depth, 1, OrderBookFactory.MaxMcpOrderBookDepth);
        var result = await OrderBookFactory.GetMcpOrderBookAsync(ex, mk, symbol.Trim(), depth,
            TimeSpan.FromSeconds(Math.Clamp(syncTimeoutSeconds, 1, 120)), cancellationToken);
        return JsonSerializer.Serialize(result, Json);
    }

    /// <summary>
    /// Each side takes at most depth levels in the book's own order. The best bid or ask becomes
    /// null when its quantity is not positive, which is treated here as an empty side.
    /// </summary>
    private static OrderBookSnapshotDto BuildOrderBookSnapshot(ISymbolOrderBook book, int depth)
    {
        var bids = book.Bids
            .Take(depth)
            .Select(x => new OrderBookLevelDto { Price = x.Price, Quantity = x.Quantity })
            .ToList();
        var asks = book.Asks
            .Take(depth)
            .Select(x => new OrderBookLevelDto { Price = x.Price, Quantity = x.Quantity })
            .ToList();
        var bestBid = book.BestBid;
        var bestAsk = book.BestAsk;
        return new OrderBookSnapshotDto
        {
            Available = true,
            BestBid = bestBid.Quantity > 0m
                ? new OrderBookLevelDto { Price = bestBid.Price, Quantity = bestBid.Quantity }
                : null,
            BestAsk = bestAsk.Quantity > 0m
                ? new OrderBookLevelDto { Price = bestAsk.Price, Quantity = bestAsk.Quantity }
                : null,
            Bids = bids,
            Asks = asks,
        };
    }

}
