/*
 * Exposes three MCP tools that turn exchange and symbol text into a currency pair, then read live
 * funding data, a locally replicated L2 order book, or open-interest snapshot and history, and
 * return the result as JSON serialized with the shared Json options. Each tool trims and
 * lower-cases the symbol before lookup, clamps its numeric arguments into fixed ranges, and
 * returns the failures it handles as encoded error strings instead of throwing. Funding and open
 * interest look the pair up as a futures market, while the order book takes the market type from
 * the caller.
 */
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
    /// <summary>
    /// waitSeconds is clamped to 5–60 seconds before use, so 2 becomes 5 and 300 becomes 60.
    /// </summary>
    [McpServerTool(Name = "get_funding")]
    [Description("Funding rate, mark price, index price for a perpetual (gRPC-style subscribe pattern inside MCP process).")]
    public async Task<string> GetFunding(
        string exchange,
        string displaySymbol,
        int waitSeconds = 25,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchange(exchange, out var et))
            return EncodeError(QuoteServiceConstants.UnknownExchangeErrorMessage);

        // The lookup key is normalized, so " BTC_USDT " is looked up as "btc_usdt"; only the
        // futures market is searched.
        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, MarketType.Futures);
        if (pair is null)
            return EncodeError(QuoteServiceConstants.InvalidPairErrorMessage);

        var timeout = TimeSpan.FromSeconds(Math.Clamp(waitSeconds, 5, 60));
        // A null row from this call leads to the funding-not-found error below.
        var row = await _fundingSubscribe
            .GetFundingOrOneShotSubscribeAsync(pair, timeout, cancellationToken)
            .ConfigureAwait(false);

        if (row is null)
            return EncodeError(QuoteServiceConstants.FundingNotFoundForPairErrorMessage);

        // Rate is scaled to a percentage, so a rate of 0.0001 is reported as 0.01.
        var dto = new FundingInfoDto
        {
            RatePercent = row.Rate * 100,
            NextFundingTimeUtc = row.NextFundingTimeUtc,
            MarkPrice = row.MarkPrice,
            IndexPrice = row.IndexPrice
        };
        return JsonSerializer.Serialize(dto, Json);
    }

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
        // A bad market type also returns the unknown-exchange message, so the caller cannot tell
        // which of the two arguments failed to parse.
        if (!TryParseExchange(exchange, out var et) ||
            !TryParseMarket(marketType, out var mt))
        {
            return EncodeError(QuoteServiceConstants.UnknownExchangeErrorMessage);
        }

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, mt);
        if (pair is null)
            return EncodeError(QuoteServiceConstants.InvalidPairErrorMessage);

        // maxRows caps each side separately at 1–1000 levels, and the sync wait is clamped to
        // 5–120 seconds.
        var rows = Math.Clamp(maxRows, 1, 1000);
        var syncTimeout = TimeSpan.FromSeconds(Math.Clamp(syncTimeoutSeconds, 5, 120));

        try
        {
            // Levels are copied into new lists inside the callback, so the returned DTO does not
            // read the book after the callback has returned.
            var dto = await _localBook.WithRentedOrderBookAsync(pair, async (ISymbolOrderBook book) =>
            {
                // Take keeps the first rows entries in the book's own enumeration order for each
                // side.
                var bids = new List<OrderBookLevelDto>(
                    book.Bids.Take(rows)
                        .Select(static entry => new OrderBookLevelDto { Price = entry.Price, Quantity = entry.Quantity }));

                var asks = new List<OrderBookLevelDto>(
                    book.Asks.Take(rows)
                        .Select(static entry => new OrderBookLevelDto { Price = entry.Price, Quantity = entry.Quantity }));

                // CapturedAtUtc is the time of this projection, not a timestamp taken from the
                // book.
                return new OrderBookSnapshotDto
                {
                    Available = true,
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
            // The timeout's own message is passed through to the caller.
            return EncodeError(ex.Message);
        }
        catch (OperationCanceledException)
        {
            // Any cancellation, including TaskCanceledException which derives from this type, maps
            // to one fixed message.
            return EncodeError(GeneratorExceptionMessages.OrderBookSyncCancelledErrorMessage);
        }
    }
    
    [McpServerTool(Name = "get_open_interest")]
    [Description("Open interest for an instrument: current snapshot plus an optional gap-filled history series " +
                 "(aligned to the interval boundary grid, chronological order). History points with no stored data are " +
                 "returned as zero/null placeholders. `historySupported` is false when this exchange's REST API does not " +
                 "expose historical OI.")]
    public async Task<string> GetOpenInterest(
        string exchange,
        string displaySymbol,
        string interval = "5m",
        int count = 60,
        bool descending = false,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchange(exchange, out var et))
            return EncodeError(QuoteServiceConstants.UnknownExchangeErrorMessage);

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, MarketType.Futures);
        if (pair is null)
            return EncodeError(QuoteServiceConstants.InvalidPairErrorMessage);

        // This check runs after the pair lookup, so an unknown pair is reported before a blank
        // interval.
        if (string.IsNullOrWhiteSpace(interval))
            return EncodeError(MexcMcpErrors.IntervalRequiredErrorMessage);

        IReadOnlyList<OpenInterestPoint> series;
        try
        {
            // The whole series for the trimmed interval is loaded; the service's
            // NotSupportedException and ArgumentException messages become error strings.
            series = await _openInterestService.GetHistoryAsync(
                pair,
                interval.Trim(),
                cancellationToken).ConfigureAwait(false);
        }
        catch (NotSupportedException ex)
        {
            return EncodeError(ex.Message);
        }
        catch (ArgumentException ex)
        {
            return EncodeError(ex.Message);
        }

        // count is clamped to 1–1000 and applied after sorting, so with 300 points and count 60
        // the oldest 60 are returned, or the newest 60 when descending is true.
        var take = Math.Clamp(count, 1, 1000);
        var ordered = descending
            ? series.OrderByDescending(static p => p.BucketTimestampUtc)
            : series.OrderBy(static p => p.BucketTimestampUtc);

        var historyDtos = ordered
            .Take(take)
            .Select(ToWireFormat)
            .ToList();

        OpenInterestPointDto? currentDto = null;
        // The current snapshot is read separately from the history; when it is null, Current stays
        // null.
        var currentPoint = _openInterestService.GetCurrent(pair);
        if (currentPoint is not null)
            currentDto = ToWireFormat(currentPoint);

        // Interval echoes the lower-cased form, and HistorySupported is true only if the service
        // returned at least one point, while HistoryCount counts points after the take.
        var dto = new OpenInterestSnapshotDto
        {
            Exchange = et.ToString(),
            Symbol = pair.DisplaySymbol,
            Interval = interval.Trim().ToLowerInvariant(),
            Current = currentDto,
            HistoryCount = historyDtos.Count,
            HistorySupported = series.Count > 0,
            History = historyDtos
        };

        return JsonSerializer.Serialize(dto, Json);
    }

    /// <summary>
    /// Project a native <see cref="OpenInterestPoint"/> to the MCP wire format: keeps
    /// <c>open_interest</c>, <c>open_interest_value</c> and <c>circulating_supply</c> verbatim
    /// and marks both timestamps as UTC.
    /// </summary>
    private static OpenInterestPointDto ToWireFormat(OpenInterestPoint p)
    {
        // SpecifyKind only relabels both timestamps as UTC; it does not convert their values.
        return new OpenInterestPointDto
        {
            BucketTimeUtc         = DateTime.SpecifyKind(p.BucketTimestampUtc, DateTimeKind.Utc),
            SampleTimeUtc         = DateTime.SpecifyKind(p.TimestampUtc, DateTimeKind.Utc),
            OpenInterest          = p.OpenInterest,
            OpenInterestValue     = p.OpenInterestValue,
            CirculatingSupply     = p.CirculatingSupply
        };
    }
}
