/*
 * Streams and fetches BitMart trade ticks for spot and USD futures markets, turning each exchange
 * trade into a GenericTradeResponse made of a millisecond Unix time, a boolean flag, the price,
 * and a quantity scaled by ExchangeUtils for the pair. BeginUpdatingTradeTicksAsync subscribes
 * over the socket client and passes each pushed batch through the matching UpdateTradeTicks
 * overload to the caller's callback. GetAggregatedTradeHistoryAsync pulls the latest 50 trades
 * over REST, and for futures only it drops trades whose timestamp was already returned, tracking
 * them in a set shared under a semaphore. Clear empties that set.
 */
using BitMart.Net.Enums;
using BitMart.Net.Interfaces.Clients;
using BitMart.Net.Objects.Models;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class BitmartTradeTicksSubService(IBitMartRestClient restClient,
  IBitMartSocketClient socketClient,
  ILogger<ExchangeTradeTicksService> logger) :
  ExchangeTradeTicksSubService(restClient, socketClient) {
  private readonly IBitMartRestClient _restClient = restClient;
  private readonly IBitMartSocketClient _socketClient = socketClient;
  private readonly ILogger<ExchangeTradeTicksService> _logger = logger;
  /// <summary>
  /// Millisecond timestamps of futures trades already returned by GetAggregatedTradeHistoryAsync;
  /// it only grows until Clear is called.
  /// </summary>
  private readonly HashSet<long> _recentTradeTimestamps = [];
  /// <summary>
  /// Initial count of 1 makes this a mutex that the async fetch can await and Clear can block on.
  /// </summary>
  private readonly SemaphoreSlim _cacheLock = new(1);

  public override async Task BeginUpdatingTradeTicksAsync(
    CurrencyPair currencyPair,
    Action<List<GenericTradeResponse>> refreshTradeTicks,
    CancellationToken token) {
    // The market type picks which socket API to use; any type other than Spot or Futures throws
    // NotImplementedException.
    switch (currencyPair.MarketType) {
      case ApplicationCore.Primitives.Enums.Trade.MarketType.Spot: {
        var subscriptionResult = await _socketClient.SpotApi
          .SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data => UpdateTradeTicks(data.Data, refreshTradeTicks, currencyPair), token)
          .ConfigureAwait(false);
        // A failed subscription throws with the client's error text, so the caller never waits on
        // a subscription that does not exist.
        if (!subscriptionResult.Success) {
          throw new Exception($"Failed to subscribe to trade ticks: {subscriptionResult.Error}");
        }

        // The task returned to the caller completes only after SupreviseSubscription returns for
        // this subscription and token.
        await SupreviseSubscription(subscriptionResult.Data,
            currencyPair,
            token,
            _logger)
          .ConfigureAwait(false);
        break;
      }
      case ApplicationCore.Primitives.Enums.Trade.MarketType.Futures: {
        var subscriptionResult = await _socketClient.UsdFuturesApi
          .SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data => UpdateTradeTicks(data.Data, refreshTradeTicks, currencyPair), token)
          .ConfigureAwait(false);
        if (!subscriptionResult.Success) {
          throw new Exception($"Failed to subscribe to trade ticks: {subscriptionResult.Error}");
        }

        await SupreviseSubscription(subscriptionResult.Data,
            currencyPair,
            token,
            _logger)
          .ConfigureAwait(false);
        break;
      }
      default:
        throw new NotImplementedException($"Market type {currencyPair.MarketType} is not supported for Bitmart trade ticks.");
    }
  }

  public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair,
    DateTime? startTime = null,
    bool useAggTrades = false,
    CancellationToken cancellationToken = default) {
    switch (currencyPair.MarketType) {
      case ApplicationCore.Primitives.Enums.Trade.MarketType.Spot: {
        var currentHistory = await _restClient.SpotApi.ExchangeData
          .GetTradesAsync(currencyPair.Symbol,
            50,
            cancellationToken)
          .ConfigureAwait(false);

        // A failed call or missing data returns null rather than an empty list, so callers can
        // tell an error from a quiet market.
        if (!currentHistory.Success || currentHistory.Data is null) {
          return null;
        }

        // Spot history is not deduplicated, and the flag is true when the trade side is Sell.
        return currentHistory.Data
          .Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
            x.Side == OrderSide.Sell,
            x.Price,
            ExchangeUtils.GetQuantityWithMultiplier(x.Quantity, currencyPair)))
          .ToList();
      }
      case ApplicationCore.Primitives.Enums.Trade.MarketType.Futures: {
        var currentHistory = await _restClient.UsdFuturesApi.ExchangeData
          .GetRecentTradesAsync(currencyPair.Symbol,
            50,
            cancellationToken)
          .ConfigureAwait(false);

        if (!currentHistory.Success || currentHistory.Data is null) {
          return null;
        }

        // The token is honoured while waiting; if it is cancelled, the wait throws before the try
        // block, so no unheld lock is released.
        await _cacheLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try {
          // Timestamps are checked per batch, so several trades in one millisecond of a new batch
          // are all kept; the set is read and updated while the lock is held.
          var newTimestamps = currentHistory.Data
            .Select(t => new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds())
            .Where(ms => !_recentTradeTimestamps.Contains(ms))
            .ToHashSet();
          // Example: the set holds {1000} and the batch has trades at 1000, 1001 and 1001.
          // newTimestamps becomes {1001}, both trades at 1001 are returned, the trade at 1000 is
          // dropped, and the set becomes {1000, 1001}.
          _recentTradeTimestamps.UnionWith(newTimestamps);
          // For futures, the flag comes from IsBuyerMaker, not from a trade side.
          return currentHistory.Data
            .Where(t => newTimestamps.Contains(new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds()))
            .Select(t => new GenericTradeResponse(new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
              t.IsBuyerMaker,
              t.Price,
              ExchangeUtils.GetQuantityWithMultiplier(t.Quantity, currencyPair)))
            .ToList();
        } finally {
          _cacheLock.Release();
        }
      }
      default:
        throw new NotImplementedException($"Market type {currencyPair.MarketType} is not supported for Bitmart trade ticks.");
    }
  }

  /// <summary>
  /// This waits synchronously, so a call blocks its thread until an in-progress futures fetch
  /// releases the lock.
  /// </summary>
  public override void Clear() {
    try {
      _cacheLock.Wait();
      _recentTradeTimestamps.Clear();
    } finally {
      _cacheLock.Release();
    }
  }

  /// <summary>
  /// C# picks this overload when the spot subscription delivers BitMartTradeUpdate arrays. The flag
  /// is true for Sell.
  /// </summary>
  private static void UpdateTradeTicks(BitMartTradeUpdate[] data,
    Action<List<GenericTradeResponse>> refreshTradeTicks,
    CurrencyPair currencyPair) {

    var trades = data.Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
      x.Side == OrderSide.Sell,
      x.Price,
      ExchangeUtils.GetQuantityWithMultiplier(x.Quantity, currencyPair))).ToList();

    refreshTradeTicks(trades);
  }

  /// <summary>
  /// C# picks this overload for futures updates. Here the flag comes from BuyerIsMaker, so its
  /// meaning differs from the spot overload.
  /// </summary>
  private static void UpdateTradeTicks(BitMartFuturesTradeUpdate[] data,
    Action<List<GenericTradeResponse>> refreshTradeTicks,
    CurrencyPair currencyPair) {

    var trades = data.Select(x => new GenericTradeResponse(new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
      x.BuyerIsMaker,
      x.Price,
      ExchangeUtils.GetQuantityWithMultiplier(x.Quantity, currencyPair))).ToList();

    refreshTradeTicks(trades);
  }
}
