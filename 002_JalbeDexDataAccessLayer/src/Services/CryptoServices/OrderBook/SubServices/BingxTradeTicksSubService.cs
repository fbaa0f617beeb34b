/*
 * Streams and fetches BingX trade ticks for spot and perpetual futures pairs, turning each
 * exchange trade into a GenericTradeResponse with a Unix-millisecond timestamp, maker flag, price
 * and multiplier-adjusted quantity. Live socket updates go straight to the caller's callback. REST
 * history is filtered through per-market sets of trade IDs already returned, guarded by one
 * semaphore that Clear also takes before emptying those sets.
 */
using BingX.Net.Interfaces.Clients;
using BingX.Net.Objects.Models;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices
{
    public class BingxTradeTicksSubService : ExchangeTradeTicksSubService
    {
        readonly IBingXRestClient bingxRestClient;
        readonly IBingXSocketClient bingxSocketClient;
        readonly ILogger<ExchangeTradeTicksService> log;
        /// <summary>
        /// Holds the IDs of trades already returned from history, with string IDs for spot and long
        /// IDs for futures. HashSet.Add returns false for a repeat, which drops that trade on later
        /// polls.
        /// </summary>
        readonly HashSet<string> processedSpotTradeIds = new HashSet<string>();
        readonly HashSet<long> processedFuturesTradeIds = new HashSet<long>();
        /// <summary>
        /// An initial count of 1 makes this a mutex, shared by history fetches and Clear, so the ID
        /// sets are never changed by two of them at once.
        /// </summary>
        readonly SemaphoreSlim tradeLock = new SemaphoreSlim(1);

        bool isActive = true;

        public BingxTradeTicksSubService(IBingXRestClient restClient, IBingXSocketClient socketClient, ILogger<ExchangeTradeTicksService> logger) : base(restClient, socketClient)
        {
            bingxRestClient = restClient;
            bingxSocketClient = socketClient;
            log = logger;
        }

        public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
        {
            // These local adapters unwrap the DataEvent payload so the update handlers receive the
            // callback and pair captured here.
            void updates(DataEvent<BingXTradeUpdate> b) => updateTrades(b.Data, refreshTradeTicks, currencyPair);
            void updatesF(DataEvent<BingXFuturesTradeUpdate[]> b) => updateFuturesTrades(b.Data, refreshTradeTicks, currencyPair);

            // The market type picks the socket API, and any other market type throws before
            // anything is subscribed.
            var result = currencyPair.MarketType switch
            {
                MarketType.Spot => await bingxSocketClient.SpotApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, updates, token).ConfigureAwait(false),
                MarketType.Futures => await bingxSocketClient.PerpetualFuturesApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, updatesF, token).ConfigureAwait(false),
                _ => throw new NotImplementedException("Not implemented."),
            };

            if (!result.Success)
                throw new Exception($"Failed to subscribe: {result.Error}");

            // Runs only after a successful subscribe, passing the subscription data, pair, token
            // and logger on to SupreviseSubscription.
            await SupreviseSubscription(result.Data, currencyPair, token, log);
        }

        public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? startTime, bool useAggTrades, CancellationToken cancellationToken)
        {
            List<GenericTradeResponse> result = null;
            switch (currencyPair.MarketType)
            {
                case MarketType.Spot:
                    // Requests up to 500 recent trades. A failed call returns null rather than
                    // throwing, so callers must handle null as well as an empty list.
                    var spotTrades = await bingxRestClient.SpotApi.ExchangeData.GetTradeHistoryAsync(currencyPair.Symbol, 500, null, cancellationToken);
                    if (!spotTrades.Success)
                        return null;
                    try
                    {
                        await tradeLock.WaitAsync();
                        // The Add inside Where keeps only unseen IDs. For example, a first poll of
                        // IDs 1–500 yields 500 trades, and a next poll overlapping 300 of them
                        // yields the 200 new ones.
                        result = [.. spotTrades.Data.Where(b => processedSpotTradeIds.Add(b.Id)).Select(b => new GenericTradeResponse(new DateTimeOffset(b.Timestamp).ToUnixTimeMilliseconds(), b.BuyerIsMaker, b.Price, b.Quantity.GetQuantityWithMultiplier(currencyPair)))];
                    }
                    finally { tradeLock.Release(); }
                    break;
                case MarketType.Futures:
                    // Here the limit of 500 is the third argument, and trades are deduplicated by
                    // their numeric TradeId.
                    var futuresTrades = await bingxRestClient.PerpetualFuturesApi.ExchangeData.GetTradeHistoryAsync(currencyPair.Symbol, null, 500, cancellationToken);
                    if (!futuresTrades.Success)
                        return null;
                    try
                    {
                        await tradeLock.WaitAsync();
                        result = [.. futuresTrades.Data.Where(b => processedFuturesTradeIds.Add(b.TradeId)).Select(b => new GenericTradeResponse(new DateTimeOffset(b.Timestamp).ToUnixTimeMilliseconds(), b.BuyerIsMaker, b.Price, b.Quantity.GetQuantityWithMultiplier(currencyPair)))];
                    }
                    finally { tradeLock.Release(); }
                    break;
                default:
                    throw new NotImplementedException("Not implemented.");
            }

            return result;
        }

        /// <summary>
        /// Clear uses the blocking Wait because it is synchronous. After it, the next history fetch
        /// treats every returned trade as new.
        /// </summary>
        public override void Clear()
        {
            try
            {
                tradeLock.Wait();
                processedSpotTradeIds.Clear();
                processedFuturesTradeIds.Clear();
                isActive = false;
            }
            finally { tradeLock.Release(); }
        }

        void updateTrades(BingXTradeUpdate update, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
        {
            // The spot socket sends one trade per event, wrapped here in a one-element list
            // because the callback takes a list.
            var result = new GenericTradeResponse(new DateTimeOffset(update.TradeTime).ToUnixTimeMilliseconds(), update.BuyerIsMaker, update.Price, update.Quantity.GetQuantityWithMultiplier(currencyPair));
            refreshTradeTicks([result]);
        }

        void updateFuturesTrades(BingXFuturesTradeUpdate[] updates, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
        {
            // Futures events carry an array, and each element is converted the same way. Live
            // updates skip the ID sets, so a trade seen live can come back again from history.
            var result = updates.Select(b => new GenericTradeResponse(new DateTimeOffset(b.TradeTime).ToUnixTimeMilliseconds(), b.BuyerIsMaker, b.Price, b.Quantity.GetQuantityWithMultiplier(currencyPair))).ToList();
            refreshTradeTicks(result);
        }
    }
}
