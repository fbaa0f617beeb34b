/*
 * Connects the shared trading base to the BloFin futures API: it loads balances, open orders and
 * positions into the inherited collections, and places and cancels orders. InitializeService must
 * run first, because it clears the old state and creates the REST and socket clients from the
 * active API key. It then starts the five REST loads together, starts the subscriptions, and waits
 * for all loads. Every order operation sends one REST request per order or batch, uses cross
 * margin, and divides quantities by the pair's ContractMultiplier to get contracts. Failed
 * requests are shown through NotificationManager instead of being thrown, and local orders change
 * only after a request succeeds.
 */
using BloFin.Net.Enums;
using BloFin.Net.Interfaces.Clients;
using BloFin.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BlofinSub;

public class BlofinTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// Assigned together with _socketClient in InitializeService from ECC.Blofin, so every REST
    /// call in this class needs initialization with an active API key to have run.
    /// </summary>
    private IBloFinRestClient _restClient;
    private IBloFinSocketClient _socketClient;
    
    /// <summary>
    /// Used by InitializeService to look up the active API key for this exchange.
    /// </summary>
    protected override CommonExchangeType ExchangeType => CommonExchangeType.Blofin;
    protected override ExchangeEnvironment? SpecialEnvironment => null;

    public BlofinTradeSubService(BlofinSubscriptionManager subscriptionManager, TradingInformationContainer tradingInformationContainer, ECC ecc, ExchangeInfoService exchangeInfoService, SpotPositionsService spotPositionsService, PriceUpdater priceUpdater, ExchangeWarmUpService exchangeWarmUpService, ConnectionsConfigurationService connectionsConfigurationService, TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper, IHandlingNotificationManager notificationManager, ILogger<BlofinTradeSubService> logger) : 
        base(subscriptionManager, tradingInformationContainer, ecc, exchangeInfoService, spotPositionsService, priceUpdater, exchangeWarmUpService,  connectionsConfigurationService, tradeSubServiceOperationsHelper, notificationManager, logger)
    {
    }
    
    /// <summary>
    /// Only assets named "USDT", assets matching StableCoin.USD_T, and assets with a non-zero
    /// available balance become Futures assets, so empty non-stable balances are skipped. A null
    /// Details list leaves Assets unchanged.
    /// </summary>
    private async Task GetAccounts()
    {
        var accounts = await _restClient.FuturesApi.Account.GetBalancesAsync();
        
        ExchangeException.ThrowIfNotSuccess(accounts);
        
        if (accounts.Data.Details is null)
            return;
        
        foreach (var acc in accounts.Data.Details)
        {
            if (Str.Equals(acc.Asset, "USDT") || Str.Equals(acc.Asset, StableCoin.USD_T) ||
                acc.Available != 0)
            {
                var key = new AssetKey(CommonExchangeType.Blofin, CommonAccountType.Futures, acc.Asset);
                Assets.Add(key, new Asset()
                {
                    ExchangeType = CommonExchangeType.Blofin,
                    AccountType = CommonAccountType.Futures,
                    AssetName = acc.Asset,
                    AvailableBalance = acc.Available,
                    UnrealizedPnl = acc.UnrealizedPnl.GetValueOrDefault(),
                    WalletBalance = acc.Balance
                });
            }
        }
    }
    
    /// <summary>
    /// Each open order is matched to the futures currency pair with the same symbol, using
    /// Str.Equals, and then mapped to a common Order. Orders whose symbol has no matching futures
    /// pair form the null-key group and are dropped. For example, two BTC orders and one order with
    /// an unknown symbol add two orders.
    /// </summary>
    private async Task GetAllOrders()
    {
        var futuresOrders = await _restClient.FuturesApi.Trading.GetOpenOrdersAsync();

        ExchangeException.ThrowIfNotSuccess(futuresOrders);

        var cps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Blofin);

        var futuresOrdersAccounts = futuresOrders.Data
            .GroupBy(o => cps
                .FirstOrDefault(c =>
                    c.MarketType ==  MarketType.Futures &&
                    Str.Equals(c.Symbol, o.Symbol)))
            .Where(group => group.Key is not null)
            .ToDictionary(
                group => group.Key!,
                group => new EnhancedObservableCollection<Order>(group
                    .Select(o => TradeMapper.ToCommon(group.Key!, o))));

        foreach (var (cp, ord) in futuresOrdersAccounts)
        {
            Orders.AddRange(ord);
        }
    }

    /// <summary>
    /// Follows the same matching and dropping as GetAllOrders, but for open TP/SL orders. The
    /// results go into the same Orders collection.
    /// </summary>
    private async Task GetAllTpSlOrders()
    {
        var futuresOrders = await _restClient.FuturesApi.Trading.GetOpenTpSlOrdersAsync();

        ExchangeException.ThrowIfNotSuccess(futuresOrders);

        var cps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Blofin);

        var futuresOrdersAccounts = futuresOrders.Data
            .GroupBy(o => cps
                .FirstOrDefault(c =>
                    c.MarketType ==  MarketType.Futures &&
                    Str.Equals(c.Symbol, o.Symbol)))
            .Where(group => group.Key is not null)
            .ToDictionary(
                group => group.Key!,
                group => new EnhancedObservableCollection<Order>(group
                    .Select(o => TradeMapper.ToCommon(group.Key!, o))));

        foreach (var (cp, ord) in futuresOrdersAccounts)
        {
            Orders.AddRange(ord);
        }
    }
    
    /// <summary>
    /// Follows the same matching as GetAllOrders, but for open trigger orders, which CancelOrders
    /// later treats as stop orders.
    /// </summary>
    private async Task GetAllTriggerOrders()
    {
        var futuresOrders = await _restClient.FuturesApi.Trading.GetOpenTriggerOrdersAsync();

        ExchangeException.ThrowIfNotSuccess(futuresOrders);

        var cps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Blofin);

        var futuresOrdersAccounts = futuresOrders.Data
            .GroupBy(o => cps
                .FirstOrDefault(c =>
                    c.MarketType ==  MarketType.Futures &&
                    Str.Equals(c.Symbol, o.Symbol)))
            .Where(group => group.Key is not null)
            .ToDictionary(
                group => group.Key!,
                group => new EnhancedObservableCollection<Order>(group
                    .Select(o => TradeMapper.ToCommon(group.Key!, o))));

        foreach (var (cp, ord) in futuresOrdersAccounts)
        {
            Orders.AddRange(ord);
        }
    }

    /// <summary>
    /// Positions with a PositionSize of zero are removed before grouping, so only open positions
    /// reach Positions. Positions on symbols that are not known futures pairs are dropped.
    /// </summary>
    private async Task GetAllPositions()
    {
        var positions = await _restClient.FuturesApi.Trading.GetPositionsAsync();

        ExchangeException.ThrowIfNotSuccess(positions);

        var cps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Blofin);

        var futuresPositionsAccounts = positions.Data
            .Where(c => c.PositionSize != 0)
            .GroupBy(p => cps
                .FirstOrDefault(c =>
                    c.MarketType == MarketType.Futures &&
                    Str.Equals(c.Symbol, p.Symbol)))
            .Where(group => group.Key is not null)
            .ToDictionary(
                group => group.Key!,
                group => new EnhancedObservableCollection<Position>(group
                    .Select(p => TradeMapper.ToCommon(group.Key!, p))));
        
        foreach (var (symbol, ord) in futuresPositionsAccounts)
        {
            Positions.AddRange(ord);
            // Starts price updates for each pair that holds an open position. The returned task is
            // not awaited, so this loop does not wait for it.
            PriceUpdater.BeginUpdatingAsync(symbol);
        }
    }

    protected override async Task InitializeService(CancellationToken ct)
    {
        // Clears the earlier state before anything is loaded, so reinitializing does not mix in
        // orders or positions from the previous run.
        await CleanAsync();
        
        var apiKeyModel = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);

        // With no active API key the service stays empty and the clients are not created.
        if (apiKeyModel is null)
            return;

        (_restClient, _socketClient) = ECC.Blofin(ExchangeClientVariant.ApiKey, apiKeyModel.Environment);

        // The five loads run at the same time and all write to the shared Assets, Orders and
        // Positions collections. Any failed request throws through ExchangeException and surfaces
        // at the WhenAll below.
        var t1 = GetAccounts();
        var t2 = GetAllOrders();
        var t3 = GetAllTpSlOrders();
        var t4 = GetAllTriggerOrders();
        var t5 = GetAllPositions();
        
        // Subscriptions start while the REST loads are still in flight. Only the WhenAll
        // afterwards waits for the snapshot to finish.
        await SubscriptionManager.StartSubscriptionsAsync(apiKeyModel.Environment);
        
        await Task.WhenAll(t1, t2, t3, t4, t5);
    }

    /// <summary>
    /// Matches the four take-profit and stop-loss order types that must be cancelled through the
    /// TP/SL endpoint.
    /// </summary>
    private static bool IsTpSlOrder(Order order)
    {
        return order.Type is CommonOrderType.StopLossMarket
            or CommonOrderType.StopLossLimit
            or CommonOrderType.TakeProfitMarket
            or CommonOrderType.TakeProfitLimit
            or CommonOrderType.TakeProfitMarket
            or CommonOrderType.StopLossMarket;
    }

    /// <summary>
    /// Matches the stop, stop-limit and trailing-stop types, which this class places and cancels as
    /// trigger orders. No type matches both this and IsTpSlOrder, so the three groups in
    /// CancelOrders do not overlap.
    /// </summary>
    private static bool IsStopOrder(Order order)
    {
        return order.Type is CommonOrderType.StopMarket
            or CommonOrderType.StopLimit
            or CommonOrderType.TrailingStopMarket;
    }

    /// <summary>
    /// Splits the orders into plain, TP/SL and stop groups, because each group has its own cancel
    /// endpoint. Plain and TP/SL orders are cancelled in batches of 20, so 45 plain orders make
    /// three requests of 20, 20 and 5. A failed batch is reported and skipped, and its orders stay
    /// in the local collection while later batches still run. Stop orders are cancelled one at a
    /// time.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        if (orders.Count == 0)
            return;

        var futuresOrders = orders
            .Where(o => !IsTpSlOrder(o) && !IsStopOrder(o))
            .ToList();
        
        var futuresTpSlOrders = orders
            .Where(IsTpSlOrder)
            .ToList();
        
        var futuresStopOrders = orders
            .Where(IsStopOrder)
            .ToList();
        
        if(futuresOrders.Count > 0)
        {
            // Each batch is removed locally only after its request succeeds.
            foreach (var chunk in futuresOrders.Chunk(20))
            {
                var cancelResult = await _restClient.FuturesApi.Trading.CancelOrdersAsync(chunk
                    .Select(o => new BloFinCancelRequest()
                    {
                        Symbol = o.CurrencyPair.Symbol,
                        OrderId = o.Id
                    }));

                if (!cancelResult.Success)
                {
                    NotificationManager.ShowNotification(cancelResult.Error);
                    continue;
                }

                TradeSubServiceOperationsHelper.TryRemoveOrders(
                    chunk.ToList(), currencyPair);
            }
        }
        
        if(futuresTpSlOrders.Count > 0)
        {
            foreach (var chunk in futuresTpSlOrders.Chunk(20))
            {
                var cancelResult = await _restClient.FuturesApi.Trading.CancelTpSlOrdersAsync(chunk
                    .Select(o => new BloFinCancelTpSlRequest()
                    {
                        Symbol = o.CurrencyPair.Symbol,
                        OrderId = o.Id
                    }));

                if (!cancelResult.Success)
                {
                    NotificationManager.ShowNotification(cancelResult.Error);
                    continue;
                }

                TradeSubServiceOperationsHelper.TryRemoveOrders(
                    chunk.ToList(), currencyPair);
            }
        }
        
        // Stop orders go through CancelOrder, which routes them to the trigger-order cancel.
        foreach (var futuresStopOrder in futuresStopOrders)
        {
            await CancelOrder(futuresStopOrder);
        }
    }

    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        // Copies the list first, so the set of orders being cancelled stays fixed while
        // cancellations remove entries.
        var orders = Orders
            .GetItems(currencyPair)
            .ToList();

        await CancelOrders(currencyPair, orders);
    }

    /// <summary>
    /// Takes a snapshot of every BloFin order, groups it by currency pair and cancels pair by pair
    /// in sequence, so one pair's failures do not stop the others.
    /// </summary>
    public override async Task CancelAllOrders()
    {
        foreach (var group in Orders
                           .GetItems(o => o.CurrencyPair.ExchangeType == CommonExchangeType.Blofin)
                           .ToList()
                           .GroupBy(o => o.CurrencyPair))
        {
            await CancelOrders(group.Key, group.ToList());
        }
    }
    
    private async Task CancelOrder(Order order)
    {
        var cp = order.CurrencyPair;

        // TP/SL orders go to the TP/SL cancel endpoint and stop orders to the trigger-order
        // cancel. Every other type uses the single-order cancel.
        var response = IsTpSlOrder(order)
            ? (await _restClient.FuturesApi.Trading.CancelTpSlOrdersAsync(
                [
                    new BloFinCancelTpSlRequest()
                    {
                        OrderId = order.Id,
                        Symbol = cp.Symbol
                    }
                ])).AsDataless() : IsStopOrder(order)
                ? (await _restClient.FuturesApi.Trading.CancelTriggerOrderAsync(order.Id, cp.Symbol)).AsDataless()
                :(await _restClient.FuturesApi.Trading.CancelOrderAsync(order.Id, cp.Symbol)).AsDataless();
        
        TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, cp, response);
    }

    /// <summary>
    /// Closes the first stored position for the pair in cross margin mode. Any RealPositionSide
    /// other than Long is sent as Short. Local positions are not changed here.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(
                TradeNotifications.Data_Position_Not_Found_Header,
                TradeNotifications.Data_Position_Not_Found_Message,
                NotificationType.Information);
            
            return;
        }
        
        var positionSide = position.RealPositionSide == RealPositionSide.Long
            ? PositionSide.Long
            : PositionSide.Short;

        var result = await _restClient.FuturesApi.Trading
            .ClosePositionAsync(currencyPair.Symbol, MarginMode.Cross, positionSide);
        
        if (!result.Success)
        {
            NotificationManager.ShowNotification(result.Error);
        }
    }

    /// <summary>
    /// Reverses a position with a single market order of twice the absolute size on the opposite
    /// side. For example, a long of 3 becomes a sell of 6, which closes the 3 and opens a short of
    /// 3. The order is sized in lots and is not reduce-only, so it can go past the closing amount.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(
                TradeNotifications.Data_Position_Not_Found_Header,
                TradeNotifications.Data_Position_Not_Found_Message,
                NotificationType.Information);
            
            return;
        }

        var quantity = Math.Abs(position.Quantity) * 2;

        var orderSide = position.RealPositionSide == RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy;
        
        await PlaceMarketOrder(currencyPair, quantity, orderSide,
            TradingUnitType.Lot, currencyPair.MarketPrice, false);
    }

    /// <summary>
    /// Only futures pairs can change leverage, so other market types return without a request. The
    /// local Leverage is updated only after the exchange accepts the change, which keeps the two in
    /// step.
    /// </summary>
    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair.MarketType is not MarketType.Futures)
            return;

        var leverageResult = await _restClient.FuturesApi.Account
            .SetLeverageAsync(currencyPair.Symbol, 
                leverage, MarginMode.Cross);

        if (!leverageResult.Success)
        {
            NotificationManager.ShowNotification(leverageResult.Error);
            return;
        }

        currencyPair.Leverage = leverage;
    }

    /// <summary>
    /// Decides between take-profit and stop-loss from the position's side and the current book. For
    /// a long with bid 99.9 and ask 100.1, a target of 105 is a take profit, 95 is a stop loss, and
    /// 100 falls inside the spread and is rejected. For a short the checks are reversed, so a
    /// target below the bid is a take profit.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, 
        decimal targetPrice, decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(
                TradeNotifications.Data_Position_Not_Found_Header,
                TradeNotifications.Data_Position_Not_Found_Message,
                NotificationType.Information);

            return;
        }

        var s = position.RealPositionSide switch
        {
            RealPositionSide.Long =>
                targetPrice > bestAskPrice ? true :
                    targetPrice < bestBidPrice ? false : (bool?)null,

            RealPositionSide.Short =>
                targetPrice < bestBidPrice ? true :
                    targetPrice > bestAskPrice ? false : (bool?)null,
            
            _ => (bool?)null
        };

        if (s is null)
        {
            NotificationManager.ShowNotification(
                TradeNotifications.Data_Position_Not_Found_Header,
                TradeNotifications.Data_Position_Not_Found_Message,
                NotificationType.Information);
                
            return;
        }
        
        // s is true for a take profit and false for a stop loss. It chooses both the order type to
        // look up and which TP or SL price fields are filled below.
        var st = s == true ? CommonOrderType.TakeProfitMarket : CommonOrderType.StopLossMarket;
        
        var order = Orders.GetFirst(currencyPair, o => o.Type ==  st);

        // When shouldReopen is set, an existing TP/SL order of the same kind on this pair is
        // cancelled first, so the new order replaces it. Otherwise the old order is left in place.
        if (shouldReopen &&
            order is not null)
        {
            await CancelOrder(order);
        }
        
        // Converts the position size to contracts. For example, a position of 0.5 with a
        // ContractMultiplier of 0.1 gives 5 contracts, which covers the whole position.
        var quantity = Math.Abs(position.Quantity) / currencyPair.ContractMultiplier;

        var oSide = position.RealPositionSide == RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy;

        var posSide = position.RealPositionSide == RealPositionSide.Long
            ? PositionSide.Long
            : PositionSide.Short;
        
        // The trigger price and the order price both use targetPrice. Only the TP pair or the SL
        // pair is set, and the other pair stays null.
        var placeOrderResult = await _restClient.FuturesApi.Trading.PlaceTpSlOrderAsync(
            symbol: currencyPair.Symbol,
            side: oSide,
            marginMode: MarginMode.Cross,
            size: quantity,
            positionSide: posSide,
            tpTriggerPrice: s == true ? targetPrice : null,
            tpOrderPrice: s == true ? targetPrice : null,
            slTriggerPrice: s == true ? null : targetPrice,
            slOrderPrice: s == true ? null : targetPrice);
        
        if (!placeOrderResult.Success)
        {
            NotificationManager.ShowNotification(placeOrderResult.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrderResult, currencyPair);
    }

    /// <summary>
    /// A forced market order is handed to PlaceMarketOrder. Every other order is a cross-margin
    /// limit order at orderPrice. The requested quantity is divided by ContractMultiplier before
    /// ExchangeUtils.GetLotOrderQuantity turns it into the lot amount sent.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal orderPrice,
        decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        var side = operationType == TradingOperationType.Buy
            ? OrderSide.Buy
            : OrderSide.Sell;

        if (forceMarketOrder)
        {
            await PlaceMarketOrder(currencyPair, orderQuantity, side, unitType, marketPrice, reduceOnly);
            
            return;
        }

        // forceMarketOrder is always false by this point, because the true case returned above.
        var quantity = ExchangeUtils.GetLotOrderQuantity(
            currencyPair,
            operationType,
            unitType,
            orderQuantity / currencyPair.ContractMultiplier,
            orderPrice,
            marketPrice, forceMarketOrder);
            
        var placeOrderResult = await _restClient.FuturesApi.Trading
            .PlaceOrderAsync(
                symbol: currencyPair.Symbol,
                side: side, 
                type: OrderType.Limit,
                quantity: quantity,
                marginMode: MarginMode.Cross,
                price: orderPrice,
                reduceOnly: reduceOnly);
        
        if (!placeOrderResult.Success)
        {
            NotificationManager.ShowNotification(placeOrderResult.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrderResult, currencyPair);
    }

    /// <summary>
    /// Sizes the order with marketPrice as both the order price and the market price, with the
    /// market flag set, because a market order has no limit price of its own. The order side is
    /// mapped back to the operation type that GetLotOrderQuantity expects.
    /// </summary>
    private async Task PlaceMarketOrder(CurrencyPair cp, decimal orderQuantity,
        OrderSide side, TradingUnitType unitType, decimal marketPrice, bool? reduceOnly = null)
    {
        var quantity = ExchangeUtils.GetLotOrderQuantity(
            cp,
            side == OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell,
            unitType,
            orderQuantity / cp.ContractMultiplier,
            marketPrice,
            marketPrice, true);
            
        var placeMarketOrderResult = await _restClient.FuturesApi.Trading
            .PlaceOrderAsync(
                symbol: cp.Symbol,
                side: side, 
                type: OrderType.Market,
                quantity: quantity,
                marginMode: MarginMode.Cross,
                reduceOnly: reduceOnly);
        
        if (!placeMarketOrderResult.Success)
        {
            NotificationManager.ShowNotification(placeMarketOrderResult.Error);
            return;
        }
        
        // A successful order is added to the local Orders right away, without waiting for a
        // subscription update.
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeMarketOrderResult, cp);
    }
    
    /// <summary>
    /// Places a stop order as a BloFin trigger order that fires on the last price. Without isLimit,
    /// limitOffset stays null and no order price is sent.
    /// </summary>
    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice, 
        bool isLimit, decimal percentRange)
    {
        // Amounts not given in lots are converted with the market price and rounded to the pair's
        // lot precision. For example, 500 at a price of 25000 gives 0.02.
        var quantity = unitType == TradingUnitType.Lot
            ? orderQuantity
            : Math.Round(orderQuantity / marketPrice, 
                currencyPair.LotQuantityPrecision);
        
        var side = operationType == TradingOperationType.Buy
            ? OrderSide.Buy
            : OrderSide.Sell;

        decimal? limitOffset = null;
        if (isLimit)
        {
            // The limit price is offset from the stop price by percentRange percent. A buy goes
            // above the stop and a sell goes below it. For example, a stop at 100 with 1% gives 101
            // for a buy and 99 for a sell. The result is rounded to the stop price's own number
            // of fraction digits.
            decimal percentDifference = stopPrice * percentRange / 100;
            limitOffset = stopPrice + (operationType == TradingOperationType.Buy ? percentDifference : -percentDifference);
            limitOffset = Math.Round(limitOffset.Value, TradeUtilities.GetPrecisionFraction(stopPrice));
        }
        
        // The lot quantity is divided by ContractMultiplier here, so the request size is in
        // contracts, the same as the other order paths.
        var placeStopOrderResult = await _restClient.FuturesApi.Trading
            .PlaceTriggerOrderAsync(
                symbol: currencyPair.Symbol,
                side: side, 
                marginMode: MarginMode.Cross,
                triggerPrice: stopPrice,
                triggerPriceType: TriggerPriceType.Last,
                quantity: quantity / currencyPair.ContractMultiplier,
                orderPrice: limitOffset);
        
        if (!placeStopOrderResult.Success)
        {
            NotificationManager.ShowNotification(placeStopOrderResult.Error);
            return;
        }
        
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeStopOrderResult, currencyPair);
    }
}
