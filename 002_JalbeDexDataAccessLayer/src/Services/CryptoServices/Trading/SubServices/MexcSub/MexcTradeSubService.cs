/*
 * Keeps a local copy of one MEXC account in step with the exchange and sends spot and futures
 * trading requests for it. InitializeService rebuilds the REST and socket clients from the active
 * API key, loads balances, open orders, positions, trigger plans and TP/SL orders into the shared
 * Assets, Orders and Positions collections, and starts socket subscriptions. The public trading
 * methods branch on market type, floor prices to the tick size, convert futures quantities into
 * whole contracts, and then either record each exchange response in the collections through
 * TradeSubServiceOperationsHelper or show its error. Futures order placement first makes sure the
 * pair's leverage is known. Every TP/SL change passes through one locked method that edits, places
 * or cancels the position's TP/SL order.
 */
using CryptoExchange.Net.Objects;
using Mexc.Net.Enums;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects.Models;
using Mexc.Net.Objects.Models.Futures;
using Mexc.Net.Objects.Models.Spot;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.MexcMap;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.MexcSub;

/// <summary>
/// The primary constructor only forwards its dependencies to TradeSubServiceBase. Assets, Orders,
/// Positions, ExchangeInfoService, NotificationManager and InitializeTask used below all come from
/// that base.
/// </summary>
public class MexcTradeSubService(
    MexcSubscriptionManager mexcSubscriptionManager,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc,
    ExchangeInfoService exchangeInfoService,
    SpotPositionsService spotPositionsService,
    PriceUpdater priceUpdater,
    ExchangeWarmUpService exchangeWarmUpService,
    ConnectionsConfigurationService connectionsConfigurationService,
    TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
    IHandlingNotificationManager notificationManager,
    ILogger<MexcTradeSubService> logger)
    : TradeSubServiceBase(mexcSubscriptionManager,
        tradingInformationContainer,
        ecc,
        exchangeInfoService, spotPositionsService, priceUpdater, exchangeWarmUpService,
        connectionsConfigurationService,
        tradeSubServiceOperationsHelper,
        notificationManager,
        logger)
{
    protected override CommonExchangeType ExchangeType => CommonExchangeType.Mexc;
    protected override ExchangeEnvironment SpecialEnvironment => _environment;
    /// <summary>
    /// SpecialEnvironment returns this field. No shown code assigns it, so it keeps its default
    /// value.
    /// </summary>
    private readonly ExchangeEnvironment _environment;

    /// <summary>
    /// Both clients start as null and are assigned only in InitializeService, and only when an
    /// active API key exists. Any trading call made before that, or without a key, works on the
    /// null clients.
    /// </summary>
    private IMexcRestClient _client = null!;
    private IMexcSocketClient _socketClient = null!;
    /// <summary>
    /// Holds the symbols whose leverage has already been read from or set on the exchange. Matching
    /// ignores case. EnsureLeverageConfiguredAsync checks this set so that the exchange lookup runs
    /// once per symbol. InitializeService clears it so that a new key or environment starts fresh.
    /// </summary>
    private readonly HashSet<string> _leverageConfiguredSymbols = 
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Lets only one caller at a time run the first leverage lookup for a symbol.
    /// RefreshLeverageAsync does not take this gate, so calling it from inside
    /// EnsureLeverageConfiguredAsync cannot deadlock.
    /// </summary>
    private readonly SemaphoreSlim _leverageConfigGate = new(1, 1);

    /// <summary>
    /// Serializes UpdatePositionTpSlAsync. Each call reads the cached TP/SL orders and then writes
    /// to the exchange, and without this gate two concurrent updates could both see the same old
    /// prices.
    /// </summary>
    private readonly PFLock _gate = new(1, 1);

    /// <summary>
    /// State is cleaned and the leverage cache is cleared before the API key is checked. With no
    /// active key the service therefore ends empty, not holding data from an earlier key.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct)
    {
        await CleanAsync();

        _leverageConfiguredSymbols.Clear();
        
        var activeApiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
        if (activeApiKey is null) return;

        (_client, _socketClient) = ECC.Mexc(ExchangeClientVariant.ApiKey, activeApiKey.Environment);

        // Switching the futures account to one-way mode runs in the background and is not awaited,
        // and any failure is swallowed. The trailing-stop request later sends PositionMode.OneWay
        // to match it.
        _ = Task.Run(async () =>
        {
            try
            {
                await _client.FuturesApi.Account.SetPositionModeAsync(PositionMode.OneWay, ct);
            }
            catch
            {
            }
        }, ct);
        
        // All population tasks start here at once, so they run concurrently while subscriptions
        // start. The spot loaders are not wrapped and throw on a failed response, so their failure
        // fails the whole initialization. The futures loaders return quietly on failure and are
        // each limited to the default 20 seconds.
        var tasks = new[]
        {
            PopulateSpotAssets(),
            PopulateSpotOrders(),
            WithTimeout(PopulateFuturesAssets, "PopulateFuturesAssets"),
            WithTimeout(PopulatePositions, "PopulatePositions"),
            WithTimeout(PopulateFutureOrders, "PopulateFutureOrders"),
            WithTimeout(PopulateTriggerPlanOrders, "PopulateTriggerPlanOrders"),
            WithTimeout(PopulateTpSlOrders, "PopulateTpSlOrders")
        };

        // Subscriptions start after the REST snapshots have been requested but before they are
        // awaited. Live updates can therefore begin arriving while the snapshots are still
        // loading.
        await SubscriptionManager.StartSubscriptionsAsync(activeApiKey.Environment);
        
        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Waits up to timeoutInSeconds for the task. On timeout it logs and returns normally, leaving
    /// the task running unobserved. An exception from a task that finishes in time is logged and
    /// rethrown.
    /// </summary>
    private async Task WithTimeout(Func<Task> task, string taskName, int timeoutInSeconds = 20)
    {
        try
        {
            // The token cancels after the timeout. That makes the infinite Task.Delay complete as
            // cancelled, which is what lets WhenAny return before the real task does.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutInSeconds));

            var runningTask = task();
            var completedTask = await Task.WhenAny(runningTask, Task.Delay(Timeout.Infinite, cts.Token));
                
            // Comparing by reference tells which task finished first. If the delay won, the
            // timeout branch is taken. Otherwise the running task is awaited so that its
            // exception, if any, is raised here.
            if (completedTask != runningTask)
            {
                Logger.LogWarning("{exchange} {task} timed out after {seconds}s", ExchangeType, taskName, timeoutInSeconds);
                return;
            }

            await runningTask;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "{exchange} {task} failed, continuing initialization", ExchangeType, taskName);
            throw;
        }
    }

    private async Task PopulateSpotAssets()
    {
        // A failed account request throws through ExchangeException. This fails InitializeService,
        // unlike the futures loaders.
        var restAccountInfo = await _client.SpotApi.Account.GetAccountInfoAsync();
        ExchangeException.ThrowIfNotSuccess(restAccountInfo);

        // USDT and BTC are always kept, even at zero balance. Any other asset is kept only if its
        // total or its available amount is non-zero. ToDictionary throws if two balances produce
        // the same AssetKey. Spot assets carry no unrealized PnL, so it is set to zero.
        foreach (var balance in restAccountInfo.Data.Balances
                     .Where(static x => Str.Equals(x.Asset, Lng.USDT)
                                        || Str.Equals(x.Asset, Lng.BTC)
                                        || x.Total != 0
                                        || x.Available != 0)
                     .ToDictionary(asset => new AssetKey(
                             ExchangeType,
                             CommonAccountType.Spot,
                             asset.Asset),
                         asset => new Asset
                         {
                             ExchangeType = ExchangeType,
                             AccountType = CommonAccountType.Spot,
                             AssetName = asset.Asset,
                             AvailableBalance = asset.Available,
                             UnrealizedPnl = 0,
                             WalletBalance = asset.Total
                         }))
            Assets.Add(balance.Key, balance.Value);
    }

    private async Task PopulateFuturesAssets()
    {
        var restBalances = await _client.FuturesApi.Account.GetBalancesAsync();

        // A failed futures balance request leaves futures assets empty and does not fail
        // initialization.
        if (!restBalances.Success) return;

        foreach (var balance in restBalances.Data)
        {
            // Uses the same filter as spot: USDT and BTC always, otherwise only a non-zero equity
            // or available balance.
            if (Str.Equals(balance.Asset, Lng.USDT)
                || Str.Equals(balance.Asset, Lng.BTC)
                || balance.Equity != 0
                || balance.AvailableBalance != 0)
            {
                // Asset names are upper-cased for futures keys but not for spot keys, so the two
                // accounts may differ in how they key the same coin.
                var assetKey = new AssetKey(ExchangeType, CommonAccountType.Futures, balance.Asset.ToUpper());
                Assets.Add(assetKey, MexcTradeMapper.ToCommon(balance));
            }
        }
    }

    private async Task PopulateFutureOrders()
    {

        var restFutureActiveOrders =
            await _client.FuturesApi.Trading.GetOpenOrdersAsync();

        if (!restFutureActiveOrders.Success) return;

        
        foreach (var futureOrder in restFutureActiveOrders.Data)
        {
            // Orders for symbols the exchange info service does not know are skipped.
            var currencyPair = ExchangeInfoService.GetCurrencyPair(futureOrder.Symbol, ExchangeType, 
                MarketType.Futures);
            
            if (currencyPair is null) continue;
            
            Orders.AddItem(MexcTradeMapper.ToCommon(currencyPair, futureOrder));
        }
    }

    private async Task PopulateSpotOrders()
    {
        // The symbol argument is an empty string here, so the open spot orders request is not
        // limited to one symbol.
        var restSpotActiveOrders = 
            await _client.SpotApi.Trading.GetOpenOrdersAsync(string.Empty);
        ExchangeException.ThrowIfNotSuccess(restSpotActiveOrders);

        // Orders are grouped by their resolved currency pair so that each group can be mapped with
        // its pair. Unlike the futures loaders, an unknown spot symbol throws here instead of
        // being skipped, and that fails initialization.
        foreach (var (pair, orders) in restSpotActiveOrders.Data
                     .GroupBy(order => ExchangeInfoService.GetCurrencyPair(order.Symbol, ExchangeType,
                         MarketType.Spot) ?? throw new InvalidOperationException(
                             "Currency pair not found: " + order.Symbol))
                     .ToDictionary(static group => group.Key, 
                         static group => new EnhancedObservableCollection<Order>(group.Select(order =>
                             MexcTradeMapper.ToCommon(group.Key, order)))))
        {
            Orders.AddRange(orders);
        }
    }

    private async Task PopulatePositions()
    {
        var restPositions = await _client.FuturesApi.Trading.GetPositionsAsync();

        if (!restPositions.Success) return;

        // Closed positions and zero-size positions are dropped. For each position that is kept and
        // resolves to a known pair, price updates start so that its PnL can follow the market.
        foreach (var position in restPositions.Data
                     .Where(p => p.Status != PositionStatus.Closed && p.PositionSize != 0))
        {
            var currencyPair = ExchangeInfoService.GetCurrencyPair(position.Symbol, ExchangeType,
                MarketType.Futures);
            if (currencyPair is not null)
            {
                Positions.AddItem(MexcTradeMapper.ToCommon(currencyPair, position));
                // The returned task is not awaited, so a position is added without waiting for its
                // price stream to start.
                PriceUpdater.BeginUpdatingAsync(currencyPair);
            }
        }
    }

    private async Task PopulateTpSlOrders()
    {
        var restTpSlOrders = await _client.FuturesApi.Trading.GetOpenTpSlOrdersAsync();
        if (!restTpSlOrders.Success) return;
        
        foreach (var tpSlOrder in restTpSlOrders.Data)
        {
            var currencyPair = ExchangeInfoService.GetCurrencyPair(tpSlOrder.Symbol, ExchangeType, 
                MarketType.Futures);
            if (currencyPair is null) continue;
            
            // One MEXC TP/SL order can carry both prices, so it is split into up to two local
            // orders. The ids get the suffixes "_tp" and "_sl", for example 123 becomes "123_tp"
            // and "123_sl". UpdatePositionTpSlAsync splits on '_' to recover the numeric id 123.
            var positionSide = MexcTradeMapper.ToCommon(tpSlOrder.PositionSide);
            
            if (tpSlOrder.TakeProfitPrice.HasValue)
            {
                var tpOrderId = tpSlOrder.Id + "_tp";
                Orders.AddItem(MexcTradeMapper.ToCommon(tpOrderId, currencyPair, tpSlOrder, positionSide));
            }

            if (tpSlOrder.StopLossPrice.HasValue)
            {
                var slOrderId = tpSlOrder.Id + "_sl";
                Orders.AddItem(MexcTradeMapper.ToCommon(slOrderId, currencyPair, tpSlOrder, positionSide));
            }
        }
    }

    private async Task PopulateTriggerPlanOrders()
    {
        // The request already asks for untriggered plans. The Where below filters on the same
        // status again locally.
        var restTriggerOrders =
            await _client.FuturesApi.Trading.GetTriggerOrdersAsync(status: [TpSlStatus.Untriggered]);
        if (!restTriggerOrders.Success) return;

        foreach (var triggerOrder in restTriggerOrders.Data
                     .Where(static o => o.Status == TpSlStatus.Untriggered))
        {
            var currencyPair = ExchangeInfoService.GetCurrencyPair(triggerOrder.Symbol, ExchangeType, 
                MarketType.Futures);
            if (currencyPair is null) continue;
            
            Orders.AddItem(MexcTradeMapper.ToCommon(currencyPair, triggerOrder));
        }
    }
    
    /// <summary>
    /// An empty list returns without any request. Otherwise every order is cancelled concurrently,
    /// and the pair's market type picks the spot or the futures cancel path for all of them.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        if (orders.Count == 0) 
            return;
        
        if (currencyPair.MarketType == MarketType.Spot)
            await Task.WhenAll(orders.Select(CancelSpotOrderAsync));
        else
            await Task.WhenAll(orders.Select(CancelFuturesOrderAsync));
    }
    
    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        // For futures the cached orders of the pair are cancelled one by one. Each cancel is
        // routed by order type in CancelFuturesOrderAsync. Spot uses the exchange's cancel-all
        // endpoint for the symbol.
        if (currencyPair.MarketType != MarketType.Spot)
        {
            var futureOrders = Orders.GetItems(currencyPair);
            await CancelOrders(currencyPair, futureOrders);
            return;
        }
        
        var response = await _client.SpotApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
        if (!response.Success)
            NotificationManager.ShowNotification(response.Error);
    }

    /// <summary>
    /// Collects every currency pair in Orders that belongs to this exchange and runs
    /// CancelOrders(pair) on all of them concurrently.
    /// </summary>
    public override async Task CancelAllOrders() => 
        await Task.WhenAll(Orders.GetCurrencyPairs(
            predicate: kvp => kvp.Key.ExchangeType == ExchangeType).Select(CancelOrders));

    /// <summary>
    /// Sends a market order for the absolute position size on the opposite side. For example, a
    /// long of 5 becomes a sell of 5. On futures the order is reduce-only, so it cannot flip into a
    /// new position.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(Lng.Trade_NoOpenedPosition,
                Lng.Trade_PositionNotFound,
                notificationType: NotificationType.Warning);
            return;
        }

        var quantity = Math.Abs(position.Quantity);
        var operation = position.RealPositionSide == RealPositionSide.Long 
            ? TradingOperationType.Sell 
            : TradingOperationType.Buy;
        
        if (currencyPair.MarketType == MarketType.Spot)
            await PlaceSpotMarketOrderAsync(currencyPair, quantity, operation);
        else
            await PlaceFutureMarketOrderAsync(currencyPair, quantity, operation, reduceOnly: true);
    }
    
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(Lng.Trade_NoOpenedPosition, 
                Lng.Trade_PositionNotFound,
                notificationType: NotificationType.Warning);
            return;
        }
        
        // Doubling the size closes the position and opens the same size the other way. For
        // example, a long of 5 becomes a sell of 10, which leaves a short of 5. reduceOnly is null
        // so that the excess can open the new side.
        var totalQuantity = Math.Abs(position.Quantity) * 2;
        var operation = position.RealPositionSide == RealPositionSide.Long 
            ? TradingOperationType.Sell 
            : TradingOperationType.Buy;

        if (currencyPair.MarketType == MarketType.Spot)
            await PlaceSpotMarketOrderAsync(currencyPair, totalQuantity, operation);
        else
            await PlaceFutureMarketOrderAsync(currencyPair, totalQuantity, operation, reduceOnly: null);
    }
    
    /// <summary>
    /// Reads the pair's current leverage from the exchange into CurrencyPair.Leverage. It waits for
    /// initialization first so that the client exists. A failed response, an empty result, a
    /// non-positive value or any exception leaves the leverage unchanged.
    /// </summary>
    public override async Task RefreshLeverageAsync(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType != MarketType.Futures)
            return;

        if (ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType) is null)
            return;

        try
        {
            await InitializeTask;

            if (_client is null) return;

            var response = await _client.FuturesApi.Account.GetLeverageAsync(currencyPair.Symbol);
            if (!response.Success) return;

            // Only the first entry the exchange returns is used.
            var leverage = response.Data.FirstOrDefault()?.Leverage;
            
            if (leverage is null or <= 0) return;
            
            currencyPair.Leverage = leverage.Value;
            _leverageConfiguredSymbols.Add(currencyPair.Symbol);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Uses double-checked lookup: a fast check without the gate, then a second check inside it, so
    /// concurrent first orders for one symbol trigger only one lookup. The symbol is marked as
    /// configured even if the refresh did not manage to read a leverage. In that case
    /// GetEffectiveLeverage falls back to the pair's current value, or 1.
    /// </summary>
    private async Task EnsureLeverageConfiguredAsync(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType != MarketType.Futures)
            return;

        if (_leverageConfiguredSymbols.Contains(currencyPair.Symbol))
            return;

        await _leverageConfigGate.WaitAsync();
        try
        {
            if (_leverageConfiguredSymbols.Contains(currencyPair.Symbol))
                return;

            await RefreshLeverageAsync(currencyPair);

            _leverageConfiguredSymbols.Add(currencyPair.Symbol);
        }
        finally
        {
            _leverageConfigGate.Release();
        }
    }
    
    /// <summary>
    /// Spot pairs return without a request. The position's id and side are sent when a position
    /// exists. With no position, no id is sent and the long side is used. The local leverage is
    /// updated only after the exchange accepts the change.
    /// </summary>
    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair.MarketType != MarketType.Futures)
            return;

        var position = Positions.GetFirst(currencyPair);

        var response = await _client.FuturesApi.Account.SetLeverageAsync(leverage,
            positionId: position?.Id,
            marginType: GetMexcMarginType(currencyPair),
            symbol: currencyPair.Symbol,
            positionSide: position is null || position.Side == CommonPositionSide.Long
                ? PositionSide.Long
                : PositionSide.Short);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }

        currencyPair.Leverage = leverage;
        _leverageConfiguredSymbols.Add(currencyPair.Symbol);
    }

    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        // Spot and futures prepare the order the same way. The price is floored to the tick size,
        // then the quantity is recomputed from the unit type and both prices by
        // ExchangeUtils.GetLotOrderQuantity. The flooring happens before the quantity step so that
        // the quantity is computed from the price that will actually be sent.
        if (currencyPair.MarketType == MarketType.Spot)
        {
            orderPrice = ExchangeUtils.TryFloorToPrecision(orderPrice, currencyPair.TickSize);
            orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType,
                orderQuantity, orderPrice, marketPrice, forceMarketOrder);
            
            if (forceMarketOrder)
                await PlaceSpotMarketOrderAsync(currencyPair, orderQuantity, operationType);
            else
                await PlaceSpotLimitOrderAsync(currencyPair, orderQuantity, orderPrice, operationType);
            return;
        }
        
        orderPrice = ExchangeUtils.TryFloorToPrecision(orderPrice, currencyPair.TickSize);
        orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType,
            orderQuantity, orderPrice, marketPrice, forceMarketOrder);
        
        // reduceOnly is passed through, so ResolveMexcOrderSide can turn a reduce-only order into
        // a close of the existing position.
        if (forceMarketOrder)
            await PlaceFutureMarketOrderAsync(currencyPair, orderQuantity, operationType, reduceOnly);
        else
            await PlaceFutureLimitOrderAsync(currencyPair, orderQuantity, orderPrice, operationType, reduceOnly);
    }
    
    /// <summary>
    /// Places a futures plan (trigger) order. Spot pairs only get an "unsupported" notification.
    /// </summary>
    public override async Task PlaceStopOrder(CurrencyPair currencyPair, 
        TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, 
        bool isLimit, decimal percentRange)
    {
        if (currencyPair.MarketType != MarketType.Futures)
        {
            NotificationManager.ShowNotification($"{ExchangeType}",
                                                 Lng.Trade_StopOrdersUnsupported);
            return;
        }

        await EnsureLeverageConfiguredAsync(currencyPair);

        // A Lot quantity is used as given. A Usdt amount is divided by marketPrice and rounded
        // to LotQuantityPrecision, so marketPrice must be non-zero here.
        var quantity = unitType == TradingUnitType.Lot 
            ? orderQuantity 
            : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

        // The lot quantity is converted to whole contracts, which are always at least 1.
        var contractsVolume = ToMexcContractsVolume(currencyPair, quantity);
        
        stopPrice = ExchangeUtils.TryFloorToPrecision(stopPrice, currencyPair.TickSize);
        
        decimal? limitPrice = null;
        if (isLimit)
        {
            // The limit price sits percentRange percent away from the trigger: above it for a buy,
            // below it for a sell. With stop 100 and range 2, a buy limit is 102 and a sell limit
            // is 98.
            var range = stopPrice * percentRange / 100;
            var direction = operationType == TradingOperationType.Buy ? range : -range;
        
            // The limit price is rounded to the number of decimals that
            // TradeUtilities.GetPrecisionFraction derives from the stop price, not to the tick
            // size.
            limitPrice = Math.Round(stopPrice + direction, TradeUtilities.GetPrecisionFraction(stopPrice));
        }

        // A stop order always uses the open side for the operation. Unlike limit and market
        // orders, it is never converted into a close side.
        var side = MexcTradeMapper.ToMexcOpenSide(operationType);
        // The trigger direction depends on where the market is now. With the market at 105 and the
        // stop at 100, the order fires when the price falls to 100 or below. With the market at
        // 95, it fires at 100 or above. The plan stays active for the seven-day execute cycle.
        var response = await _client.FuturesApi.Trading.PlacePlanOrderAsync(
            symbol: currencyPair.Symbol,
            side: side,
            type: isLimit ? FuturesOrderType.Limit : FuturesOrderType.Market,
            quantity: contractsVolume,
            marginType: GetMexcMarginType(currencyPair),
            triggerPrice: stopPrice,
            triggerType: marketPrice > stopPrice ? TriggerType.LessThanOrEqual : TriggerType.GreaterThanOrEqual,
            executeCycle: ExecuteCycle.SevenDays,
            triggerPriceType: TriggerPriceType.Latest,
            leverage: GetEffectiveLeverage(currencyPair),
            price: limitPrice);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }
    
    /// <summary>
    /// Futures limit order. Leverage is ensured first so that GetEffectiveLeverage sends the
    /// exchange's value and not a default. The quantity is converted to contracts. On success the
    /// order is recorded from the response.
    /// </summary>
    private async Task PlaceFutureLimitOrderAsync(CurrencyPair currencyPair, decimal quantity,
        decimal price, TradingOperationType operationType, bool? reduceOnly)
    {
        await EnsureLeverageConfiguredAsync(currencyPair);

        var side = ResolveMexcOrderSide(currencyPair, operationType, reduceOnly);
        var contractsVolume = ToMexcContractsVolume(currencyPair, quantity);

        var response = await _client.FuturesApi.Trading.PlaceOrderAsync(
            symbol: currencyPair.Symbol,
            side: side,
            type: FuturesOrderType.Limit,
            quantity: contractsVolume,
            price: price,
            leverage: GetEffectiveLeverage(currencyPair),
            marginType: GetMexcMarginType(currencyPair),
            reduceOnly: reduceOnly);
        
        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }

    /// <summary>
    /// Same sequence as the limit path, but the order has no price and is filled at market.
    /// ClosePosition and ReversePosition call this directly with reduceOnly set to true and to
    /// null.
    /// </summary>
    private async Task PlaceFutureMarketOrderAsync(CurrencyPair currencyPair, decimal quantity,
        TradingOperationType operationType, bool? reduceOnly)
    {
        await EnsureLeverageConfiguredAsync(currencyPair);

        var side = ResolveMexcOrderSide(currencyPair, operationType, reduceOnly);
        var contractsVolume = ToMexcContractsVolume(currencyPair, quantity);

        var response = await _client.FuturesApi.Trading.PlaceOrderAsync(
            symbol: currencyPair.Symbol,
            side: side,
            type: FuturesOrderType.Market,
            quantity: contractsVolume,
            leverage: GetEffectiveLeverage(currencyPair),
            marginType: GetMexcMarginType(currencyPair),
            reduceOnly: reduceOnly);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }
    
    /// <summary>
    /// Spot orders send the quantity as given, with no contract conversion and no leverage or
    /// margin type.
    /// </summary>
    private async Task PlaceSpotLimitOrderAsync(CurrencyPair currencyPair, decimal quantity,
        decimal price, TradingOperationType operationType)
    {
        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
        var response = await _client.SpotApi.Trading.PlaceOrderAsync(
            symbol: currencyPair.Symbol,
            side: side,
            type: OrderType.Limit,
            quantity: quantity,
            price: price);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }

    private async Task PlaceSpotMarketOrderAsync(CurrencyPair currencyPair, decimal quantity,
        TradingOperationType operationType)
    {
        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
        var response = await _client.SpotApi.Trading.PlaceOrderAsync(
            symbol: currencyPair.Symbol,
            side: side,
            type: OrderType.Market,
            quantity: quantity);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }
    
    /// <summary>
    /// Places or moves a single TP or SL on the open futures position. Whether the target is a take
    /// profit or a stop loss is decided from the position side and the current best prices.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice, 
        decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        if (currencyPair.MarketType != MarketType.Futures)
        {
            NotificationManager.ShowNotification($"{ExchangeType}", Lng.Trade_StopOrdersUnsupported);
            return;
        }

        var position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(Lng.Trade_NoOpenedPosition, Lng.Trade_PositionNotFound);
            return;
        }
        
        bool? isTakeProfit;
        // A long with bid 99 and ask 101 treats a target of 110 as a take profit and 90 as a stop
        // loss. A short treats them the other way round. A target between the bid and the ask,
        // including either bound, matches no case and is rejected below.
        switch (position.RealPositionSide)
        {
            case RealPositionSide.Long when targetPrice > bestAskPrice:
                isTakeProfit = true;
                break;
            case RealPositionSide.Long when targetPrice < bestBidPrice:
                isTakeProfit = false;
                break;
            case RealPositionSide.Short when targetPrice < bestBidPrice:
                isTakeProfit = true;
                break;
            case RealPositionSide.Short when targetPrice > bestAskPrice:
                isTakeProfit = false;
                break;
            default:
                isTakeProfit = null;
                break;
        }

        if (isTakeProfit == null)
        {
            NotificationManager.ShowNotification(Lng.Trade_StopOrdersUnsupported, 
                Lng.Trade_MayNotBeActivated);
            return;
        }
        
        // Flooring happens after the classification, so the classification uses the raw target
        // price.
        targetPrice = ExchangeUtils.TryFloorToPrecision(targetPrice, currencyPair.TickSize);

        // With shouldReopen, the existing order of the same kind is cancelled first. That cancel
        // itself goes through UpdatePositionTpSlAsync and clears that leg. The two calls run one
        // after the other, so the non-reentrant gate is never held twice.
        if (shouldReopen)
        {
            var type = isTakeProfit.Value ? CommonOrderType.TakeProfitMarket : CommonOrderType.StopLossMarket;
            var mexcOrder = Orders.GetFirst(currencyPair, x => x.Type == type);
            if (mexcOrder is not null)
                await CancelFuturesOrderAsync(mexcOrder);
        }
        
        // Only the chosen leg is set. ReplaceAll stays false, so the other leg keeps its current
        // cached price.
        await UpdatePositionTpSlAsync(currencyPair, position, isTakeProfit.Value
            ? new TpSlUpdateRequest { NewTakeProfit = targetPrice }
            : new TpSlUpdateRequest { NewStopLoss = targetPrice });
    }
    
    /// <summary>
    /// Non-futures pairs use the base implementation. For futures, both prices are floored and sent
    /// with ReplaceAll, so any earlier TP and SL prices are overwritten together.
    /// </summary>
    public override async Task PlaceStopLossAndTakeProfit(CurrencyPair currencyPair, decimal stopLossPrice, decimal takeProfitPrice,
        decimal bestBidPrice, decimal bestAskPrice)
    {
        if (currencyPair.MarketType != MarketType.Futures)
        {
            await base.PlaceStopLossAndTakeProfit(currencyPair, stopLossPrice, takeProfitPrice,
                bestBidPrice, bestAskPrice);
            return;
        }
        
        var position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(Lng.Trade_NoOpenedPosition, Lng.Trade_PositionNotFound);
            return;
        }
        
        stopLossPrice = ExchangeUtils.TryFloorToPrecision(stopLossPrice, currencyPair.TickSize);
        takeProfitPrice = ExchangeUtils.TryFloorToPrecision(takeProfitPrice, currencyPair.TickSize);
        
        var request = new TpSlUpdateRequest
        {
            NewStopLoss = stopLossPrice,
            NewTakeProfit = takeProfitPrice,
            ReplaceAll = true
        };
        
        await UpdatePositionTpSlAsync(currencyPair, position, request);
    }
    
    public override async Task PlaceTrailingStopOrder(CurrencyPair currencyPair, decimal callbackRatePercent, 
        decimal bestBidPrice, decimal bestAskPrice, decimal? activationPrice = null)
    {
        if (currencyPair.MarketType != MarketType.Futures)
        {
            await base.PlaceTrailingStopOrder(currencyPair, callbackRatePercent, bestBidPrice, bestAskPrice,
                activationPrice);
            return;
        }

        // Leverage is ensured before the position check, so the lookup can run even when the
        // method then stops for lack of a position.
        await EnsureLeverageConfiguredAsync(currencyPair);

        var position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(Lng.Trade_NoOpenedPosition, Lng.Trade_PositionNotFound);
            return;
        }

        // The trailing stop closes the whole position. The close side and the contract count come
        // from the position, not from the caller, and the order is reduce-only.
        var closeSide = MexcTradeMapper.ToMexcCloseSide(position.Side);
        var quantity = ToMexcContractsVolume(currencyPair, Math.Abs(position.Quantity));

        if (activationPrice.HasValue)
            activationPrice = ExchangeUtils.TryFloorToPrecision(activationPrice.Value, currencyPair.TickSize);

        var response = await _client.FuturesApi.Trading.PlaceTrailingOrderAsync(
            symbol: currencyPair.Symbol,
            side: closeSide,
            quantity: quantity,
            leverage: GetEffectiveLeverage(currencyPair),
            marginType: GetMexcMarginType(currencyPair),
            triggerPriceType: TriggerPriceType.Latest,
            callbackType: CallbackType.Percentage,
            callbackRate: callbackRatePercent,
            positionMode: PositionMode.OneWay,
            reduceOnly: true,
            activationPrice: activationPrice);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }

    /// <summary>
    /// Describes one change to a position's TP/SL. Without ReplaceAll, the cancel flags are applied
    /// first and the new prices after them, so a request with both CancelStopLoss and NewStopLoss
    /// ends with the new stop loss. With ReplaceAll, the existing prices and the cancel flags are
    /// ignored, and a null new price clears that leg.
    /// </summary>
    public class TpSlUpdateRequest
    {
        public decimal? NewStopLoss { get; init; }
        public decimal? NewTakeProfit { get; init; }
        public bool CancelStopLoss { get; init; }
        public bool CancelTakeProfit { get; init; }
        public bool ReplaceAll { get; init; }
    }
    
    /// <summary>
    /// Merges the request with the TP/SL prices cached in Orders and sends one exchange call. If
    /// both prices end up null while TP/SL orders exist, it cancels them all. Otherwise it edits an
    /// existing order if one is cached, and places a new one if none is.
    /// </summary>
    private async Task UpdatePositionTpSlAsync(CurrencyPair currencyPair, Position position, TpSlUpdateRequest request)
    {
        using (await _gate.LockAsync())
        {
            var existingStopLoss = Orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.StopLossMarket);
            var existingTakeProfit = Orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.TakeProfitMarket);
        
            decimal? slPrice = existingStopLoss?.Price;
            decimal? tpPrice = existingTakeProfit?.Price;
        
            if (request.ReplaceAll)
            {
                slPrice = request.NewStopLoss;
                tpPrice = request.NewTakeProfit;
            }
            else
            {
                if (request.CancelStopLoss)
                    slPrice = null;
            
                if (request.CancelTakeProfit)
                    tpPrice = null;
            
                if (request.NewStopLoss.HasValue)
                    slPrice = request.NewStopLoss;
            
                if (request.NewTakeProfit.HasValue)
                    tpPrice = request.NewTakeProfit;
            }
        
            // The TP/SL endpoints are keyed by position id, so a position without an id throws
            // before any request is sent.
            if (position.Id is not { } positionId)
                throw new InvalidOperationException(Lng.Mex_NoIdPosition);

            // The volume is the whole position in contracts. It is used only when a new TP/SL
            // order is placed.
            var contractVolume = ToMexcContractsVolume(currencyPair, Math.Abs(position.Quantity));
        
            var existingTpSlOrders = Orders.GetItems(currencyPair, static x =>
                x.Type is CommonOrderType.StopLossMarket or CommonOrderType.TakeProfitMarket).ToList();

            if (existingTpSlOrders.Count > 0 && !tpPrice.HasValue && !slPrice.HasValue)
            {
                var cancelResult = await _client.FuturesApi.Trading.CancelAllTpSlOrdersAsync(positionId);
                if (!cancelResult.Success)
                    NotificationManager.ShowNotification(cancelResult.Error);
                else
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(cancelResult, currencyPair);
                return;
            }

            if (existingTpSlOrders.Count > 0)
            {
                var orderToEdit = existingTpSlOrders.FirstOrDefault(x => x.Type == CommonOrderType.TakeProfitMarket) 
                                 ?? existingTpSlOrders.FirstOrDefault(x => x.Type == CommonOrderType.StopLossMarket);
                
                // A take-profit entry is preferred as the order to edit, and a stop loss is used
                // if there is none. The "_tp" or "_sl" suffix is stripped to get the exchange id,
                // so "123_sl" edits order 123. Both cached prices are sent, which sets both legs
                // in one edit.
                var orderId = long.Parse(orderToEdit!.Id.Split('_')[0]);
                var result = await _client.FuturesApi.Trading.EditTpSlOrderAsync(
                    orderId,
                    tpTriggerPriceType: TriggerPriceType.Latest,
                    slTriggerPriceType: TriggerPriceType.Latest,
                    stopLossPrice: slPrice,
                    takeProfitPrice: tpPrice
                );
                
                if (!result.Success)
                    NotificationManager.ShowNotification(result.Error);
                else
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                // VolumeType.ExecutedPosition ties the new TP/SL to the executed position size.
                var result = await _client.FuturesApi.Trading.PlaceTpSlOrderAsync(
                    positionId,
                    volume: contractVolume,
                    tpTriggerPriceType: TriggerPriceType.Latest,
                    slTriggerPriceType: TriggerPriceType.Latest,
                    stopLossPrice: slPrice,
                    takeProfitPrice: tpPrice,
                    volumeType: VolumeType.ExecutedPosition
                );
                
                if (!result.Success)
                    NotificationManager.ShowNotification(result.Error);
                else
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
        }
    }

    /// <summary>
    /// Every pair uses isolated margin. The pair argument is not read.
    /// </summary>
    private static MarginType GetMexcMarginType(CurrencyPair _) => MarginType.Isolated;

    /// <summary>
    /// A leverage that is zero or negative, for example one never read from the exchange, is sent
    /// as 1.
    /// </summary>
    private int GetEffectiveLeverage(CurrencyPair currencyPair)
    {
        var leverage = currencyPair.Leverage;

        if (leverage <= 0)
            return 1;

        return leverage;
    }

    /// <summary>
    /// A reduce-only order on a pair with an open position uses the side that closes that position,
    /// and the requested operation is ignored. In every other case the open side for the operation
    /// is used.
    /// </summary>
    private FuturesOrderSide ResolveMexcOrderSide(CurrencyPair currencyPair, 
        TradingOperationType operationType, bool? reduceOnly = null)
    {
        if (reduceOnly is true && Positions.GetFirst(currencyPair) is { } existingPosition)
            return MexcTradeMapper.ToMexcCloseSide(existingPosition.Side);

        return MexcTradeMapper.ToMexcOpenSide(operationType);
    }
    
    /// <summary>
    /// Converts a quantity into a whole number of contracts. For example, 0.25 with a multiplier of
    /// 0.1 gives 2.5, which rounds away from zero to 3. A quantity of 0.01 gives 0.1, which rounds
    /// to 0 and is raised to the minimum of 1. A non-positive multiplier is treated as 1.
    /// </summary>
    private static decimal ToMexcContractsVolume(CurrencyPair currencyPair, decimal quantity)
    {
        var contractMultiplier = currencyPair.ContractMultiplier <= 0
            ? 1m
            : currencyPair.ContractMultiplier;

        return Math.Max(1m, Math.Round(quantity / contractMultiplier, 0, MidpointRounding.AwayFromZero));
    }

    private async Task CancelSpotOrderAsync(Order order)
    {
        // The local order is removed only when the exchange reports success.
        var response = await _client.SpotApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, order.Id);

        TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, order.CurrencyPair, response);
    }
    
    private async Task CancelFuturesOrderAsync(Order order)
    {
        var currencyPair = order.CurrencyPair;

        // The cancel route depends on the order type. TP/SL legs are not cancelled by id but
        // cleared through a position update. Trailing, plan and plain orders each have their own
        // endpoint that takes the numeric id.
        switch (order.Type)
        {
            case CommonOrderType.TakeProfitMarket:
            case CommonOrderType.StopLossMarket:
            case CommonOrderType.TakeProfitLimit:
            case CommonOrderType.StopLossLimit:
            {
                // With no cached position, nothing is sent and the leg stays in Orders. Only the
                // leg matching the order type is flagged for cancellation, so the other leg's
                // price is kept.
                var position = Positions.GetFirst(currencyPair);
                if (position is not null)
                {
                    await UpdatePositionTpSlAsync(currencyPair, position, new TpSlUpdateRequest
                    {
                        CancelStopLoss = order.Type is CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit,
                        CancelTakeProfit = order.Type is CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit
                    });
                }
                break;
            }
                
            case CommonOrderType.TrailingStopLimit:
            case CommonOrderType.TrailingStopMarket:
            {
                // Trailing and plan ids are parsed as longs. TP/SL ids with a "_tp" or "_sl"
                // suffix never reach these parses, because they take the branch above.
                var response1 = await _client.FuturesApi.Trading.CancelTrailingOrderAsync(currencyPair.Symbol, 
                    long.Parse(order.Id));
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, response1);
                break;
            }

            case CommonOrderType.StopMarket:
            case CommonOrderType.StopLimit:
            {
                var response2 = await _client.FuturesApi.Trading.CancelPlanOrdersAsync(
                [
                    new MexcCancelRequest
                    {
                        Symbol = currencyPair.Symbol,
                        OrderId = long.Parse(order.Id)
                    }
                ]);
                // Only a failure is reported here. No local removal happens in this branch.
                if (!response2.Success)
                    NotificationManager.ShowNotification(response2.Error);
                break;
            }
                
            default:
            {
                // Plain limit and market futures orders are cancelled by numeric id, and the local
                // order is removed on success.
                var response = await _client.FuturesApi.Trading.CancelOrdersAsync([long.Parse(order.Id)]);
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, response);
                break;
            }
        }
    }
}
