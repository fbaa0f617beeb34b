// Second copy of the get_order_book tool, moved here from JalbeDexMcpToolHandlers.5.cs; the build serves the copy in JalbeDexMcpToolHandlers.cs.
using System.ComponentModel;
using System.Threading;
using System.Text.Json;
using CryptoExchange.Net.Interfaces;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    [McpServerTool(Name = "get_order_book")]
    [Description("L2 order book levels from locally replicated order book.")]
    public async Task<string> GetOrderBook(
        string exchange,
        string marketType,
        string displaySymbol,
        int maxRows = 80,
        int syncTimeoutSeconds = 45,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchange(exchange, out var et) ||
            !TryParseMarket(marketType, out var mt))
        {
            return EncodeError(QuoteServiceConstants.UnknownExchangeErrorMessage);
        }

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, mt);
        if (pair is null)
            return EncodeError(QuoteServiceConstants.InvalidPairErrorMessage);

        // Book depth is bounded to 1–1000 levels per side, and the sync wait is bounded to 5–120
        // s.
        var rows = Math.Clamp(maxRows, 1, 1000);
        var syncTimeout = TimeSpan.FromSeconds(Math.Clamp(syncTimeoutSeconds, 5, 120));

        try
        {
            var dto = await _localBook.WithRentedOrderBookAsync(pair, async (ISymbolOrderBook book) =>
            {
                // The bid and ask lists are built inside the callback, so every level is copied
                // before WithRentedOrderBookAsync returns.
                var bids = new List<QuoteOrderRowDto>(
                    book.Bids.Take(rows)
                        .Select(static entry => new QuoteOrderRowDto { Price = entry.Price, Quantity = entry.Quantity }));

                var asks = new List<QuoteOrderRowDto>(
                    book.Asks.Take(rows)
                        .Select(static entry => new QuoteOrderRowDto { Price = entry.Price, Quantity = entry.Quantity }));

                return new OrderBookSnapshotDto
                {
                    Exchange = book.Exchange,
                    Symbol = book.Symbol,
                    CapturedAtUtc = DateTime.UtcNow,
                    Bids = bids,
                    Asks = asks
                };
            }, syncTimeout, cancellationToken).ConfigureAwait(false);

            return JsonSerializer.Serialize(dto, Json);
        }
        catch (TimeoutException ex)
        {
            return EncodeError(ex.Message);
        }
        catch (OperationCanceledException)
        {
            return EncodeError(GeneratorExceptionMessages.OrderBookSyncCancelledErrorMessage);
        }
    }
    
}
