using GateIo.Net.Enums;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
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
    private readonly ExchangeEnvironment? _gateEnvironment;

    protected override CommonExchangeType ExchangeType => CommonExchangeType.Gate;

    protected override ExchangeEnvironment? SpecialEnvironment => _gateEnvironment;

    private IGateIoRestClient? _restClient;
    private IGateIoSocketClient? _socketClient;

    protected override async Task InitializeService(CancellationToken ct)
    {
        (_restClient, _socketClient) = ECC.Gate(ExchangeClientVariant.ApiKey, _gateEnvironment);
        // Assets, orders and positions load one after another, so the container is filled in that
        // order during start-up.
        await UpdateAssets(ct);
        await UpdateOrders();
        await UpdatePositions();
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
        TradingInformationContainer.UpdateAssets(assets.ToDictionary(
            a => new AssetKey(a.ExchangeType, a.AccountType, a.AssetName),
            _ => _));
    }

    private async Task UpdateOrders()
    {
        await UpdateOrdersWithTriggerOrders();
    }

    private async Task UpdateOrdersWithTriggerOrders()
    {
        var gateOrders = await GetOrders();

        // Orders are grouped by currency pair, and each group becomes one observable collection.
        // The ! on Id assumes every returned order carries an id.
        var entryOrders =
            gateOrders.OrderOrders
                .GroupBy(o => o.CurrencyPair)
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => new Order
                        {
                            ExchangeType = CommonExchangeType.Gate,
                            Symbol = o.CurrencyPair.Name,
                            OrderType = TradingOperationType.Entry,
                            OrderId = o.Id!,
                            OrderPrice = o.Price ?? 0,
                            OrderQuantity = o.Amount ?? 0,
                            ReduceOnly = o.IsReduceOnly,
                            Status = o.Status == GateOrderStatus.Open ? OrderStatus.Open : OrderStatus.Done,
                            CreationTime = o.CreationTime
                        })
                    )
                );

        // Trigger orders are stored as StopEntry. Their price is the trigger price, not the limit
        // price, and it falls back to 0 when the trigger is absent.
        var stopEntryOrders =
            gateOrders.TriggerOrders
                .GroupBy(o => o.CurrencyPair)
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => new Order
                        {
                            ExchangeType = CommonExchangeType.Gate,
                            Symbol = o.CurrencyPair.Name,
                            OrderType = TradingOperationType.StopEntry,
                            OrderId = o.Id!,
                            OrderPrice = o.Trigger?.Price ?? 0,
                            OrderQuantity = o.OrderDetails?.Amount ?? 0,
                            ReduceOnly = o.OrderDetails?.IsReduceOnly ?? false,
                            Status = o.Status == GateTriggerOrderStatus.Open ? OrderStatus.Open : OrderStatus.Done,
                            CreationTime = o.CreationTime
                        })
                    ));

        var entryOrderOrders =
            gateOrders.PerpOrders
                .GroupBy(o => o.CurrencyPair)
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => new Order
                        {
                            ExchangeType = CommonExchangeType.Gate,
                            Symbol = o.CurrencyPair.Name,
                            OrderType = TradingOperationType.Entry,
                            OrderId = o.Id!,
                            OrderPrice = o.Price ?? 0,
                            OrderQuantity = Math.Abs(o.Quantity ?? 0),
                            ReduceOnly = o.IsReduceOnly,
                            Status = o.Status == GateOrderStatus.Open ? OrderStatus.Open : OrderStatus.Done,
                            CreationTime = o.CreationTime
                        })
                    )
                );

        var stopEntryOrderOrders =
            gateOrders.PerpTriggerOrders
                .GroupBy(o => o.CurrencyPair)
                .ToDictionary(
                    g => g.Key,
                    g => new EnhancedObservableCollection<Order>(
                        g.Select(o => new Order
                        {
                            ExchangeType = CommonExchangeType.Gate,
                            Symbol = o.CurrencyPair.Name,
                            OrderType = TradingOperationType.StopEntry,
                            OrderId = o.Id!,
                            OrderPrice = o.Trigger?.Price ?? 0,
                            OrderQuantity = Math.Abs(o.Initial?.Quantity ?? 0),
                            ReduceOnly = o.Initial?.IsReduceOnly ?? false,
                            Status = o.Status == GateTriggerOrderStatus.Open ? OrderStatus.Open : OrderStatus.Done,
                            CreationTime = o.CreationTime
                        })
                    )
                );

        // Only Spot-account entries are taken from SpotOrders before merging. ToDictionary throws
        // if a key appears in both sources.
        TradingInformationContainer.UpdateOrders(
            gateOrders.SpotOrders.Where(k => k.Key.AccountType == CommonAccountType.Spot).Concat(entryOrders)
                .ToDictionary(k => k.Key, v => v.Value));

        TradingInformationContainer.UpdateOrders(
            gateOrders.FuturesOrders.Where(k => k.Key.AccountType == CommonAccountType.Futures).Concat(entryOrderOrders)
                .ToDictionary(k => k.Key, v => v.Value));

        // Futures stop orders, spot trigger orders and perpetual trigger orders all merge into one
        // stop-order map, so a key repeated across them throws.
        TradingInformationContainer.UpdateStopOrders(
            gateOrders.FuturesStopOrders.Where(k => k.Key.AccountType == CommonAccountType.Futures)
                .Concat(stopEntryOrders)
                .Concat(stopEntryOrderOrders)
                .ToDictionary(k => k.Key, v => v.Value));
    }

    private async Task UpdatePositions()
    {
        var gatePositions = await GetPositions();
        TradingInformationContainer.UpdatePositions(
            gatePositions.FuturesPositions.ToDictionary(k => k.Key, v => v.Value));
    }

    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        var restClient = _restClient!;

        // Orders sharing an OrderId are handled once, using the first order in the group.
        var orderGroup = orders
            .GroupBy(o => o.OrderId)
            .ToList();

        foreach (var group in orderGroup)
        {
            var order = group.First();
            var orderId = order.OrderId;

            // A zero quantity is filled in from the exchange before the status check. This changes
            // the caller's Order object, even for orders that are then skipped.
            if (order.OrderQuantity == 0)
            {
                var orderInfoResult = await restClient.UnifiedApi.Trading.GetLoanOrderAsync(orderId);
                if (orderInfoResult.Success)
                {
                    order.OrderQuantity = orderInfoResult.Data.Quantity;
                }
            }

            // Only orders that are Open, Queuing or Confirmed are sent for cancellation. Every
            // other status is skipped.
            if (order.Status is not OrderStatus.Open and not OrderStatus.Queuing and not OrderStatus.Confirmed)
            {
                continue;
            }

            // Plain spot orders go to the loan-order cancel call. Spot stop orders and all
            // non-spot orders go to the general cancel call.
            if (order.ContractType == ContractType.Spot &&
                order.OrderType is not TradingOperationType.StopEntry and not TradingOperationType.StopLoss)
            {
                var orderCancelResult = await restClient.UnifiedApi.Trading.CancelLoanOrderAsync(orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
            }
            else
            {
                var orderCancelResult = await restClient.UnifiedApi.Trading.CancelOrderAsync(orderId);
                if (!orderCancelResult.Success)
                {
                    Logger.LogError(
                        $"[GATE][{order.Symbol}] Order cancel failed : {orderCancelResult.Error}");
                }
            }
        }
    }

    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        var restClient = _restClient!;
        // An underscore is inserted before the stable coin suffix. With a stable coin X, "ABCX"
        // becomes "ABC_X". Replace changes every occurrence, not only the suffix.
        var symbol = currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin);

        var orderCancelResult =
            await restClient.UnifiedApi.Trading.CancelOrdersAsync(symbol);

        // An empty cancelled list is also logged as a failure, so a pair with no open orders
        // produces an error entry.
        if (!orderCancelResult.Success || orderCancelResult.Data.Cancelled.Count() == 0)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Orders cancelling failed : {orderCancelResult.Error?.Message}");
        }
    }

    public override async Task CancelAllOrders()
    {
        var restClient = _restClient!;

        var orderCancelResult =
            await restClient.UnifiedApi.Trading.CancelAllOrdersAsync();

        // An empty result is logged as a failure too, even when the call itself succeeded.
        if (!orderCancelResult.Success || orderCancelResult.Data.Count() == 0)
        {
            Logger.LogError(
                $"[GATE] Orders cancelling failed : {orderCancelResult.Error?.Message}");
        }
    }

    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        // Only UsdTMargin positions of this exchange are considered. They are matched by the
        // pair's string form.
        var position = TradingInformationContainer.Positions.Values
            .Where(p => p.ExchangeType == ExchangeType && p.ContractType == ContractType.UsdTMargin).FirstOrDefault(
                p => p.Symbol == currencyPair.ToString());

        if (position is null)
        {
            return;
        }

        var restClient = _restClient!;

        // A positive quantity is a long and is closed with a sell. Anything else, zero included,
        // goes to the buy branch with the absolute quantity.
        if (position.Quantity > 0)
        {
            _ = await restClient.UnifiedApi.Trading.CreateOrderAsync(
                contractType: GateExchangeConverter.ConvertContractTypeReverse(position.ContractType),
                symbol: currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin),
                side: OrderSide.Sell,
                type: FuturesOrderType.Limit,
                 quantity: position.Quantity,
                closePosition: true);
        }
        else
        {
            var absoluteQuantity = Math.Abs(position.Quantity);

            _ = await restClient.UnifiedApi.Trading.CreateOrderAsync(
                contractType: GateExchangeConverter.ConvertContractTypeReverse(position.ContractType),
                symbol: currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin),
                side: OrderSide.Buy,
                type: FuturesOrderType.Limit,
                quantity: absoluteQuantity,
                closePosition: true);
        }
    }

    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = TradingInformationContainer.Positions.Values
            .Where(p => p.ExchangeType == ExchangeType && p.ContractType == ContractType.UsdTMargin).FirstOrDefault(
                p => p.Symbol == currencyPair.ToString());

        if (position is null)
        {
            return;
        }

        // The position's own leverage is applied again before reversing. A null or zero value is
        // skipped, which also avoids casting null to int.
        if (position.SelectedLeverage != null && position.SelectedLeverage != 0)
        {
            await ChangeLeverage(currencyPair, (int)position.SelectedLeverage);
        }

        if (position.Quantity > 0)
        {
            // Doubling the quantity closes the position and opens the same size the other way. For
            // example, a long of 3 sells 6 and ends as a short of 3.
            await PlaceOrderInternal(currencyPair, position.Quantity * 2, OrderSide.Sell);
        }
        else
        {
            await PlaceOrderInternal(currencyPair, Math.Abs(position.Quantity) * 2, OrderSide.Buy);
        }
    }

    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        var restClient = _restClient!;
        var symbol = currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin);

        // Leverage is always set for USDT futures with the DualLong position mode, whatever the
        // position's side.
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

    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice,
        decimal bestAskPrice, bool shouldReopen = false)
    {
        // Both prices are computed before the position lookup, so the calculation runs even when
        // no position exists.
        var (stopLoss, takeProfit) =
            TradeSubServiceOperationsHelper.CalculateTpSlPrice(
                currencyPair, targetPrice, shouldReopen);

        var position = TradingInformationContainer.Positions.Values
            .Where(p => p.ExchangeType == ExchangeType && p.ContractType == ContractType.UsdTMargin).FirstOrDefault(
                p => p.Symbol == currencyPair.ToString());

        if (position is null)
        {
            return;
        }

        // Every order is taken from any stop-order group that holds at least one order for this
        // symbol.
        var orders = TradingInformationContainer.StopOrders.Values
            .Where(p => p.ExchangeType == ExchangeType && p.ContractType == ContractType.UsdTMargin)
            .Where(p => p.Orders.Any(o => o.Symbol == currencyPair.ToString()))
            .SelectMany(p => p.Orders).ToList();

        // Stop-loss orders are modified concurrently. Take-profit orders start only after all
        // stop-loss tasks have finished.
        await Task.WhenAll(orders.Where(o => o.OrderType is TradingOperationType.StopLoss)
            .Select(async order => await ModifyPositionOrder(currencyPair, order, position, stopLoss,
                shouldReopen)));

        await Task.WhenAll(orders.Where(o => o.OrderType is TradingOperationType.TakeProfit)
            .Select(async order => await ModifyPositionOrder(currencyPair, order, position, takeProfit,
                shouldReopen)));
    }

    /// <summary>
    /// The existing order is cancelled first and then recreated at the new price. A failed cancel
    /// leaves the old order in place. A failed placement after a successful cancel leaves no order
    /// at all.
    /// </summary>
    private async Task ModifyPositionOrder(CurrencyPair currencyPair, Order order, Position position,
        decimal orderPrice,
        bool shouldReopen = false)
    {
        var restClient = _restClient!;

        var cancelResult =
            await restClient.UnifiedApi.Trading.CancelOrderAsync(
                GateExchangeConverter.ConvertContractTypeReverse(position.ContractType), order.OrderId);
        if (!cancelResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to modify tp price : {cancelResult.Error}");
            return;
        }

        // The replacement order sits on the side opposite the position: a sell for a long, a buy
        // for a short or zero quantity.
        var side = position.Quantity > 0 ? OrderSide.Sell : OrderSide.Buy;

        var placeOrderResult =
            await restClient.UnifiedApi.Trading.CreateOrderAsync(
                GateExchangeConverter.ConvertContractTypeReverse(position.ContractType),
                currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin), side,
                FuturesOrderType.Limit, order.OrderQuantity, orderPrice);

        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to modify tp price : {placeOrderResult.Error}");
            return;
        }
    }

    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null,
        bool forceMarketOrder = false)
    {
        OrderSide side;

        // Entries default reduceOnly to false. Exits pass it on as given, possibly null.
        if (operationType is TradingOperationType.Entry)
        {
            if (unitType == TradingUnitType.Long)
            {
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
            // An exit trades against the unit's direction: a long closes with a sell, a short with
            // a buy.
            if (unitType == TradingUnitType.Long)
            {
                side = OrderSide.Sell;
            }
            else
            {
                side = OrderSide.Buy;
            }

            // forceMarketOrder sends a price of 0. Otherwise the price is left null.
            await PlaceOrderInternal(currencyPair, orderQuantity, side, reduceOnly, forceMarketOrder ? 0 : null);
        }
    }

    private async Task PlaceOrderInternal(CurrencyPair currencyPair, decimal orderQuantity, OrderSide side,
        bool? reduceOnly = null, decimal? orderPrice = null)
    {
        var restClient = _restClient!;

        // Every order here is immediate-or-cancel on USDT futures, so any part that does not fill
        // at once does not rest on the book.
        var orderResult = await restClient.UnifiedApi.Trading.CreateOrderAsync(
            GateIo.Net.Enums.ContractType.UsdtFutures, currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin), side,
            FuturesOrderType.Limit, orderQuantity, orderPrice,
            reduceOnly: reduceOnly, timeInForce: GateTimeInForce.ImmediateOrCancel);

        if (!orderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Order placement failed : {orderResult.Error}");
            return;
        }
    }

    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        // Only StopEntry is handled. Any other operation type returns without placing anything or
        // logging.
        if (operationType is not TradingOperationType.StopEntry)
        {
            return;
        }

        if (unitType is TradingUnitType.Long)
        {
            // percentRange is a fraction of the stop price. A stop of 100 with 0.01 gives a long
            // limit price of 101. Without isLimit, the limit price equals the stop price.
            var orderPrice = isLimit ? stopPrice * (1 + percentRange) : stopPrice;

            await PlaceStopLongOrder(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice,
                orderPrice);
        }
        else if (unitType is TradingUnitType.Short)
        {
            // For a short the offset goes down. A stop of 100 with 0.01 gives a limit price of 99.
            var orderPrice = isLimit ? stopPrice * (1 - percentRange) : stopPrice;

            await PlaceStopShortOrder(currencyPair, unitType, operationType, orderQuantity, stopPrice,
                orderPrice);
        }
    }

    private async Task PlaceStopLongOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal bestBidPrice,
        decimal orderPrice)
    {
        var symbol = currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin);
        var restClient = _restClient!;

        // A long stop entry buys once the price is less than or equal to stopPrice. The
        // bestBidPrice argument is not used in the request.
        var placeOrderResult =
            await restClient.UnifiedApi.Trading.CreatePriceTriggeredOrderAsync(
                GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol,
                OrderSide.Buy,
                orderQuantity,
                FuturesOrderType.Limit,
                PriceComparison.LessThanOrEqual,
                stopPrice,
                orderPrice
            );

        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to fix stop order : {placeOrderResult.Error}");
            return;
        }
    }

    private async Task PlaceStopShortOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice,
        decimal orderPrice)
    {
        var symbol = currencyPair.ToString().Replace(Global.StableCoin, "_" + Global.StableCoin);
        var restClient = _restClient!;

        // A short stop entry sells once the price is greater than or equal to stopPrice.
        var placeOrderResult =
            await restClient.UnifiedApi.Trading.CreatePriceTriggeredOrderAsync(
                GateIo.Net.Enums.ContractType.UsdtFutures,
                symbol,
                OrderSide.Sell,
                orderQuantity,
                FuturesOrderType.Limit,
                PriceComparison.GreaterThanOrEqual,
                stopPrice,
                orderPrice
            );

        if (!placeOrderResult.Success)
        {
            Logger.LogError(
                $"[GATE][{currencyPair}] Failed to stop order : {placeOrderResult.Error}");
            return;
        }
    }
}
