/*
 * Keeps one exchange account's balances, open orders, stop orders and futures positions in the
 * shared trading state, and sends cancel, close, reverse, leverage, stop and TP/SL orders to it
 * through the GateIo.Net REST client. InitializeService creates the REST and socket clients and
 * then loads assets, orders and positions in that order. Loaded data is grouped or keyed by
 * currency pair and handed to the base class's UpdateAssets, UpdateOrders, UpdateStopOrders and
 * UpdatePositions. Order actions write nothing to that state: they place or cancel orders and log
 * any failed call.
 */
using GateIo.Net.Enums;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using Microsoft.Extensions.Logging;
using CurrencyPair = JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair;
using GateOrderStatus = GateIo.Net.Enums.OrderStatus;
using GateTimeInForce = GateIo.Net.Enums.TimeInForce;
using GateTriggerOrderStatus = GateIo.Net.Enums.FuturesTriggerOrderStatus;
using PositionModeV4 = GateIo.Net.Enums.PositionMode;
using PriceComparison = GateIo.Net.Enums.TriggerType;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

public partial class GateTradeSubService(
    GateSubscriptionManager gateSubscriptionManager,
    TradingInformationContainer tradingInformationContainer,
    ECC ecc,
    ExchangeInfoService exchangeInfoService,
    SpotPositionsService spotPositionsService,
    PriceUpdater priceUpdater,
    ExchangeWarmUpService exchangeWarmUpService,
    ConnectionsConfigurationService connectionsConfigurationService,
    TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
    IHandlingNotificationManager notificationManager,
    ILogger<GateTradeSubService> logger)
    : TradeSubServiceBase(gateSubscriptionManager, tradingInformationContainer, ecc, exchangeInfoService,
        spotPositionsService,
        priceUpdater,
        exchangeWarmUpService, connectionsConfigurationService, tradeSubServiceOperationsHelper, notificationManager,
        logger)
{
    /// <summary>
    /// Passed to ECC.Gate when the clients are built and returned by SpecialEnvironment, so both
    /// use the same environment value.
    /// </summary>
    private readonly ExchangeEnvironment? _gateEnvironment;

    protected override CommonExchangeType ExchangeType => CommonExchangeType.Gate;

    protected override ExchangeEnvironment? SpecialEnvironment => _gateEnvironment;

    /// <summary>
    /// Set only in InitializeService. Every trading method below dereferences it with !, so each
    /// relies on initialization having run first.
    /// </summary>
    private IGateIoRestClient? _restClient;
    private IGateIoSocketClient? _socketClient;

    /// <summary>
    /// The clients are assigned before the three loads, which run one after another rather than in
    /// parallel.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct)
    {
        (_restClient, _socketClient) = ECC.Gate(ExchangeClientVariant.ApiKey, _gateEnvironment);
        // Assets load before orders and positions, so balances are in place when the other loads
        // fill in.
        await UpdateAssets(ct);
        await UpdateOrders();
        await UpdatePositions();
    }

    /// <summary>
    /// Builds one list of spot and contract balances and replaces the asset state with it, keyed by
    /// exchange, account type and asset name.
    /// </summary>
    private async Task UpdateAssets(CancellationToken ct)
    {
        // Either result may be null, and its account type is then left out of the list.
        var (spotInfoResult, futuresInfoResult) = await GetInitialInfo(ct);

        var assets = new List<Asset>();
        if (spotInfoResult is not null)
        {
            // The stable coin and the native currency are always kept, even at zero, so they
            // always show. Any other asset is kept only if it is available or locked.
            // WalletBalance adds both parts: 3 available and 2 locked give 5.
            assets.AddRange(spotInfoResult.Balances
                .Where(b => Str.Equals(b.Asset, Global.StableCoin) || Str.Equals(b.Asset, Global.NativeCurrency) ||
                            b.Available != 0 ||
                            b.Locked != 0)
                .Select(b => new Asset
                {
                    ExchangeType = ExchangeType,
                    AccountType = CommonAccountType.Spot,
                    AssetName = b.Asset,
                    AvailableBalance = b.Available,
                    UnrealizedPnl = 0,
                    WalletBalance = b.Available + b.Locked
                }));
        }

        // For contract balances the wallet figure is the reported Total and the unrealized PnL is
        // carried over. Spot balances always get a PnL of 0.
        if (futuresInfoResult is not null)
        {
            // An asset is kept here if it is the stable coin or native currency, or if its Total
            // or Available is not zero.
            assets.AddRange(futuresInfoResult
                .Where(b => Str.Equals(b.Asset, Global.StableCoin) || Str.Equals(b.Asset, Global.NativeCurrency) ||
                            b.Total != 0 ||
                            b.Available != 0)
                .Select(b => new Asset
                {
                    ExchangeType = ExchangeType,
                    AccountType = CommonAccountType.Contract,
                    AssetName = b.Asset,
                    AvailableBalance = b.Available,
                    UnrealizedPnl = b.UnrealisedPnl,
                    WalletBalance = b.Total
                }));
        }

        // The same asset name can appear once as Spot and once as Contract because AccountType is
        // part of the key. A name repeated within one account type would make ToDictionary throw.
        UpdateAssets(assets.ToDictionary(
            a => new AssetKey(a.ExchangeType, a.AccountType, a.AssetName),
            _ => _));
    }

    /// <summary>
    /// Delegates to the method that loads regular and trigger orders together.
    /// </summary>
    private async Task UpdateOrders()
    {
        await UpdateOrdersWithTriggerOrders();
    }

    /// <summary>
    /// Merges pre-grouped orders with four fetched lists, each grouped by currency pair, and issues
    /// one update for spot orders, one for futures orders and one for stop orders.
    /// </summary>
    private async Task UpdateOrdersWithTriggerOrders()
    {
        // The result carries both ready-keyed dictionaries (SpotOrders, FuturesOrders,
        // FuturesStopOrders) and raw lists that still have to be grouped here.
        var gateOrders = await GetOrders();

        // Orders are grouped by currency pair, and each group becomes one observable collection.
        var entryOrders =
            gateOrders.OrderOrders
                .GroupBy(o => GetSpotPair(o.Symbol))
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => TradeMapper.ToCommon(g.Key, o))
                    )
                );

        // Spot trigger orders are keyed by their spot pair, the same way as the regular spot
        // orders above.
        var stopEntryOrders =
            gateOrders.TriggerOrders
                .GroupBy(o => GetSpotPair(o.Symbol))
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => TradeMapper.ToCommon(g.Key, o))
                    ));

        // Perpetual orders are keyed by the futures pair built from their contract name, not from
        // a spot symbol.
        var entryOrderOrders =
            gateOrders.PerpOrders
                .GroupBy(o => GetFuturesPair(o.Contract))
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => TradeMapper.ToCommon(g.Key, o))
                    )
                );

        // Perpetual trigger orders wrap the underlying order, so the contract is read from
        // o.Order.
        var stopEntryOrderOrders =
            gateOrders.PerpTriggerOrders
                .GroupBy(o => GetFuturesPair(o.Order.Contract))
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => TradeMapper.ToCommon(g.Key, o))
                    )
                );

        // Only Spot-market keys from SpotOrders are kept. If a pair also appears in entryOrders,
        // ToDictionary throws on the duplicate key.
        UpdateOrders(
            gateOrders.SpotOrders.Where(k => k.Key.MarketType == MarketType.Spot).Concat(entryOrders)
                .ToDictionary(k => k.Key, v => v.Value));

        // Same merge for futures: only Futures-market keys from FuturesOrders plus the grouped
        // perpetual orders.
        UpdateOrders(
            gateOrders.FuturesOrders.Where(k => k.Key.MarketType == MarketType.Futures).Concat(entryOrderOrders)
                .ToDictionary(k => k.Key, v => v.Value));

        // Stop orders from all three sources go through a single update, so spot and futures
        // trigger orders share one dictionary and must not collide on a pair.
        UpdateStopOrders(
            gateOrders.FuturesStopOrders.Where(k => k.Key.MarketType == MarketType.Futures)
                .Concat(stopEntryOrders)
                .Concat(stopEntryOrderOrders)
                .ToDictionary(k => k.Key, v => v.Value));
    }

    /// <summary>
    /// Positions come already keyed by pair. They are copied into a new dictionary before being
    /// handed to the base update.
    /// </summary>
    private async Task UpdatePositions()
    {
        var gatePositions = await GetPositions();
        UpdatePositions(
            gatePositions.FuturesPositions.ToDictionary(k => k.Key, v => v.Value));
    }

    /// <summary>
    /// The currencyPair argument is not read. Each order's own CurrencyPair picks the cancel call.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        var restClient = _restClient!;

        // Orders sharing an Id are handled once, using the first order in the group.
        var orderGroup = orders
            .GroupBy(o => o.Id)
            .ToList();

        // A failed cancel is only logged, and the loop goes on to the next group.
        foreach (var group in orderGroup)
        {
            var order = group.First();
            var orderId = order.Id;

            // A zero quantity is filled from the exchange before the status check. If that lookup
            // fails, the quantity stays 0.
            if (order.Quantity == 0)
            {
                var orderInfoResult = await restClient.UnifiedApi.Trading.GetLoanOrderAsync(orderId);
                if (orderInfoResult.Success)
                {
                    // This writes into the caller's Order object, so the change is visible outside
                    // this method.
                    order.Quantity = orderInfoResult.Data.Quantity;
                }
            }

            // Only orders that are active, created (queuing) or waiting for their trigger are sent
            // for cancellation. Every other status is skipped.
            if (order.OrderStatus is not CommonOrderStatus.Active and not CommonOrderStatus.Created and not CommonOrderStatus.Untriggered)
            {
                continue;
            }

            // Plain spot orders use the loan-order cancel. Spot stop orders and all futures orders
            // use the general cancel by Id.
            if (order.CurrencyPair.MarketType == MarketType.Spot && !order.IsStopOrder())
            {
                var orderCancelResult = await restClient.UnifiedApi.Trading.CancelLoanOrderAsync(orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.CurrencyPair.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
            }
            else
            {
                var orderCancelResult = await restClient.UnifiedApi.Trading.CancelOrderAsync(orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.CurrencyPair.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
            }
        }
    }

    /// <summary>
    /// Cancels all orders for one symbol in a single request.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        var restClient = _restClient!;
        // The pair's symbol is Gate's own name ("ABC_USDT").
        var symbol = currencyPair.Symbol;

        var orderCancelResult =
            await restClient.UnifiedApi.Trading.CancelOrdersAsync(symbol);

        // A call that succeeds but cancels nothing is logged as a failure too. In that case Error
        // is null and the message part is empty.
        if (!orderCancelResult.Success || orderCancelResult.Data.Cancelled.Count() == 0)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Orders cancelling failed : {orderCancelResult.Error?.Message}");
        }
    }

    /// <summary>
    /// Same pattern as the per-pair cancel, but across every symbol.
    /// </summary>
    public override async Task CancelAllOrders()
    {
        var restClient = _restClient!;

        var orderCancelResult =
            await restClient.UnifiedApi.Trading.CancelAllOrdersAsync();

        // An empty result list counts as failure, just as an unsuccessful call does.
        if (!orderCancelResult.Success || orderCancelResult.Data.Count() == 0)
        {
            Logger.LogError(
                $"[GATE] Orders cancelling failed : {orderCancelResult.Error?.Message}");
        }
    }

    /// <summary>
    /// Closes the first stored position for the pair with an opposite-side order that has
    /// closePosition set. Without a position it returns at once.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            return;
        }

        var restClient = _restClient!;

        // A long position sells its quantity. Any other quantity, including 0, takes the buy
        // branch.
        if (position.Quantity > 0)
        {
            // The result is discarded, so a failed close is not logged.
            _ = await restClient.UnifiedApi.Trading.CreateOrderAsync(
                contractType: GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol: currencyPair.Symbol,
                side: OrderSide.Sell,
                type: FuturesOrderType.Limit,
                 quantity: position.Quantity,
                closePosition: true);
        }
        else
        {
            // A short position is stored as a negative quantity. For example, -4 is bought back as
            // 4.
            var absoluteQuantity = Math.Abs(position.Quantity);

            _ = await restClient.UnifiedApi.Trading.CreateOrderAsync(
                contractType: GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol: currencyPair.Symbol,
                side: OrderSide.Buy,
                type: FuturesOrderType.Limit,
                quantity: absoluteQuantity,
                closePosition: true);
        }
    }

    /// <summary>
    /// Flips the position in one order of twice its size. For a long of 3 it sells 6: 3 close the
    /// long and 3 open a short.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            return;
        }

        // The position's own leverage is applied again before reversing. A zero value is skipped.
        if (position.Leverage != 0)
        {
            // The leverage call runs and finishes before the reversing order is sent.
            await ChangeLeverage(currencyPair, (int)position.Leverage);
        }

        if (position.Quantity > 0)
        {
            // No price or time-in-force is passed, so the order goes out with PlaceOrderInternal's
            // defaults: a null price and immediate-or-cancel.
            await PlaceOrderInternal(currencyPair, position.Quantity * 2, OrderSide.Sell);
        }
        else
        {
            await PlaceOrderInternal(currencyPair, Math.Abs(position.Quantity) * 2, OrderSide.Buy);
        }
    }

    /// <summary>
    /// Sets leverage for the pair's USDT futures contract with the DualLong position mode. A
    /// failure is only logged and not returned to the caller.
    /// </summary>
    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        var restClient = _restClient!;
        var symbol = currencyPair.Symbol;

        var changeLeverageResult =
            await restClient.UnifiedApi.Trading.SetLeverageAsync(GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol,
                PositionModeV4.DualLong,
                leverage);
        if (!changeLeverageResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Leverage change failed : {changeLeverageResult.Error}");
            return;
        }
    }

    /// <summary>
    /// Both target prices come from the helper before the position check, so they are computed even
    /// when there is no position and the method returns. bestBidPrice and bestAskPrice are not used
    /// in this body.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice,
        decimal bestAskPrice, bool shouldReopen = false)
    {
        var (stopLoss, takeProfit) =
            TradeSubServiceOperationsHelper.CalculateTpSlPrice(
                currencyPair, targetPrice, shouldReopen);

        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            return;
        }

        // Every stop order of this pair is taken.
        var orders = Orders.GetItems(currencyPair, o => o.IsStopOrder());

        // All stop-loss orders are replaced at once, and the take-profit orders start only after
        // every stop-loss task has finished.
        await Task.WhenAll(orders.Where(o => o.Type is CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit)
            .Select(async order => await ModifyPositionOrder(currencyPair, order, position, stopLoss,
                shouldReopen)));

        // Take-profit orders get the takeProfit price but are otherwise handled the same way as
        // stop-loss orders.
        await Task.WhenAll(orders.Where(o => o.Type is CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit)
            .Select(async order => await ModifyPositionOrder(currencyPair, order, position, takeProfit,
                shouldReopen)));
    }

    /// <summary>
    /// Replaces an order by cancelling it and placing a new limit order at orderPrice with the old
    /// order's quantity. shouldReopen is not read.
    /// </summary>
    private async Task ModifyPositionOrder(CurrencyPair currencyPair, Order order, Position position,
        decimal orderPrice,
        bool shouldReopen = false)
    {
        var restClient = _restClient!;

        // The cancel must succeed before anything is placed, so a failed cancel leaves the old
        // order in place.
        var cancelResult =
            await restClient.UnifiedApi.Trading.CancelOrderAsync(
                GateIo.Net.Enums.ContractType.UsdtFutures, order.Id);
        if (!cancelResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to modify tp price : {cancelResult.Error}");
            return;
        }

        // The new order trades against the position: a long closes with a sell, and a short or
        // zero quantity with a buy.
        var side = position.Quantity > 0 ? OrderSide.Sell : OrderSide.Buy;

        var placeOrderResult =
            await restClient.UnifiedApi.Trading.CreateOrderAsync(
                GateIo.Net.Enums.ContractType.UsdtFutures,
                currencyPair.Symbol, side,
                FuturesOrderType.Limit, order.Quantity, orderPrice);

        // If the cancel succeeded but this placement fails, the old order is gone and nothing
        // replaces it. Only the log records this.
        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to modify tp price : {placeOrderResult.Error}");
            return;
        }
    }

    /// <summary>
    /// reduceOnly set to true selects the exit path. null or false selects an entry through the
    /// long or short helper, chosen by operationType.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null,
        bool forceMarketOrder = false)
    {
        OrderSide side;

        // An entry is any order not marked reduce-only; it defaults reduceOnly to false. Exits
        // pass it on as given.
        if (reduceOnly is not true)
        {
            if (operationType == TradingOperationType.Buy)
            {
                // Only null or false reaches this point, so reduceOnly ?? false always passes
                // false.
                await PlaceLongOrder(currencyPair, unitType, orderPrice, marketPrice, orderQuantity, reduceOnly ?? false,
                    forceMarketOrder);
                return;
            }
            else
            {
                await PlaceShortOrder(currencyPair, unitType, orderPrice, marketPrice, orderQuantity, reduceOnly ?? false,
                    forceMarketOrder);
                return;
            }
        }
        else
        {
            // An exit trades on the side it is given: a long closes with a sell, a short with a
            // buy.
            if (operationType == TradingOperationType.Sell)
            {
                side = OrderSide.Sell;
            }
            else
            {
                side = OrderSide.Buy;
            }

            // The quantity is taken in lots as an entry's is. forceMarketOrder sends a price of 0.
            // Otherwise the order price is sent and the order rests, as an entry does.
            orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity,
                orderPrice, marketPrice, forceMarketOrder);
            // The time-in-force follows forceMarketOrder: immediate-or-cancel with price 0, or
            // good-till-cancel at orderPrice.
            await PlaceOrderInternal(currencyPair, orderQuantity, side, reduceOnly, forceMarketOrder ? 0 : orderPrice,
                forceMarketOrder ? GateTimeInForce.ImmediateOrCancel : GateTimeInForce.GoodTillCancel);
        }
    }

    /// <summary>
    /// Sends one USDT-futures limit order. With the default null price and immediate-or-cancel, any
    /// part not matched at once is dropped.
    /// </summary>
    private async Task PlaceOrderInternal(CurrencyPair currencyPair, decimal orderQuantity, OrderSide side,
        bool? reduceOnly = null, decimal? orderPrice = null, GateTimeInForce timeInForce = GateTimeInForce.ImmediateOrCancel)
    {
        var restClient = _restClient!;

        // Orders here are immediate-or-cancel on USDT futures unless the caller lets a limit order
        // rest, so by default any part that does not fill at once does not rest on the book.
        var orderResult = await restClient.UnifiedApi.Trading.CreateOrderAsync(
            GateIo.Net.Enums.ContractType.UsdtFutures, currencyPair.Symbol, side,
            FuturesOrderType.Limit, orderQuantity, orderPrice,
            reduceOnly: reduceOnly, timeInForce: timeInForce);

        // Failures are only logged, so callers such as ReversePosition cannot tell whether the
        // order was placed.
        if (!orderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Order placement failed : {orderResult.Error}");
            return;
        }
    }

    /// <summary>
    /// Turns a stop request into a price-triggered order. For a limit, the order price is offset
    /// from the stop by percentRange. An operation type other than Buy or Sell places nothing.
    /// </summary>
    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        if (operationType is TradingOperationType.Buy)
        {
            // A buy limit sits above the stop: a stop of 100 with percentRange 0.01 gives 101.
            // Without isLimit the order price equals the stop.
            var orderPrice = isLimit ? stopPrice * (1 + percentRange) : stopPrice;

            // marketPrice is passed into the parameter named bestBidPrice, so the trigger
            // direction is judged against it.
            await PlaceStopLongOrder(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice,
                orderPrice);
        }
        else if (operationType is TradingOperationType.Sell)
        {
            // A sell limit sits below the stop: a stop of 100 with percentRange 0.01 gives 99.
            var orderPrice = isLimit ? stopPrice * (1 - percentRange) : stopPrice;

            await PlaceStopShortOrder(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice,
                orderPrice);
        }
    }

    /// <summary>
    /// unitType and operationType are not read, and orderQuantity is sent as given, with no lot
    /// conversion.
    /// </summary>
    private async Task PlaceStopLongOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal bestBidPrice,
        decimal orderPrice)
    {
        var symbol = currencyPair.Symbol;
        var restClient = _restClient!;

        // A long stop entry buys once the price rises to stopPrice, or falls to it when it lies
        // below bestBidPrice.
        var placeOrderResult =
            await restClient.UnifiedApi.Trading.CreatePriceTriggeredOrderAsync(
                GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol,
                OrderSide.Buy,
                orderQuantity,
                FuturesOrderType.Limit,
                bestBidPrice > stopPrice ? PriceComparison.LessThanOrEqual : PriceComparison.GreaterThanOrEqual,
                stopPrice,
                orderPrice
            );

        // A rejected order is only logged, and the method returns normally.
        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to fix stop order : {placeOrderResult.Error}");
            return;
        }
    }

    /// <summary>
    /// Mirrors the long stop with a sell side and the same comparison rule.
    /// </summary>
    private async Task PlaceStopShortOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice,
        decimal orderPrice)
    {
        var symbol = currencyPair.Symbol;
        var restClient = _restClient!;

        // A short stop entry sells once the price falls to stopPrice, or rises to it when it does
        // not lie below marketPrice.
        var placeOrderResult =
            await restClient.UnifiedApi.Trading.CreatePriceTriggeredOrderAsync(
                GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol,
                OrderSide.Sell,
                orderQuantity,
                FuturesOrderType.Limit,
                marketPrice > stopPrice ? PriceComparison.LessThanOrEqual : PriceComparison.GreaterThanOrEqual,
                stopPrice,
                orderPrice
            );

        // The outcome is only logged, and nothing is returned to the caller.
        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to stop order : {placeOrderResult.Error}");
            return;
        }
    }
}
