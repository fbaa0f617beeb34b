using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using Upbit.Net.Clients;
using Upbit.Net.Interfaces.Clients;
using Upbit.Net.Objects.Models;
using CA = JalbeDex.ApplicationCore.Primitives.Annotations.AnnotationAttributes;



namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices
{
    /// <summary>
    /// Represents a service for retrieving and managing trade tick data from the Upbit exchange.
    /// </summary>
    /// <remarks>The UpbitTradeTicksSubService provides methods for obtaining aggregated trade history  and
    /// subscribing to real-time trade tick updates for specified currency pairs.  It interacts with
    /// the Upbit exchange's REST and WebSocket APIs to facilitate these operations. <para> This service is designed to
    /// handle both historical data retrieval and real-time streaming, ensuring that duplicate trades are
    /// filtered out. It also supports logging for debugging and monitoring purposes. </para> <para> Thread safety is
    /// maintained for concurrent access to shared data structures, making this service suitable for use in
    /// multi-threaded environments. </para></remarks>
    [CA.Exchange(Name = CA.ExchangeNames.Upbit)]
    public class UpbitTradeTicksSubService : ExchangeTradeTicksSubService
    {
        private readonly IUpbitRestClient _upbitRestClient;
        private readonly IUpbitSocketClient _upbitSocketClient;
        private readonly ILogger<ExchangeTradeTicksService> _logger;
        /// <summary>
        /// This holds ids from both the history call and the live stream, so the two never deliver
        /// the same trade twice. It only grows until Clear runs.
        /// </summary>
        private readonly HashSet<long> _processedTradeUids = [];
        private readonly SemaphoreSlim _syncLock = new(1);
        private bool _isStreamActive = true;

        public UpbitTradeTicksSubService(
            IUpbitRestClient restClient,
            IUpbitSocketClient socketClient,
            ILogger<ExchangeTradeTicksService> logger) : base(restClient, socketClient)
        {
            _upbitRestClient = restClient;
            _upbitSocketClient = socketClient;
            _logger = logger;
        }

        public override async Task BeginUpdatingTradeTicksAsync(
            CurrencyPair currencyPair,
            Action<List<GenericTradeResponse>> refreshTradeTicks,
            CancellationToken token)
        {
            // The market type is checked before subscribing, so no socket subscription is opened
            // for a non-spot pair.
            if (currencyPair.MarketType != ApplicationCore.Primitives.Enums.Trade.MarketType.Spot)
            {
                throw new NotImplementedException(
                    $"Upbit does not provide a futures/perpetual trade stream. Requested market type: {currencyPair.MarketType}. " +
                    $"If used in production, update trade-dedupe, order-processing and trading-safety-guard paths.");
            }
            var subscribeResult = await _upbitSocketClient.SpotApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data =>
            {
                ProcessTradeUpdate(data.Data, refreshTradeTicks, currencyPair);
            }, token).ConfigureAwait(false);

            if (!subscribeResult.Success)
                throw new Exception($"Failed to begin Upbit trade updates: {subscribeResult.Error}");

            // This await lasts for the whole supervised life of the subscription, not just the
            // subscribe call.
            await this.SupreviseSubscription(subscribeResult.Data, currencyPair, token, _logger);
        }

        public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(
            CurrencyPair currencyPair,
            DateTime? startTime,
            bool useAggTrades,
            CancellationToken cancellationToken)
        {
            var response = currencyPair.MarketType switch
            {
                ApplicationCore.Primitives.Enums.Trade.MarketType.Spot => await _upbitRestClient.SpotApi.ExchangeData
                    .GetTradeHistoryAsync(currencyPair.Symbol, limit: 500,
                        ct: cancellationToken),
                _ => throw new NotImplementedException(
                    $"Upbit does not provide a futures/perpetual trade history API. Requested market type: {currencyPair.MarketType}. " +
                    $"If used in production, update trade-dedupe and trade-history paths."),
            };

            // On failure this returns null, not an empty list, and records no ids, so a later call
            // can still return those trades.
            if (!response.Success)
                return null;

            await _syncLock.WaitAsync();
            try
            {
                // The Add inside Where both filters out and records each id, so a trade already
                // seen, here or from the live stream, is never returned twice. The collection
                // expression runs the query to completion before the finally releases the lock, so
                // every Add happens while the lock is held.
                return [.. response.Data
                    .Where(t => _processedTradeUids.Add(t.SequentialId))
                    .Select(t => new GenericTradeResponse(
                        new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                        t.OrderSide == Upbit.Net.Enums.OrderSide.Sell,
                        t.Price,
                        t.Quantity.GetQuantityWithMultiplier(currencyPair)))];
            }
            finally
            {
                _syncLock.Release();
            }
        }

        public override void Clear()
        {
            // This waits synchronously, so calling it from a thread that already holds the lock
            // blocks forever.
            _syncLock.Wait();
            try
            {
                _processedTradeUids.Clear();
                _isStreamActive = false;
            }
            finally
            {
                _syncLock.Release();
            }
        }

        private void ProcessTradeUpdate(
            UpbitTradeUpdate update,
            Action<List<GenericTradeResponse>> callback,
            CurrencyPair pair)
        {
            // The lock is held while the callback runs. SemaphoreSlim is not reentrant, so a
            // callback that calls Clear or GetAggregatedTradeHistoryAsync would block forever.
            _syncLock.Wait();
            try
            {
                // Upbit 는 uid 대신 단조 증가하는 sequential_id(SequentialId)를 제공한다.
                if (!_processedTradeUids.Add(update.SequentialId))
                    return;

                var tradeResponse = new GenericTradeResponse(
                    new DateTimeOffset(update.Timestamp).ToUnixTimeMilliseconds(),
                    update.OrderSide == Upbit.Net.Enums.OrderSide.Sell,
                    update.Price,
                    update.Quantity.GetQuantityWithMultiplier(pair));

                // A single trade is wrapped in a one-item list to match the batch shape of the
                // history call.
                callback([tradeResponse]);
            }
            finally
            {
                _syncLock.Release();
            }
        }
    }
}
