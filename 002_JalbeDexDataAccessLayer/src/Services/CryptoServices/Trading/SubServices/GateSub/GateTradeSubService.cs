using GateIo.Net.Enums;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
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
    private readonly ExchangeEnvironment _gateEnvironment;

    protected override CommonExchangeType ExchangeType => CommonExchangeType.Gate;

    protected override ExchangeEnvironment SpecialEnvironment => _gateEnvironment;

    private IGateIoRestClient? _restClient;
    private IGateIoSocketClient? _socketClient;

    protected override async Task InitializeService(CancellationToken ct)
    {
        // Clearing first lets a repeated initialize start from an empty state. With no active
        // key the service stays in this cleared state.
        await CleanAsync();

        var keyConfig = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
        if (keyConfig is null) return;

        (_restClient, _socketClient) = ECC.Gate(ExchangeClientVariant.ApiKey, keyConfig.Environment);
        // Assets, orders and positions load one after another, so the container is filled in that
        // order during start-up. The account streams start after that.
        await UpdateAssets(ct);
        await UpdateOrders();
        await UpdatePositions();

        await SubscriptionManager.StartSubscriptionsAsync(keyConfig.Environment);
    }

    private async Task UpdateAssets(CancellationToken ct)
    {
        var (spotInfoResult, futuresInfoResult) = await GetInitialInfo(ct);

        var assets = new List<Asset>();
        if (spotInfoResult is not null)
        {
            // The stable coin and the native currency are kept even at zero balance, so they
            // always get an entry. Every other spot asset is kept only if it has an available or
            // locked amount.
            assets.AddRange(spotInfoResult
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

        if (futuresInfoResult is not null)
        {
            // The stable coin and the native currency are always kept. Other futures assets are
            // kept only when the total or the available amount is non-zero.
            assets.AddRange(futuresInfoResult
                .Where(b => Str.Equals(b.Asset, Global.StableCoin) || Str.Equals(b.Asset, Global.NativeCurrency) ||
                            b.Total != 0 ||
                            b.Available != 0)
                .Select(b => new Asset
                {
                    ExchangeType = ExchangeType,
                    AccountType = CommonAccountType.Futures,
                    AssetName = b.Asset,
                    AvailableBalance = b.Available,
                    UnrealizedPnl = b.UnrealisedPnl,
                    WalletBalance = b.Total
                }));
        }

        // ToDictionary throws on a duplicate key. Spot and futures entries differ by account type,
        // but two balances with the same asset name in one account would throw here.
        foreach (var (key, asset) in assets.ToDictionary(
            a => new AssetKey(a.ExchangeType, a.AccountType, a.AssetName),
            _ => _))
        {
            Assets.Add(key, asset);
        }
    }

    private async Task UpdateOrders()
    {
        await UpdateOrdersWithTriggerOrders();
    }

    private async Task UpdateOrdersWithTriggerOrders()
    {
        var gateOrders = await GetOrders();

        // Orders are grouped by currency pair, and each group becomes one observable collection.
        var entryOrderOrders =
            gateOrders.PerpOrders
                .GroupBy(o => GetFuturesPair(o.Contract))
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => TradeMapper.ToCommon(g.Key, o))
                    )
                );

        // Trigger orders keep their trigger price as the order price.
        var stopEntryOrderOrders =
            gateOrders.PerpTriggerOrders
                .GroupBy(o => GetFuturesPair(o.Order.Contract))
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => TradeMapper.ToCommon(g.Key, o))
                    )
                );

        foreach (var orders in entryOrderOrders.Values.Concat(stopEntryOrderOrders.Values))
        {
            Orders.AddRange(orders);
        }
    }

    private async Task UpdatePositions()
    {
        var gatePositions = await GetPositions();
        foreach (var positions in gatePositions.FuturesPositions.Values)
        {
            Positions.AddRange(positions);
        }
    }

    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        var restClient = _restClient!;

        // Orders sharing an id are handled once, using the first order in the group.
        var orderGroup = orders
            .GroupBy(o => o.Id)
            .ToList();

        foreach (var group in orderGroup)
        {
            var order = group.First();

            // Only orders still open on the exchange are cancelled.
            if (order.OrderStatus is not (CommonOrderStatus.Active or CommonOrderStatus.Created or CommonOrderStatus.Untriggered)
                || !long.TryParse(order.Id, out var orderId))
            {
                continue;
            }

            // Spot orders are cancelled through the spot API. Futures trigger (stop) orders and
            // plain futures orders each have their own cancel call.
            if (order.CurrencyPair.MarketType == MarketType.Spot)
            {
                var orderCancelResult = await restClient.SpotApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.CurrencyPair.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, orderCancelResult);
            }
            else if (order.IsStopOrder())
            {
                var orderCancelResult = await restClient.PerpetualFuturesApi.Trading.CancelTriggerOrderAsync(SettlementAsset, orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.CurrencyPair.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, orderCancelResult);
            }
            else
            {
                var orderCancelResult = await restClient.PerpetualFuturesApi.Trading.CancelOrderAsync(SettlementAsset, orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.CurrencyPair.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, orderCancelResult);
            }
        }
    }

    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        // Every order known for the pair is cancelled.
        await CancelOrders(currencyPair, Orders.GetItems(currencyPair));
    }

    public override async Task CancelAllOrders()
    {
        // Every Gate order known locally is cancelled, pair by pair.
        foreach (var currencyPair in Orders.GetCurrencyPairs(p => p.Key.ExchangeType == ExchangeType))
        {
            await CancelOrders(currencyPair);
        }
    }

    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            return;
        }

        // A reduce-only market order (IOC at price 0) against the position closes it.
        if (position.Quantity > 0)
        {
            await PlaceOrderInternal(currencyPair, position.Quantity, OrderSide.Sell, true, 0);
        }
        else
        {
            var absoluteQuantity = Math.Abs(position.Quantity);

            await PlaceOrderInternal(currencyPair, absoluteQuantity, OrderSide.Buy, true, 0);
        }
    }

    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            return;
        }

        if (position.Leverage != 0)
        {
            await ChangeLeverage(currencyPair, (int)position.Leverage);
        }

        // Twice the position size on the other side closes it and opens the same size the other way.
        if (position.Quantity > 0)
        {
            await PlaceOrderInternal(currencyPair, position.Quantity * 2, OrderSide.Sell, orderPrice: 0);
        }
        else
        {
            await PlaceOrderInternal(currencyPair, Math.Abs(position.Quantity) * 2, OrderSide.Buy, orderPrice: 0);
        }
    }

    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        var restClient = _restClient!;

        var changeLeverageResult =
            await restClient.PerpetualFuturesApi.Trading.UpdatePositionLeverageAsync(SettlementAsset,
                currencyPair.Symbol,
                leverage);
        if (!changeLeverageResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Leverage change failed : {changeLeverageResult.Error}");
            return;
        }

        currencyPair.Leverage = leverage;
    }

    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice,
        decimal bestAskPrice, bool shouldReopen = false)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            return;
        }

        // Above the ask a long takes profit and a short stops its loss; below the bid the other
        // way round. A target inside the spread is refused.
        var isLong = position.Quantity > 0;
        bool isTakeProfit;
        if (targetPrice > bestAskPrice)
        {
            isTakeProfit = isLong;
        }
        else if (targetPrice < bestBidPrice)
        {
            isTakeProfit = !isLong;
        }
        else
        {
            NotificationManager.ShowNotification(TradingConstants.PositionStrings.StopLossTakeProfitErrorDefaultTitle,
                TradingConstants.PositionStrings.PriceEqualToMarketUseTrailingStopLoss, NotificationType.Warning);
            return;
        }

        var orderType = isTakeProfit ? CommonOrderType.TakeProfitMarket : CommonOrderType.StopLossMarket;
        var orders = Orders.GetItems(currencyPair, o => o.Type == orderType);

        // With reopen set, the existing order of the kind is moved to the new price; otherwise a
        // new one is added next to it.
        if (shouldReopen && orders.Count > 0)
        {
            await Task.WhenAll(orders.Select(async order => await ModifyPositionOrder(currencyPair, order, position, targetPrice,
                shouldReopen)));
            return;
        }

        await PlacePositionTriggerOrder(currencyPair, position, targetPrice);
    }

    private async Task ModifyPositionOrder(CurrencyPair currencyPair, Order order, Position position,
        decimal orderPrice,
        bool shouldReopen = false)
    {
        var restClient = _restClient!;

        if (!long.TryParse(order.Id, out var orderId))
        {
            return;
        }

        var cancelResult =
            await restClient.PerpetualFuturesApi.Trading.CancelTriggerOrderAsync(SettlementAsset, orderId);
        if (!cancelResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to modify tp price : {cancelResult.Error}");
            return;
        }

        TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);

        await PlacePositionTriggerOrder(currencyPair, position, orderPrice);
    }

    /// <summary>
    /// A trigger order that closes the whole position at market once the price crosses the
    /// target: upwards for a target above the market, downwards for one below.
    /// </summary>
    private async Task PlacePositionTriggerOrder(CurrencyPair currencyPair, Position position, decimal orderPrice)
    {
        var restClient = _restClient!;
        var side = position.Quantity > 0 ? OrderSide.Sell : OrderSide.Buy;
        var triggerType = orderPrice >= currencyPair.MarketPrice ? TriggerType.GreaterThanOrEqual : TriggerType.LessThanOrEqual;

        var placeOrderResult =
            await restClient.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(
                SettlementAsset,
                currencyPair.Symbol, side, 0,
                triggerType, orderPrice, 0, closePosition: true,
                priceType: PriceType.MarkPrice, timeInForce: TimeInForce.ImmediateOrCancel);

        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to modify tp price : {placeOrderResult.Error}");
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrderResult, currencyPair);
    }

    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null,
        bool forceMarketOrder = false)
    {
        // Buys go through the long entry and sells through the short entry; an exit is a
        // reduce-only order on the same side.
        if (operationType is TradingOperationType.Buy)
        {
            await PlaceLongOrder(currencyPair, unitType, orderPrice, marketPrice, orderQuantity, reduceOnly ?? false,
                forceMarketOrder);
        }
        else
        {
            await PlaceShortOrder(currencyPair, unitType, orderPrice, marketPrice, orderQuantity, reduceOnly ?? false,
                forceMarketOrder);
        }
    }

    private async Task PlaceOrderInternal(CurrencyPair currencyPair, decimal orderQuantity, OrderSide side,
        bool? reduceOnly = null, decimal? orderPrice = null)
    {
        var restClient = _restClient!;

        // Futures sizes are whole contracts. A price of 0 is a market order, sent IOC; a limit
        // order rests until cancelled.
        var orderResult = await restClient.PerpetualFuturesApi.Trading.PlaceOrderAsync(
            SettlementAsset, currencyPair.Symbol, side,
            ToContracts(currencyPair, orderQuantity), orderPrice,
            reduceOnly: reduceOnly,
            timeInForce: orderPrice is 0 ? TimeInForce.ImmediateOrCancel : TimeInForce.GoodTillCancel);

        if (!orderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Order placement failed : {orderResult.Error}");
            NotificationManager.ShowNotification(orderResult.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResult, currencyPair);
    }

    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, stopPrice,
            marketPrice, !isLimit);

        // A limit stop rests percentRange beyond its trigger, above it for a buy and below it for
        // a sell; a market stop has no limit price.
        if (operationType is TradingOperationType.Buy)
        {
            var orderPrice = isLimit ? stopPrice * (1 + percentRange / 100) : 0;

            await PlaceStopLongOrder(currencyPair, unitType, operationType, quantity, stopPrice, marketPrice,
                orderPrice);
        }
        else
        {
            var orderPrice = isLimit ? stopPrice * (1 - percentRange / 100) : 0;

            await PlaceStopShortOrder(currencyPair, unitType, operationType, quantity, stopPrice,
                orderPrice);
        }
    }

    private async Task PlaceStopLongOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal bestBidPrice,
        decimal orderPrice)
    {
        var restClient = _restClient!;

        // A buy stop fires when the price rises to the stop, or falls to it when the stop lies
        // below the market.
        var placeOrderResult =
            await restClient.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(
                SettlementAsset,
                currencyPair.Symbol,
                OrderSide.Buy,
                ToContracts(currencyPair, orderQuantity),
                stopPrice >= bestBidPrice ? TriggerType.GreaterThanOrEqual : TriggerType.LessThanOrEqual,
                stopPrice,
                orderPrice
            );

        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to fix stop order : {placeOrderResult.Error}");
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrderResult, currencyPair);
    }

    private async Task PlaceStopShortOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice,
        decimal orderPrice)
    {
        var restClient = _restClient!;

        var placeOrderResult =
            await restClient.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(
                SettlementAsset,
                currencyPair.Symbol,
                OrderSide.Sell,
                ToContracts(currencyPair, orderQuantity),
                TriggerType.LessThanOrEqual,
                stopPrice,
                orderPrice
            );

        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to stop order : {placeOrderResult.Error}");
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrderResult, currencyPair);
    }
}
