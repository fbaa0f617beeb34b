/*
 * Implements MCP tools that return a symbol's recent candles with optional RSI values, or its
 * support/resistance auto levels, plus a helper that reads a quote after opening temporary
 * subscriptions. Both tools follow the same path: parse the exchange and market type, resolve the
 * currency pair through the coin list service, then work on that pair. Each chart-backed request
 * creates its own chart service and disposes it in a finally block, so early error returns release
 * it too. Auto levels come from the stored snapshot first; they are computed from chart candles
 * only when that snapshot is empty or skipped. The quote helper opens only the subscriptions it
 * needs, polls until data arrives or the timeout passes, and always removes what it opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools
{
    public sealed partial class JalbeDexMcpToolHandlers
    {
        // ── [RSI API] 심볼 캔들 + RSI 스냅샷 (one-shot) ──

        [McpServerTool(Name = "read_price_rsi_snapshot"),
         Description("Streaming the current price's khline candle and RSI")]
        public async Task<string> ReadPriceRsiSnapshotAsync(
            [Description("The exchange name ('Bybit','Binance','OKX', ...).")] string exchange,
            [Description("The market type ('Spot', 'Futures', ...).")] string marketType,
            [Description("The symbol (Wanted only single ticker).")] string symbol,
            [Description("The exchange name whose chart candles are loaded.")] string chartExchange,
            [Description("(Optional) Number of kline candles to keep in the window, Min 1 Candle. Default: 100. Max 1000 candles.")] int historyLimit = 100,
            [Description("(Optional) RSI period (minimum 2 bars, maximum 200 bars). Default: 30 bars.")] int rsiPeriod = 30,
            [Description("(Optional) RSI flag. true = each candle carries its RSI value; false = candles only. Default: false.")] bool includeRsi = false,
            CancellationToken cancellationToken = default)
        {
            // The exchange and the market type are parsed together, so either one failing returns
            // the same error code.
            if (!TryParseExchange(exchange, out var commonExchangeType) || !TryParseMarket(marketType, out var marketTypeVal))
                return EncodeError("unsupported_exchange_or_marketType");

            // The symbol is trimmed and lowercased before lookup, so " BTCUSDT " and "btcusdt"
            // resolve to the same pair.
            var currencyPair = _coinListService.GetCurrencyPair(symbol.Trim().ToLowerInvariant(), commonExchangeType, marketTypeVal);
            if (currencyPair == null)
                return EncodeError("unknown_symbol");

            // This check runs after symbol resolution, so an unknown symbol is reported before a
            // missing chart exchange.
            if (string.IsNullOrWhiteSpace(chartExchange))
                return EncodeError("missing_chart_exchange");

            // For example, a historyLimit of 0 becomes 1 and 5000 becomes 1000; an rsiPeriod of 1
            // becomes 2.
            var boundedHistoryLimit = Math.Clamp(historyLimit, 1, 1000);
            var boundedPeriod = Math.Clamp(rsiPeriod, 2, 200);

            // The finally block below disposes this per-call service, including on the no_candles
            // return.
            var chartService = await _exchangeChartServiceFactory.CreateAsync(currencyPair, chartExchange.Trim(), cancellationToken).ConfigureAwait(false);

            try
            {
                // Asks for up to the bounded number of candles ending at the current UTC time.
                var initialKlines = await chartService.GetKlinesAsync(DateTimeOffset.UtcNow, boundedHistoryLimit).ConfigureAwait(false);
                if (initialKlines == null || initialKlines.Count == 0)
                {
                    return EncodeError("no_candles");
                }

                // This stays null when includeRsi is false, which makes the loop leave every Rsi
                // empty.
                double[] rsiValues = null;
                if (includeRsi)
                    rsiValues = ComputeRsiSeries(initialKlines, boundedPeriod);

                var bars = new List<CandleBarDto>(initialKlines.Count);
                for (int i = 0; i < initialKlines.Count; i++){
                    var candle = initialKlines[i];
                    double? rsiValue = null;
                    if (rsiValues != null)
                    {
                        // The RSI series is read by candle position, so it needs at least one
                        // entry per candle.
                        var value = rsiValues[i];
                        // NaN entries become a null Rsi, so the JSON never carries NaN.
                        if (!double.IsNaN(value))
                            rsiValue = value;
                    }

                    // Volume uses QuoteVolume when it has a value and falls back to the base
                    // Volume otherwise.
                    bars.Add(new CandleBarDto
                    {
                        TimeUtc = candle.DateTime,
                        Open = candle.Open,
                        High = candle.High,
                        Low = candle.Low,
                        Close = candle.Close,
                        Volume = candle.QuoteVolume ?? candle.Volume,
                        Rsi = rsiValue
                    });
                }

                return JsonSerializer.Serialize(bars, Json);
            }
            finally
            {
                await chartService.DisposeAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Produces a quote snapshot for the pair, opening an overlay market subscription and price
        /// updates only where needed. It waits up to the timeout for them to deliver data and
        /// undoes both in the finally block.
        /// </summary>
        private async Task<QuoteSnapshotDto> ReadQuoteWithTemporarySubscriptionAsync(
            CurrencyPair currencyPair,
            ExchangeAndMarketTypeKey key,
            TimeSpan timeout,
            CancellationToken cancellationToken)
        {
            bool hasCachedQuote      = _priceSubscriptionService.HasActivePriceSubscription(currencyPair);
            // A zero MarketPrice is treated as no price yet, so price updates start even when a
            // subscription already exists.
            bool needsTemporarySub   = !hasCachedQuote || currencyPair.MarketPrice == decimal.Zero;

            // The overlay subscription is only tried for exchanges in the watchlist list that also
            // map to a server index.
            bool supported = ExchangeUtils.JalbeDexWatchlistSupportedExchanges.Contains(key.ExchangeType)
                && WatchlistMarketSubscriptionMapper.TryMapExchangeToServerIndex(key.ExchangeType, out _);

            bool attemptedMcpSubscription = false;
            if (supported)
            {
                // The flag holds the returned result, so removal in the finally block only runs
                // when the add reported success.
                attemptedMcpSubscription = await _dataSubscriptionService.McpAddOverlayMarketAsync(key, cancellationToken).ConfigureAwait(false);
            }

            if (needsTemporarySub)
            {
                await _priceSubscriptionService.BeginUpdatingAsync(currencyPair).ConfigureAwait(false);
            }

            QuoteSnapshotDto quote;
            try
            {
                // The loop checks every 100 ms; with a 2 second timeout that is at most about 20
                // checks before giving up.
                var deadline = DateTime.UtcNow + timeout;
                while (DateTime.UtcNow < deadline && !cancellationToken.IsCancellationRequested)
                {
                    // Without a temporary subscription the cached price is accepted as it is.
                    bool haveLivePrice     = !needsTemporarySub || currencyPair.MarketPrice != decimal.Zero;
                    // The MCP condition counts as met when no overlay subscription was attempted.
                    bool mcpReadyOrSkipped  = !attemptedMcpSubscription || HasLiveService(currencyPair);

                    if (haveLivePrice && mcpReadyOrSkipped)
                        break;

                    // Cancellation makes this delay throw, which skips the snapshot but still runs
                    // the cleanup below.
                    await Task.Delay(100, cancellationToken).ConfigureAwait(false);
                }

                // The snapshot is taken even when the deadline passed without data, so it can
                // still hold a zero price.
                quote = ProjectSnapshot(currencyPair);
            }
            finally
            {
                // 구독 해제는 반드시 실행 (에러 발생 여부 무관)
                if (attemptedMcpSubscription)
                {
                    await _dataSubscriptionService.McpRemoveOverlayMarketAsync(key, cancellationToken).ConfigureAwait(false);
                }

                if (needsTemporarySub)
                {
                    // Price updates are stopped only when this call started them, leaving a
                    // subscription that existed before untouched.
                    await _priceSubscriptionService.StopUpdatingAsync(currencyPair).ConfigureAwait(false);
                }
            }

            return quote;
        }

        [McpServerTool(Name = "reading_autolevel"),
        Description("Read recommended support/resistance auto levels from any selectable MCP symbol. Can be used even if chart settings are off.")]
        public async Task<string> ReadingAutoLevelAsync(
            [Description("The exchange name for the symbol. If it coming up on Default tool calling message, MUST use this Exchange parameter.")] string exchange,
            [Description("The market type (e.g. 'Spot', 'Futures', ...).")] string marketType,
            [Description("The symbol to subscribe to. Can be used even if chart settings are off.")] string symbol,
            [Description("Optional. Range: 'All' | 'Buy' | 'Sell'. Default: 'All'.")] string side = "All",
            [Description("Optional. If true, skips the stored levels and computes them from the chart candles of chartExchange. Default: false.")] bool computeFromChart = false,
            [Description("Optional. The exchange name whose chart candles are used to compute levels when no stored levels exist.")] string chartExchange = null,
            [Description("Optional. Maximum returned levels needing multiple price checks. Reference param: 'StartLevel ~ MaxStrengthLevels'. Range: 1 ~ 1000, Default: 200.")] int maxReturnedLevels = 200,
            [Description("Optional. If true, returns only levels with strength != 0.0 and strength != 0.8.")] bool strengthDirectionOnly = false,
            [Description("Optional. Minimum level strength.")] decimal? strengthMin = null,
            [Description("Optional. Maximum level strength.")] decimal? strengthMax = null,
            [Description("Optional. Number of kline candles used for computing. Range: 200 ~ 1000, Default: 500.")] int historyLimit = 500,
            [Description("Optional. Start level of the computation. Min: 1, Default: 1.")] int startLevel = 1,
            CancellationToken cancellationToken = default)
        {
            if (!TryParseExchange(exchange, out var commonExchangeType) || !TryParseMarket(marketType, out var marketTypeVal))
                return EncodeError("unsupported_exchange_or_marketType");

            // Same lookup rule as the RSI tool: trimmed, lowercased symbol.
            var currencyPair = _coinListService.GetCurrencyPair(symbol.Trim().ToLowerInvariant(), commonExchangeType, marketTypeVal);
            if (currencyPair == null)
                return EncodeError("unknown_symbol");

            // A null side means "All"; " Buy " normalizes to "buy", and this lowercase value is
            // echoed in the response.
            var sideRaw = side ?? "All";
            var normalizedSide = sideRaw.Trim().ToLowerInvariant();
            if (normalizedSide != "all" && normalizedSide != "buy" && normalizedSide != "sell")
                return EncodeError("unsupported_side");

            // Forcing computation without a chart exchange would leave no candle source, so it is
            // rejected up front.
            if (computeFromChart && string.IsNullOrWhiteSpace(chartExchange))
                return EncodeError("chart_exchange_required");

            var boundedMaxReturnedLevels = Math.Clamp(maxReturnedLevels, 1, 1000);

            // computeFromChart replaces the stored snapshot with an empty list, which sends
            // control to the chart computation.
            IReadOnlyList<GenericLevel> snapshotLevels = computeFromChart
                ? Array.Empty<GenericLevel>()
                : _brainSnapshotService.GetSnapshot(currencyPair);

            // Stored levels win whenever there are any; historyLimit, startLevel and chartExchange
            // are then ignored.
            if (snapshotLevels.Count > 0)
            {
                return JsonSerializer.Serialize(CreateAutoLevelsSnapshotDto(currencyPair, commonExchangeType, marketTypeVal, snapshotLevels, normalizedSide, strengthDirectionOnly, strengthMin, strengthMax, boundedMaxReturnedLevels), Json);
            }

            // With no stored levels and no chart exchange, the tool returns an empty result marked
            // Empty instead of an error.
            if (string.IsNullOrWhiteSpace(chartExchange))
            {
                return JsonSerializer.Serialize(new AutoLevelsSnapshotDto
                {
                    Exchange = commonExchangeType.ToString(),
                    MarketType = marketTypeVal.ToString(),
                    Symbol = currencyPair.DisplaySymbol,
                    Empty = true,
                    Source = EmptyResponseInfo,
                    Side = normalizedSide,
                    ReturnedCount = 0,
                    Levels = Array.Empty<AutoLevelDto>()
                }, Json);
            }

            // Computation needs at least 200 candles, so a historyLimit of 50 becomes 200 and 1500
            // becomes 1000. A startLevel below 1 becomes 1.
            var boundedHistoryLimit = Math.Clamp(historyLimit, 200, 1000);
            var boundedStartLevel = Math.Max(1, startLevel);
            var chartExchangeName = chartExchange.Trim();

            // Created per call like in the RSI tool and disposed in the finally block, even on the
            // empty_response return.
            var chartService = await _exchangeChartServiceFactory.CreateAsync(currencyPair, chartExchangeName, cancellationToken).ConfigureAwait(false);

            try
            {
                var initialKlines = await chartService.GetKlinesAsync(DateTimeOffset.UtcNow, boundedHistoryLimit).ConfigureAwait(false);

                if (initialKlines == null || initialKlines.Count == 0)
                {
                    return EncodeError("empty_response");
                }
                
                // The candles are copied in the same order into the VolumedOHLC array that the
                // level computation takes.
                var ohlcvs = new VolumedOHLC[initialKlines.Count];
                for (int i = 0; i < initialKlines.Count; i++){
                    ohlcvs[i] = new VolumedOHLC(initialKlines[i]);
                }

                // The cancellation token is passed on so a long computation can stop when the
                // request is cancelled.
                var analyzedLevels = _brainService.Compute(ohlcvs, boundedStartLevel, cancellationToken);

                // Like the stored-snapshot path, this call passes the strengthDirectionOnly
                // value. It also adds the chart exchange and candle count so the response shows
                // where the levels came from.
                var dto = CreateAutoLevelsSnapshotDto(
                    currencyPair, 
                    commonExchangeType, 
                    marketTypeVal, 
                    analyzedLevels, 
                    normalizedSide, 
                    strengthDirectionOnly, 
                    strengthMin, 
                    strengthMax, 
                    boundedMaxReturnedLevels, 
                    chartExchangeName,
                    initialKlines.Count);
                           
                // Serialized with the same shared Json options as the other responses in this
                // file.
                return JsonSerializer.Serialize(dto, Json);                
                
            }finally{
                await chartService.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
