/*
 * Streams and loads recent trades for one exchange's spot and USDT futures markets and turns each
 * trade into a GenericTradeResponse. The live socket callbacks and the REST history calls share
 * two id sets and a phase flag, all guarded by one semaphore. While the flag is set, a trade seen
 * by either source is passed on once. A history load turns the phase on, and Clear empties both
 * sets and turns it off. Market types other than spot and futures throw NotImplementedException in
 * both entry points.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices
{
    /// <summary>
    /// Takes its REST and socket clients through the constructor and also passes both to the base
    /// class.
    /// </summary>
    public class HtxTradeTicksSubService : ExchangeTradeTicksSubService
    {
        private readonly global::HTX.Net.Interfaces.Clients.IHTXRestClient restClient;

        private readonly global::HTX.Net.Interfaces.Clients.IHTXSocketClient socketClient;

        private readonly ILogger<ExchangeTradeTicksService> logger;

        /// <summary>
        /// Holds the numeric ids of futures trades already passed on; spot ids are strings and go
        /// in the separate set below.
        /// </summary>
        private readonly HashSet<long> processedTradeIds = new HashSet<long>();
        private readonly HashSet<string> processedSpotTradeIds = new HashSet<string>();

        /// <summary>
        /// An initial count of one makes this a mutual-exclusion lock over both id sets and the
        /// flag; socket callbacks take it with the blocking Wait and history calls with WaitAsync.
        /// </summary>
        private readonly SemaphoreSlim cacheLock = new SemaphoreSlim(1);

        /// <summary>
        /// While true, trades from both the live feed and the history calls are checked against the
        /// id sets, so a trade that arrives from both sources is passed on only once. After Clear
        /// sets this to false, live trades pass through unchecked and are no longer added to the
        /// sets until the next history load sets it back to true.
        /// </summary>
        private bool isInitialSeconds = true;

        public HtxTradeTicksSubService(global::HTX.Net.Interfaces.Clients.IHTXRestClient restClient, global::HTX.Net.Interfaces.Clients.IHTXSocketClient socketClient, ILogger<ExchangeTradeTicksService> logger) : base(restClient, socketClient)
        {
            this.restClient = restClient;
            this.socketClient = socketClient;
            this.logger = logger;
        }

        /// <summary>
        /// Subscribes to live trades for the pair's market, then awaits SupreviseSubscription, so
        /// the returned task completes only when that call does. Each message is mapped and handed
        /// to refreshTradeTicks while the lock is held, so a callback never overlaps a history
        /// load's filtering or Clear.
        /// </summary>
        public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
        {
            switch (currencyPair.MarketType)
            {
                case ApplicationCore.Primitives.Enums.Trade.MarketType.Spot:
                    var usdtContinuousSubscription = await socketClient.SpotApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data =>
                    {
                        try
                        {
                            cacheLock.Wait();

                            // Example: if history already returned trade id 7, a live message with
                            // ids 7 and 8 yields only 8 while the flag is true. The second
                            // constructor argument is true for sell-side trades, and timestamps
                            // become Unix milliseconds through DateTimeOffset, whose offset
                            // follows the DateTime's Kind.
                            var trades = data.Data.Details
                                            .Where(x => !isInitialSeconds || processedSpotTradeIds.Add(x.Id))
                                            .Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(), x.Side == global::HTX.Net.Enums.OrderSide.Sell, x.Price, x.Quantity))
                                            .ToList();
                            // This runs even when every trade was filtered out, so the callback
                            // must accept an empty list.
                            refreshTradeTicks(trades);
                        }
                        finally
                        {
                            cacheLock.Release();
                        }

                    }, token).ConfigureAwait(false);

                    // A failed subscription is raised as an exception carrying the library's
                    // error, before any supervision starts.
                    if (!usdtContinuousSubscription.Success)
                        throw new Exception("Subscription Error: " + usdtContinuousSubscription.Error);

                    await SupreviseSubscription(usdtContinuousSubscription.Data, currencyPair, token, logger);
                    break;
                case ApplicationCore.Primitives.Enums.Trade.MarketType.Futures:
                    var usdtFuturesSubscription = await socketClient.UsdtFuturesApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data =>
                    {
                        try
                        {
                            cacheLock.Wait();

                            // Uses the same filtering as spot, but checks the numeric futures id
                            // set.
                            var trades = data.Data.Trades
                                    .Where(x => !isInitialSeconds || processedTradeIds.Add(x.Id))
                                    .Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(), x.Side == global::HTX.Net.Enums.OrderSide.Sell, x.Price, x.Quantity))
                                    .ToList();
                            refreshTradeTicks(trades);
                        }
                        finally
                        {
                            cacheLock.Release();
                        }

                    }, token).ConfigureAwait(false);

                    if (!usdtFuturesSubscription.Success)
                        throw new Exception("Subscription Error: " + usdtFuturesSubscription.Error);

                    await SupreviseSubscription(usdtFuturesSubscription.Data, currencyPair, token, logger);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Fetches up to 2000 recent trades over REST; startTime and useAggTrades are not read
        /// here. On a failed call it returns null before taking the lock, so the flag and the id
        /// sets stay unchanged. Otherwise it returns only trades whose ids were not yet recorded.
        /// </summary>
        public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? startTime, bool useAggTrades, CancellationToken cancellationToken)
        {
            switch (currencyPair.MarketType)
            {
                case ApplicationCore.Primitives.Enums.Trade.MarketType.Spot:
                    var spotTradeHistory = await restClient.SpotApi.ExchangeData.GetTradeHistoryAsync(currencyPair.Symbol, 2000, cancellationToken);

                    if (!spotTradeHistory.Success)
                        return null;

                    try
                    {
                        await cacheLock.WaitAsync();
                        // Turns live duplicate filtering back on; the ids added below are the ones
                        // later live messages are checked against.
                        isInitialSeconds = true;

                        // Each history entry holds a group of trades, which are flattened here.
                        // ToList runs inside the try, so the deferred Where, which adds to the id
                        // set, runs while the lock is still held.
                        return spotTradeHistory.Data.SelectMany(x => x.Details)
                                                        .Where(x => processedSpotTradeIds.Add(x.Id))
                                                        .Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(), x.Side == global::HTX.Net.Enums.OrderSide.Sell, x.Price, x.Quantity))
                                                        .ToList();
                    }
                    finally
                    {
                        cacheLock.Release();
                    }
                case ApplicationCore.Primitives.Enums.Trade.MarketType.Futures:
                    // Futures entries are flat and carry Direction rather than Side.
                    var recentTradeHistory = await restClient.UsdtFuturesApi.ExchangeData.GetRecentTradesAsync(currencyPair.Symbol, 2000, cancellationToken);

                    if (!recentTradeHistory.Success)
                        return null;

                    try
                    {
                        await cacheLock.WaitAsync();
                        isInitialSeconds = true;

                        return recentTradeHistory.Data
                                                        .Where(x => processedTradeIds.Add(x.Id))
                                                        .Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(), x.Direction == global::HTX.Net.Enums.OrderSide.Sell, x.Price, x.Quantity))
                                                        .ToList();
                    }
                    finally
                    {
                        cacheLock.Release();
                    }
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Blocks on the lock synchronously, so it waits for any callback or history filtering
        /// already in progress to finish.
        /// </summary>
        public override void Clear()
        {
            try
            {
                cacheLock.Wait();

                processedTradeIds.Clear();
                processedSpotTradeIds.Clear();
                // Ends the initial phase until the next history load, which sets it back to true
                // and so turns live duplicate filtering on again.
                isInitialSeconds = false;
            }
            finally
            {
                cacheLock.Release();
            }
        }
    }
}
