/*
 * Connects the trading layer to the Lighter venue. On initialization it reads the active API key
 * and splits its "account:key" text. It then builds a signer and a client, loads the account
 * snapshot and open orders into the shared Positions, Assets and Orders stores, and subscribes to
 * account pushes. Each push reruns that reload on a background task behind a one-slot semaphore,
 * so reloads never overlap. Trade actions convert quantities and prices into scaled integers, sign
 * a transaction with a time-based nonce and send it, reporting send failures as notifications
 * rather than exceptions.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.Native;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.LighterSub;

/// <summary>
/// Every constructor parameter is forwarded to TradeSubServiceBase; availability is also kept in a
/// field because the client is built with it during initialization.
/// </summary>
public class LighterTradeSubService(
   LighterSubscriptionManager subscriptionManager,
   ExchangeAvailabilityService availability,
   TradingInformationContainer tradingInformationContainer,
   ECC ecc,
   ExchangeInfoService exchangeInfoService,
   SpotPositionsService spotPositionsService,
   PriceUpdater priceUpdater,
   ExchangeWarmUpService exchangeWarmUpService,
   ConnectionsConfigurationService connectionsConfigurationService,
   TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
   IHandlingNotificationManager notificationManager,
   ILogger<LighterTradeSubService> logger)
   : TradeSubServiceBase(subscriptionManager, tradingInformationContainer, ecc, exchangeInfoService,
      spotPositionsService, priceUpdater, exchangeWarmUpService, connectionsConfigurationService,
      tradeSubServiceOperationsHelper, notificationManager, logger)
{
   // The same setting as LighterTradingClient reads, so a run can point it at this machine.
   private static readonly string BaseUrl = Environment.GetEnvironmentVariable("JALBEDEX_LIGHTER_REST_URL") ?? "https://mainnet.zklighter.elliot.ai";
   // Expiry the signer takes for an immediate-or-cancel order (none) and for a resting or trigger
   // order (the venue's default lifetime).
   private const long ImmediateOrderExpiry = 0;
   private const long DefaultOrderExpiry = -1;
   private readonly ExchangeAvailabilityService _availability = availability;
   /// <summary>
   /// One slot only, so a reload started by one account push waits for the previous one instead of
   /// clearing and refilling the stores at the same time.
   /// </summary>
   private readonly SemaphoreSlim _accountReloadLock = new(1, 1);

   /// <summary>
   /// These stay null until InitializeService succeeds and are reset to null by Dispose;
   /// EnsureClient and SendTxAsync check them to tell whether the service is usable.
   /// </summary>
   private LighterTransactionSigner _signer;
   private LighterTradingClient _client;
   private IDisposable _accountSubscription;
   /// <summary>
   /// Both indexes are written straight from the key text by TryParseAccountAndKeyIndex, e.g.
   /// "12:3" gives account 12 and key index 3.
   /// </summary>
   private long _accountIndex;
   private byte _apiKeyIndex;

   protected override CommonExchangeType ExchangeType => CommonExchangeType.Lighter;

   protected override ExchangeEnvironment? SpecialEnvironment => null;

   #region InitializeService

   protected override async Task InitializeService(CancellationToken ct)
   {
      await CleanAsync();

      var keyModel = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
      // With no active key nothing is built and no subscription starts, so later trade actions
      // throw from EnsureClient.
      if (keyModel is null)
         return;

      // A malformed key both shows a notification and throws; the fields may already hold a partly
      // parsed value at that point.
      if (!TryParseAccountAndKeyIndex(keyModel.Key, out _accountIndex, out _apiKeyIndex))
      {
         NotificationManager.ShowNotification(S.LighterServiceTitle, S.LighterInvalidCredentialsFormat,
            NotificationType.Error);
         throw new InvalidOperationException(S.LighterServiceInvalidCredentialsFormat);
      }

      _signer = new LighterTransactionSigner(BaseUrl, keyModel.Secret,
         _accountIndex, _apiKeyIndex, 304);
      _client = new LighterTradingClient(_signer, Logger, _availability, ECC);

      // The snapshot is loaded before subscribing and before the subscription manager starts, so
      // the stores are full before the first push can trigger a reload.
      await WarmUpAccountExchange(ct);
      _accountSubscription = _client.SubscribeAccountAll(HandleAccountAll);
      await SubscriptionManager.StartSubscriptionsAsync(keyModel.Environment);
   }

   private async Task WarmUpAccountExchange(CancellationToken ct)
   {
      if (_client is null)
         return;

      // Account first, then open orders; each step clears and rebuilds its stores, so this runs
      // the same way at startup and on every push.
      var account = await _client.GetAccountAsync(ct);
      ApplyAccount(account);

      var activeOrders = await _client.GetActiveOrdersAsync(null, ct);
      ApplyActiveOrders(activeOrders);
   }

   private void ApplyAccount(LighterAccountSnapshot account)
   {
      var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(ExchangeType);

      // Clearing before refilling means a position missing from the snapshot also disappears
      // locally.
      Positions.Clear(ExchangeType);
      foreach (var p in account.Positions)
      {
         // Positions whose market has no matching pair, or whose quantity is exactly zero, are
         // dropped.
         var currencyPair = FindCurrencyPair(currencyPairs, p.MarketIndex);
         if (currencyPair is null)
            continue;

         if (p.Quantity == 0)
            continue;

         var roundedQuantity = p.Quantity.TryFloorToPrecision(currencyPair.LotQuantityPrecision);
         // The side comes from the sign of the raw quantity, e.g. 2.5 gives Long and -2.5 gives
         // Short.
         var positionSide = p.Quantity >= 0 ? CommonPositionSide.Long : CommonPositionSide.Short;

         // A leverage of 0 or less is stored as 1, and the margin type follows the snapshot's
         // isolated flag.
         var position = new Position(currencyPair, roundedQuantity,
            Math.Round(p.AvgEntryPrice, currencyPair.PricePrecision), p.LiquidationPrice, p.UnrealizedPnl,
            p.IsIsolated ? CommonMarginType.Isolated : CommonMarginType.Cross, Math.Max(1, p.Leverage),
            positionSide, 0m, null, 0m, 0m, null);
         Positions.AddItem(position);

         // Price updates begin for each held pair; the returned task is not awaited.
         PriceUpdater.BeginUpdatingAsync(currencyPair);
      }

      Assets.Clear(ExchangeType);
      foreach (var a in account.Assets)
      {
         // An asset without a symbol is named by its index, e.g. index 3 becomes "#3"; symbols are
         // upper-cased, so "usdc" and "USDC" map to one key, and all assets go under the Futures
         // account type.
         var assetName = string.IsNullOrEmpty(a.Symbol)
            ? $"#{a.AssetIndex}"
            : a.Symbol.ToUpperInvariant();
         var key = new AssetKey(ExchangeType, CommonAccountType.Futures, assetName);

         Assets.Add(key, new Asset
         {
            ExchangeType = ExchangeType,
            AccountType = CommonAccountType.Futures,
            AssetName = assetName,
            AvailableBalance = a.AvailableBalance,
            UnrealizedPnl = a.UnrealizedPnl,
            WalletBalance = a.WalletBalance
         });
      }
   }

   private void ApplyActiveOrders(IReadOnlyList<LighterActiveOrder> activeOrders)
   {
      var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(ExchangeType);

      // Every loaded order is stored as Created with the Default local state, whatever its filled
      // amount.
      Orders.Clear(ExchangeType);
      foreach (var o in activeOrders)
      {
         var currencyPair = FindCurrencyPair(currencyPairs, o.MarketIndex);
         if (currencyPair is null)
            continue;

         var order = new Order
         {
            CurrencyPair = currencyPair,
            Id = o.OrderIndex.ToString(CultureInfo.InvariantCulture),
            OrderStatus = CommonOrderStatus.Created,
            Side = o.IsAsk ? TradingOperationType.Sell : TradingOperationType.Buy,
            Type = MapOrderType(o.OrderType),
            Price = Math.Round(o.Price, currencyPair.PricePrecision),
            Quantity = o.BaseAmount.TryFloorToPrecision(currencyPair.LotQuantityPrecision),
            ReduceOnly = o.ReduceOnly,
            State = LocalOrderState.Default,
            QuantityFilled = o.FilledBaseAmount.TryFloorToPrecision(currencyPair.LotQuantityPrecision)
         };
         Orders.AddItem(order);
      }
   }
   #endregion

   #region TradeActions

   public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
      TradingOperationType operationType, decimal orderQuantity, decimal orderPrice, decimal marketPrice,
      bool? reduceOnly = null, bool forceMarketOrder = false)
   {
      EnsureClient();

      var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType,
         orderQuantity, orderPrice, marketPrice, forceMarketOrder);
      // A quantity that comes out zero or negative places nothing and raises no error.
      if (quantity <= 0)
         return;

      // The pair's Symbol carries the market index; isAsk is true only for sells.
      var marketIndex = ParseMarketIndex(currencyPair);
      var baseAmount = ToBaseAmount(currencyPair, quantity);
      var isAsk = operationType == TradingOperationType.Sell;

      SignedLighterTx tx;
      if (forceMarketOrder)
      {
         // With no market price the order price is the reference. ClosePosition and
         // ReversePosition pass 0 for both, which makes the reference 0; a sell limit is then 0
         // ticks and a buy limit the largest tick value.
         var reference = marketPrice > 0 ? marketPrice : orderPrice;
         // Worked example: a reference of 100 gives a slippage of 5, so a buy may fill up to 105
         // and a sell down to 95, each converted to ticks at the pair's precision.
         decimal slippage = reference * 0.05m;
         decimal priceLimit = isAsk ? reference - slippage : reference + slippage;
         var priceLimitTicks = reference > 0 || isAsk ? ToPriceTicks(currencyPair, priceLimit) : int.MaxValue;
         // Market orders are immediate-or-cancel with no expiry; a null reduceOnly is sent as
         // false.
         tx = _signer.SignCreateOrder(
            marketIndex, GetNextNonce(), baseAmount,
            priceLimitTicks, isAsk,
            LighterOrderType.Market,
            LighterTimeInForce.ImmediateOrCancel,
            reduceOnly ?? false,
            0,
            ImmediateOrderExpiry);
      }
      else
      {
         // Limit orders rest at the order price itself and stay until the default lifetime ends.
         var priceTicks = ToPriceTicks(currencyPair, orderPrice);
         tx = _signer.SignCreateOrder(
            marketIndex, GetNextNonce(), baseAmount,
            priceTicks, isAsk,
            LighterOrderType.Limit,
            LighterTimeInForce.GoodTillTime,
            reduceOnly ?? false,
            0,
            DefaultOrderExpiry);
      }

      // SendTxAsync reports any failure itself, so this method returns normally even when the send
      // fails.
      await SendTxAsync(tx, currencyPair, S.LighterServicePlacingOrder);
   }

   public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
   {
      EnsureClient();

      var marketIndex = ParseMarketIndex(currencyPair);
      foreach (var o in orders)
      {
         // Orders whose Id is not an integer are skipped. Each cancel is a separate transaction
         // sent one after another, and a failed send does not stop the rest.
         if (!long.TryParse(o.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var orderIndex))
            continue;

         SignedLighterTx tx = _signer.SignCancelOrder(marketIndex, orderIndex);
         await SendTxAsync(tx, currencyPair, S.LighterServiceCancelingOrder);
      }
   }

   /// <summary>
   /// Cancels every stored order for the pair through the list overload.
   /// </summary>
   public override Task CancelOrders(CurrencyPair currencyPair)
      => CancelOrders(currencyPair, Orders.GetItems(currencyPair));

   public override async Task CancelAllOrders()
   {
      EnsureClient();

      // A single transaction with the Immediate mode; the current Unix time in milliseconds goes
      // in as its second argument.
      SignedLighterTx tx = _signer.SignCancelAllOrders(
         LighterCancelAllOrdersTimeInForce.Immediate,
         DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

      // This path calls the client directly, so an error is shown as a notification but not
      // logged.
      try
      {
         await _client.SendTxAsync(tx);
      }
      catch (Exception ex)
      {
         NotificationManager.ShowNotification(S.BinanceServiceErrorTitle, ex.Message, NotificationType.Error);
      }
   }

   public override async Task ClosePosition(CurrencyPair currencyPair)
   {
      // Only the first stored position for the pair is used; with none, nothing happens.
      var position = Positions.GetFirst(currencyPair);
      if (position is null)
         return;

      // The closing order takes the opposite side for the absolute size, e.g. a long of 3 sends a
      // sell of 3.
      var qty = Math.Abs(position.Quantity);
      var operationType = position.RealPositionSide == RealPositionSide.Long
         ? TradingOperationType.Sell
         : TradingOperationType.Buy;

      // Passing 0 for both prices makes PlaceOrder use its zero-reference limits described there.
      await PlaceOrder(currencyPair, TradingUnitType.Lot, operationType, qty, 0,
         0, reduceOnly: true, forceMarketOrder: true);
   }

   public override async Task ReversePosition(CurrencyPair currencyPair)
   {
      var position = Positions.GetFirst(currencyPair);
      if (position is null)
         return;

      // Doubling the size turns the position around: a long of 3 sends a sell of 6, closing 3 and
      // opening a short of 3, which is why reduceOnly is false.
      var totalQty = Math.Abs(position.Quantity) * 2;
      var operationType = position.RealPositionSide == RealPositionSide.Long
         ? TradingOperationType.Sell
         : TradingOperationType.Buy;

      await PlaceOrder(currencyPair, TradingUnitType.Lot, operationType, totalQty, 0,
         0, reduceOnly: false, forceMarketOrder: true);
   }

   public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
   {
      EnsureClient();

      var marketIndex = ParseMarketIndex(currencyPair);
      // Leverage is turned into a fraction where 10_000 stands for leverage 1. Leverage 20 gives
      // 500 and leverage 3 gives 3333 by integer division. Leverage above 10_000 is held at 1, and
      // 0 or less gives 10_000.
      var imf = leverage > 0 ? Math.Max(1, 10_000 / leverage) : 10_000;
      // The margin mode is always sent as Cross, whatever margin type the position currently has.
      SignedLighterTx tx = _signer.SignUpdateLeverage(marketIndex, imf, LighterMarginMode.Cross);
      await SendTxAsync(tx, currencyPair, S.LighterServiceChangingLeverage);
   }

   public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
      decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
   {
      var position = Positions.GetFirst(currencyPair);
      if (position is null)
      {
         NotificationManager.ShowNotification(S.BinanceServiceThereIsNoOpenPosition, string.Empty,
            NotificationType.Warning);
         return;
      }

      // A target past the opposite best quote in the profitable direction is a take-profit. For a
      // long with best ask 100, a target of 110 is a take-profit; a target of 90 below a best bid
      // of 95 is a stop-loss.
      var isTakeProfit = position.RealPositionSide switch
      {
         RealPositionSide.Long => targetPrice > bestAskPrice,
         RealPositionSide.Short => targetPrice < bestBidPrice,
         _ => false
      };

      if (!isTakeProfit)
      {
         var isStopLoss = position.RealPositionSide switch
         {
            RealPositionSide.Long => targetPrice < bestBidPrice,
            RealPositionSide.Short => targetPrice > bestAskPrice,
            _ => false
         };

         // A target between bid and ask, or a position with another side, is neither, and shows
         // the same warning as a missing position.
         if (!isStopLoss)
         {
            NotificationManager.ShowNotification(S.BinanceServiceThereIsNoOpenPosition, string.Empty,
               NotificationType.Warning);
            return;
         }
      }

      EnsureClient();

      var marketIndex = ParseMarketIndex(currencyPair);
      // The order covers the whole absolute position size on the closing side: a sell for a long,
      // a buy for a short.
      var quantity = Math.Abs(position.Quantity);
      var baseAmount = ToBaseAmount(currencyPair, quantity);
      var priceTicks = ToPriceTicks(currencyPair, targetPrice);
      bool isAsk = position.RealPositionSide == RealPositionSide.Long;

      var orderType = isTakeProfit
         ? LighterOrderType.TakeProfit
         : LighterOrderType.StopLoss;

      // The target ticks are used both as the order price and as the trigger price, and the order
      // is reduce-only.
      SignedLighterTx tx = _signer.SignCreateOrder(
         marketIndex, GetNextNonce(),
         baseAmount, priceTicks, isAsk,
         orderType,
         LighterTimeInForce.ImmediateOrCancel,
         true,
         priceTicks,
         DefaultOrderExpiry);

      await SendTxAsync(tx, currencyPair,
         isTakeProfit ? S.LighterServiceSettingTakeProfit : S.LighterServiceSettingStopLoss);
   }

   public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
      TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice,
      bool isLimit, decimal percentRange)
   {
      EnsureClient();

      // The inverse of isLimit is passed as the force-market flag, so a plain stop is sized as a
      // market order.
      var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType,
         orderQuantity, stopPrice, marketPrice, !isLimit);
      if (quantity <= 0)
         return;

      var marketIndex = ParseMarketIndex(currencyPair);
      var baseAmount = ToBaseAmount(currencyPair, quantity);
      var priceTicks = ToPriceTicks(currencyPair, stopPrice);
      bool isAsk = operationType == TradingOperationType.Sell;

      // A plain stop leaves the limit ticks equal to the trigger ticks.
      int priceLimitTicks = priceTicks;
      if (isLimit)
      {
         // percentRange is a percentage of the stop price. Stop 100 with range 2 gives a slippage
         // of 2, so the limit is 102 for a buy and 98 for a sell. Without isLimit, the limit and
         // trigger ticks are equal.
         decimal slippage = stopPrice * percentRange / 100m;
         decimal limit = stopPrice + (operationType == TradingOperationType.Buy ? slippage : -slippage);
         priceLimitTicks = ToPriceTicks(currencyPair, limit);
      }

      var orderType = isLimit
         ? LighterOrderType.StopLossLimit
         : LighterOrderType.StopLoss;

      // Stop orders are not reduce-only and rest until the default lifetime ends; the trigger is
      // the stop price in ticks.
      SignedLighterTx tx = _signer.SignCreateOrder(
         marketIndex, GetNextNonce(),
         baseAmount, priceLimitTicks, isAsk,
         orderType,
         LighterTimeInForce.GoodTillTime,
         false,
         priceTicks,
         DefaultOrderExpiry);

      await SendTxAsync(tx, currencyPair, S.LighterServicePlacingOrder);
   }

   #endregion

   #region Helpers
   /// <summary>
   /// Returns quietly when no client exists. On failure it shows a notification built from the
   /// action label and the pair, logs a warning, and returns normally so callers carry on.
   /// </summary>
   private async Task SendTxAsync(SignedLighterTx tx, CurrencyPair currencyPair, string actionLabel)
   {
      if (_client is null)
         return;
      try
      {
         await _client.SendTxAsync(tx);
      }
      catch (Exception e)
      {
         NotificationManager.ShowNotification(S.LighterServiceErrorPrefix + actionLabel, currencyPair.DisplaySymbol + S.LighterServiceErrorSuffix + e.Message,
            NotificationType.Error);
         Logger.LogWarning(e, S.LighterServiceFailedSendTransaction, actionLabel, currencyPair.DisplaySymbol);
      }
   }

   private void EnsureClient()
   {
      if (_signer is null || _client is null)
         throw new InvalidOperationException(S.LighterServiceNotInitialized);
   }

   /// <summary>
   /// Lighter pairs store the numeric market index as Symbol, so "7" gives 7. Any other text
   /// throws, with both the display symbol and the raw symbol in the message.
   /// </summary>
   private static int ParseMarketIndex(CurrencyPair currencyPair)
   {
      if (int.TryParse(currencyPair.Symbol, NumberStyles.Integer, CultureInfo.InvariantCulture, out var midx))
         return midx;

      throw new InvalidOperationException(S.LighterServiceCannotParseMarketIndex
         + $"{currencyPair.DisplaySymbol}" + S.LighterServiceMarketIndexFieldContains + $"{currencyPair.Symbol}" + S.LighterServiceMarketIndexFieldExamples);
   }

   /// <summary>Converts a coin quantity into Lighter's scaled integer <c>BaseAmount</c> using the pair's lot-quantity precision.</summary>
   private static long ToBaseAmount(CurrencyPair currencyPair, decimal quantity)
   {
      // Worked example: a precision of 3 and a quantity of 1.23456 give 1234.56, which rounds
      // toward zero to 1234. A negative precision is treated as 0.
      decimal scale = (decimal)Math.Pow(10, Math.Max(0, currencyPair.LotQuantityPrecision));
      return (long)Math.Round(quantity * scale, MidpointRounding.ToZero);
   }

   /// <summary>Converts a price into Lighter's scaled integer <c>Price</c>.</summary>
   private static int ToPriceTicks(CurrencyPair currencyPair, decimal price)
   {
      // The quote-quantity precision is used when it is set; otherwise the price precision is
      // used.
      int precision = currencyPair.QuoteQuantityPrecision ?? currencyPair.PricePrecision;
      decimal scale = (decimal)Math.Pow(10, Math.Max(0, precision));
      decimal scaled = price * scale;

      // The value is clamped into 0..int.MaxValue before the cast, so very large prices don't
      // overflow and negative ones become 0. For example, a precision of 2 and a price of 12.345
      // give 1234.
      if (scaled > int.MaxValue)
         scaled = int.MaxValue;
      if (scaled < 0)
         scaled = 0;
      return (int)Math.Round(scaled, MidpointRounding.ToZero);
   }

   /// <summary>
   /// Nonces come from the current Unix time in milliseconds rather than from a stored counter.
   /// </summary>
   private static long GetNextNonce() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

   /// <summary>
   /// A linear search that returns the first Lighter pair whose Symbol equals the market index as
   /// text, or null when none matches.
   /// </summary>
   private static CurrencyPair? FindCurrencyPair(IEnumerable<CurrencyPair> currencyPairs, int marketIndex)
   {
      string marketIndexStr = marketIndex.ToString(CultureInfo.InvariantCulture);
      foreach (var cp in currencyPairs)
      {
         if (cp.ExchangeType != CommonExchangeType.Lighter)
            continue;

         if (cp.Symbol == marketIndexStr)
            return cp;
      }

      return null;
   }

   /// <summary>
   /// Venue order-type codes 0 to 5 map to the common types; any other code falls back to Limit.
   /// </summary>
   private static CommonOrderType MapOrderType(byte orderType) => orderType switch
   {
      0 => CommonOrderType.Limit,
      1 => CommonOrderType.Market,
      2 => CommonOrderType.StopMarket,
      3 => CommonOrderType.StopLimit,
      4 => CommonOrderType.TakeProfitMarket,
      5 => CommonOrderType.TakeProfitLimit,
      _ => CommonOrderType.Limit,
   };

   /// <summary>
   /// Expects exactly two colon-separated parts after trimming and dropping empties. " 12 : 3 "
   /// parses, while "12:3:4" and "12" fail, and a key index above 255 fails the byte parse.
   /// </summary>
   private static bool TryParseAccountAndKeyIndex(string source, out long accountIndex, out byte apiKeyIndex)
   {
      accountIndex = 0;
      apiKeyIndex = 0;
      if (string.IsNullOrWhiteSpace(source))
         return false;

      var parts = source.Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
      if (parts.Length != 2)
         return false;

      if (!long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out accountIndex))
         return false;
      if (!byte.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out apiKeyIndex))
         return false;

      return true;
   }
   #endregion

   #region WebSocket
   /// <summary>
   /// The account subscription is released before the client. Nulling the fields makes later trade
   /// actions throw from EnsureClient.
   /// </summary>
   public override void Dispose()
   {
      _accountSubscription?.Dispose();
      _accountSubscription = null;

      _client?.Dispose();
      _client = null;

      _signer = null;

      base.Dispose();
   }
   /// <summary>
   /// The push payload itself is unused; each push schedules a full reload as a fire-and-forget
   /// task. The semaphore queues overlapping reloads, errors are logged and not rethrown, and the
   /// lock is always released.
   /// </summary>
   private void HandleAccountAll(JsonElement data)
   {
      _ = Task.Run(async () =>
      {
         await _accountReloadLock.WaitAsync();
         try
         {
            await WarmUpAccountExchange(CancellationToken.None);
         }
         catch (Exception ex)
         {
            Logger.LogWarning(ex, S.LighterServiceDidNotClean);
         }
         finally
         {
            _accountReloadLock.Release();
         }
      });
   }
   #endregion
}
