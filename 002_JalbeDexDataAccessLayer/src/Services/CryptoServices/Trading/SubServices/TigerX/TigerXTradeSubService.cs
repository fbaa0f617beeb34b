/*
 * Connects the shared trading base service to the TigerX exchange. When an API key is active, it
 * loads regular orders, conditional (algo) orders, positions and asset balances through the REST
 * client, then starts websocket subscriptions. It also turns user trading commands into TigerX
 * order, cancel, leverage and conditional-order requests. The load methods append to the Orders,
 * Positions and Assets collections held by the base class, and the command methods read the cached
 * position to choose close sides and sizes. InitializeService must run first, because it clears
 * state and hands the key to the REST client and both websocket clients. Load failures throw,
 * while command results are reported through the operations helper.
 */
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

public class TigerXTradeSubService : TradeSubServiceBase
{
    protected override CommonExchangeType ExchangeType => CommonExchangeType.TigerX;
    private readonly TigerXApi tigerXApi;
    /// <summary>
    /// The two websocket clients come from separate keyed registrations, "ordinary" and "algo";
    /// InitializeService later gives each the same key with a different flag.
    /// </summary>
    private readonly TigerXWebsocketApi tigerXPublicApi;
    private readonly TigerXWebsocketApi tigerXAlgoApi;

    /// <summary>
    /// A fixed value for this exchange, exposed to the base class through SpecialEnvironment.
    /// </summary>
    private readonly ExchangeEnvironment specialEnvironment = ExchangeEnvironment.TigerX;

    protected override ExchangeEnvironment SpecialEnvironment => specialEnvironment;

    public TigerXTradeSubService(
        TigerXApi tigerXApi,
        [FromKeyedServices("ordinary")] TigerXWebsocketApi tigerXWebsocketApi,
        [FromKeyedServices("algo")] TigerXWebsocketApi tigerXWebsocketAlgoApi,
        TigerXSubscriptionManager tigerXSubscriptionManager,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater,
        ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager,
        ILogger<TigerXTradeSubService> logger) : base(tigerXSubscriptionManager,
        tradingInformationContainer, ecc, exchangeInfoService, spotPositionsService, priceUpdater,
        exchangeWarmUpService, connectionsConfigurationService, tradeSubServiceOperationsHelper, notificationManager,
        logger)
    {
        this.tigerXApi = tigerXApi;
        this.tigerXPublicApi = tigerXWebsocketApi;
        this.tigerXAlgoApi = tigerXWebsocketAlgoApi;
    }


    #region Orders

    /// <summary>
    /// Fetches open regular orders, groups them by the pair resolved from each symbol, maps each
    /// one to a common Order and appends it to Orders. A failed response throws before any mapping.
    /// A null list adds nothing. An unknown symbol makes GetCurrencyPair throw, which aborts the
    /// whole load.
    /// </summary>
    private async Task UpdateOrdersInfo()
    {
        var response = await tigerXApi.GetOrdersAsync(new GetOrdersRequest()
        {
            Exchange = CommonExchangeType.TigerX
        });

        ExchangeException.ThrowIfNotSuccess(response);

        var groupedOrders = (response.Data?.List ?? new List<OrderItem>()).GroupBy(GetCurrencyPair)
            .ToDictionary(
                g => g.Key,
                g => new EnhancedObservableCollection<Order>(g.Select(x => TigerXTradeMapper.ToCommon(g.Key, x))));

        foreach (var kvp in groupedOrders)
        {
            Orders.AddRange(kvp.Value);
        }
    }

    /// <summary>
    /// A take-profit and a stop-loss on one TigerX algo order share one id and are cached as two
    /// Order entries, so stop orders are cancelled once per distinct id rather than once per entry.
    /// For example, a list holding the TP and SL of id A plus one limit order gives one algo cancel
    /// for A and one plain cancel. All the cancels run concurrently.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        if (orders.Count == 0)
        {
            return;
        }

        var stops = orders.Where(TradeMapper.IsStopOrder).ToList();
        var stopIds = stops.Select(x => x.Id).Distinct().ToList();
        var regular = orders.Where(x => !TradeMapper.IsStopOrder(x)).ToList();

        var tasks = stopIds.Select(id =>
            {
                var relevantOrders = stops.Where(x => x.Id == id).ToList();
                var order = relevantOrders.First();
                // A count of one means the caller picked only one leg of this id, so any other leg
                // it has must be re-created after the cancel.
                var removeStopLoss = relevantOrders.Count == 1;
                return CancelOrderAsync(order, removeStopLoss);
            })
            .Concat(regular.Select(x => CancelOrderAsync(x)));

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Stop orders are cancelled through the algo endpoint and regular orders through the order
    /// endpoint. For a stop order, the sibling leg is looked up in Orders before the cancel,
    /// because the cancel removes the whole algo order with both legs. When removeStopLoss is set
    /// and that sibling has a positive price, it is placed again on its own.
    /// </summary>
    private async Task CancelOrderAsync(Order order, bool removeStopLoss = false)
    {
        if (TradeMapper.IsStopOrder(order))
        {
            var currencyPair = order.CurrencyPair;
            var relevantStopOrders = Orders.GetItems(currencyPair, x => x.Id == order.Id);
            // Two cached entries with the same id mean the algo order carries both legs; the
            // sibling is the entry whose type differs from the one being cancelled.
            var hasStopLoss = relevantStopOrders.Count == 2;
            var stopLossOrder = hasStopLoss && removeStopLoss
                ? relevantStopOrders.FirstOrDefault(x => x.Type != order.Type)
                : null;
            var response =
                await tigerXApi.CancelAlgoOrderAsync(new CancelAlgoOrderRequest() { AlgoOrderId = order.Id });
            // If the cancel fails, nothing is re-created and the original algo order is left as it
            // was.
            if (!TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(response, currencyPair))
                return;
            if (removeStopLoss && stopLossOrder != null && stopLossOrder.Price > decimal.Zero)
            {
                var position = Positions.GetFirst(currencyPair);
                // Without a cached position there is no size for the re-created leg, so only the
                // cancel takes effect.
                if (position == null) return;

                var quantity = Math.Abs(position.Quantity);
                // The re-created leg covers the whole position, not the size of the cancelled
                // order, rounded to the pair's lot precision.
                quantity = Math.Round(quantity, currencyPair.LotQuantityPrecision);

                var isTakeProfit = stopLossOrder.Type == CommonOrderType.TakeProfitMarket
                                   || stopLossOrder.Type == CommonOrderType.TakeProfitMarket;
                // The closing side is opposite the position. When the position is neither long nor
                // short, it falls back to the side of the cancelled order.
                var side = position.RealPositionSide switch
                {
                    RealPositionSide.Long => OrderSide.Sell,
                    RealPositionSide.Short => OrderSide.Buy,
                    _ => order.Side == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell,
                };

                // Only the trigger fields of the kept leg are filled and the other leg stays null,
                // with the same zero-price pattern the other conditional requests here use.
                // PositionSide is left null in this request.
                var errorRequest = new PlaceAlgoOrderRequest()
                {
                    AlgoOrderType = AlgoOrderType.Conditional,
                    Sym = currencyPair.TigerXSymbol,
                    Side = side,
                    OrderQty = quantity,
                    PositionSide = null,
                    ReduceOnly = true,
                    ConditionType = ConditionType.EntireClosePosition,
                    TpTriggerPrice = isTakeProfit ? stopLossOrder.Price : null,
                    TpTriggerType = isTakeProfit ? TriggerType.MarkPrice : null,
                    TpPrice = isTakeProfit ? decimal.Zero : null,
                    SlTriggerPrice = isTakeProfit ? null : stopLossOrder.Price,
                    SlTriggerType = isTakeProfit ? null : TriggerType.MarkPrice,
                    SlPrice = isTakeProfit ? null : decimal.Zero,
                };

                // This result is only reported. If placement fails after a successful cancel, the
                // position is left with neither leg.
                var response2 = await tigerXApi.PlaceAlgoOrderAsync(errorRequest);
                TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(response2, currencyPair);
            }
        }
        else
        {
            var result = await tigerXApi.CancelOrderAsync(new CancelOrderRequest() { OrderId = order.Id });
            TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(result, order.CurrencyPair);
        }
    }

    /// <summary>
    /// The three GetCurrencyPair overloads share one body for three response types and serve as
    /// GroupBy key selectors in the load methods. An unresolved symbol throws, and the exception
    /// propagates out of the calling load.
    /// </summary>
    private CurrencyPair GetCurrencyPair(OpenAlgoOrderItem x)
    {
        var currencyPair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(x.Sym);
        if (currencyPair == null)
        {
            throw new NotImplementedException("Not found currency pair");
        }

        return currencyPair;
    }

    private CurrencyPair GetCurrencyPair(OrderItem x)
    {
        var currencyPair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(x.Sym);
        if (currencyPair == null)
        {
            throw new NotImplementedException("Not found currency pair");
        }

        return currencyPair;
    }

    private CurrencyPair GetCurrencyPair(PositionResponseData x)
    {
        var currencyPair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(x.Sym);
        if (currencyPair == null)
        {
            throw new NotImplementedException("Not found currency pair");
        }

        return currencyPair;
    }

    /// <summary>
    /// Cancels every cached order for the pair, so stop and regular orders go through the same
    /// split as above.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        await CancelOrders(currencyPair, Orders.GetItems(currencyPair));
    }

    /// <summary>
    /// Sends one exchange-wide cancel request. A failure only shows a notification, and the local
    /// collections are not changed here.
    /// </summary>
    public override async Task CancelAllOrders()
    {
        var response = await tigerXApi.CancelAllOrdersAsync(new CancelAllOrdersRequest()
        {
            ExchangeType = CommonExchangeType.TigerX
        });

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.ToError(TigerXTexts.FailedCancelAllOrders));
        }
    }

    #endregion

    #region Positions

    /// <summary>
    /// Makes two passes over the same response. Because ZeroFilter is false, the first pass also
    /// sees entries with zero quantity and copies leverage and maximum leverage onto every known
    /// pair, so leverage stays current even for pairs without an open position. Unknown symbols are
    /// skipped in that pass. The second pass keeps only non-zero positions, and there an unknown
    /// symbol throws through GetCurrencyPair.
    /// </summary>
    private async Task UpdatePositions()
    {
        var response = await tigerXApi.GetPositionsAsync(new GetPositionsRequest()
        {
            ZeroFilter = false,
        });

        ExchangeException.ThrowIfNotSuccess(response);

        var positionsList = response.Data ?? new List<PositionResponseData>();

        foreach (var it in positionsList)
        {
            var currencyPair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(it.Sym);
            if (currencyPair == null)
                continue;

            // The cast truncates any fraction. A result of zero or below leaves the pair's
            // existing value untouched; the same holds for the maximum leverage below.
            var lev = (int)it.Leverage;
            if (lev > 0)
            {
                currencyPair.Leverage = lev;
            }

            var maxLev = (int)it.MaxLeverage;
            if (maxLev > 0)
            {
                currencyPair.MaxLeverage = maxLev;
            }
        }

        var positionsGrouped = positionsList
            .Where(x => x.PositionQty != decimal.Zero)
            .GroupBy(GetCurrencyPair)
            .ToDictionary(
                g => g.Key,
                g => new EnhancedObservableCollection<Position>(g.Select(x => TigerXTradeMapper.ToCommon(g.Key, x))));

        foreach (var kvp in positionsGrouped)
        {
            Positions.AddRange(kvp.Value);
            // Price updates start for each pair that has an open position. The call is not
            // awaited, so loading does not wait for it.
            PriceUpdater.BeginUpdatingAsync(kvp.Key);
        }
    }

    /// <summary>
    /// Closes with a reduce-only market order for the full absolute size on the opposite side. Abs
    /// is needed because a short position can hold a negative quantity.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);
        if (position == null)
        {
            NotificationManager.ShowNotification(TigerXTexts.IsNotFoundPosition, TigerXTexts.IsNotFoundPositionOrPair);
            return;
        }

        var quantity = Math.Abs(position.Quantity);
        var closeSide = position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;
        await PlaceMarketOrderAsync(currencyPair, quantity, closeSide, reduceOnly: true);
    }

    /// <summary>
    /// Sends twice the size on the opposite side without reduce-only, so half closes the position
    /// and the other half opens the reverse. For example, a long of 3 becomes a sell of 6, leaving
    /// a short of 3.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);
        if (position == null)
        {
            NotificationManager.ShowNotification(TigerXTexts.IsNotFoundPosition, TigerXTexts.IsNotFoundPositionOrPair);
            return;
        }

        var quantity = Math.Abs(position.Quantity) * 2;
        await PlaceMarketOrderAsync(currencyPair, quantity, position.RealPositionSide == RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy);
    }

    /// <summary>
    /// Does nothing for non-futures pairs or when no key is set. The local leverage changes only
    /// after the helper reports success.
    /// </summary>
    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair.MarketType != MarketType.Futures || !tigerXApi.HasApiKey) return;

        var response = await tigerXApi.SetLeverageAsync(new SetLeverageRequest()
        {
            Sym = currencyPair.TigerXSymbol,
            Leverage = leverage.ToString(System.Globalization.CultureInfo.InvariantCulture)
        });

        if (TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(response, currencyPair))
        {
            currencyPair.Leverage = leverage;
        }
    }

    /// <summary>
    /// Reads the current leverage from the exchange. A failed response, a null payload or a value
    /// of zero or below leaves the cached leverage untouched, and no error is shown.
    /// </summary>
    public override async Task RefreshLeverageAsync(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType != MarketType.Futures) return;
        if (!tigerXApi.HasApiKey) return;

        var response = await tigerXApi.GetLeverageAsync(new GetLeverageRequest { Sym = currencyPair.TigerXSymbol });
        if (response.Success && response.Data != null)
        {
            var lev = (int)response.Data.Leverage;
            if (lev > 0)
            {
                currencyPair.Leverage = lev;
            }
        }
    }

    #endregion

    #region Algo orders

    /// <summary>
    /// ToCommonOrders can turn one algo order into several Order entries that share its id.
    /// CancelOrders and CancelOrderAsync depend on that shape to find and keep the sibling leg.
    /// </summary>
    private async Task UpdateOpenAlgoOrders()
    {
        var response = await tigerXApi.GetOpenAlgoOrdersAsync(new GetAlgoOrdersRequest()
        {
            Exchange = CommonExchangeType.TigerX
        });

        ExchangeException.ThrowIfNotSuccess(response);

        var openAlgo = (response.Data?.List ?? new List<OpenAlgoOrderItem>()).GroupBy(GetCurrencyPair)
            .ToDictionary(
                g => g.Key,
                g => new EnhancedObservableCollection<Order>(
                    g.SelectMany(x => TigerXTradeMapper.ToCommonOrders(g.Key, x))));

        foreach (var kvp in openAlgo)
        {
            Orders.AddRange(kvp.Value);
        }
    }

    /// <summary>
    /// Classifies the target from the position side and the current book. For a long, a target
    /// above the best ask is a take-profit and a target below the best bid is a stop-loss; a short
    /// is mirrored. With bid 99 and ask 101 on a long, 110 is a take-profit, 90 is a stop-loss, and
    /// 100 is rejected with a warning because it falls inside the spread.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice, decimal bestAskPrice,
        bool shouldReopen)
    {
        if (currencyPair.MarketType != MarketType.Futures)
        {
            NotificationManager.ShowNotification(TigerXTexts.WarningTitle,
                TigerXTexts.SlAndTpSupportedOnFuturesOnly);
            return;
        }

        var position = Positions.GetFirst(currencyPair);
        if (position == null)
        {
            NotificationManager.ShowNotification(TigerXTexts.WarningTitle, TigerXTexts.IsNotFoundPositionOrPair);
            return;
        }

        bool? isServerSideTakeProfit = null;
        switch (position.RealPositionSide)
        {
            case RealPositionSide.Long:
                if (targetPrice > bestAskPrice)
                {
                    isServerSideTakeProfit = true;
                }
                else if (targetPrice < bestBidPrice)
                {
                    isServerSideTakeProfit = false;
                }

                break;
            case RealPositionSide.Short:
                if (targetPrice < bestBidPrice)
                {
                    isServerSideTakeProfit = true;
                }
                else if (targetPrice > bestAskPrice)
                {
                    isServerSideTakeProfit = false;
                }

                break;
        }

        if (isServerSideTakeProfit is null)
        {
            NotificationManager.ShowNotification(TigerXTexts.WarningTitle,
                StopLossTakeProfitText.Warning2, NotificationType.Error
            );
            return;
        }

        // The throw arm is never reached, since any side other than long or short already returned
        // at the null check above.
        var side = position.RealPositionSide switch
        {
            RealPositionSide.Long => OrderSide.Sell,
            RealPositionSide.Short => OrderSide.Buy,
            _ => throw new ArgumentOutOfRangeException(),
        };

        var quantity = Math.Abs(position.Quantity);

        string? existingAlgoId = null;
        // Looks up an existing whole-position conditional order for this symbol so its other leg
        // can be carried over. A failed lookup is treated as if no such order exists.
        var openResponse = await tigerXApi.GetOpenAlgoOrdersAsync(new GetAlgoOrdersRequest()
        {
            Exchange = CommonExchangeType.TigerX
        });
        OpenAlgoOrderItem? match = null;
        if (openResponse.Success)
        {
            var items = openResponse.Data?.List;
            match = items?.FirstOrDefault(x =>
                x.Sym == currencyPair.TigerXSymbol &&
                x.AlgoOrderType == AlgoOrderType.Conditional &&
                x.ConditionType == ConditionType.EntireClosePosition);
            existingAlgoId = match?.AlgoOrderId;
        }

        // The leg being set takes targetPrice. The other leg keeps the existing order's trigger if
        // it is positive, or is left null otherwise. For example, an existing SL of 90 and a new
        // TP of 110 give a request with TP 110 and SL 90.
        decimal? slTrigger = !isServerSideTakeProfit.Value
            ? targetPrice
            : (match?.SlTriggerPrice > 0 ? match.SlTriggerPrice : null);
        decimal? tpTrigger = isServerSideTakeProfit.Value
            ? targetPrice
            : (match?.TpTriggerPrice > 0 ? match.TpTriggerPrice : null);

        // The hedge-mode side follows the position's side, and anything other than long or short
        // maps to Net. Trigger-type and price fields are sent only for legs whose trigger is set.
        var request = new PlaceAlgoOrderRequest()
        {
            AlgoOrderType = AlgoOrderType.Conditional,
            Sym = currencyPair.TigerXSymbol,
            Side = side,
            OrderQty = quantity,
            PositionSide = position.Side == CommonPositionSide.Long
                ? PositionSide.Long
                : (position.Side == CommonPositionSide.Short ? PositionSide.Short : PositionSide.Net),
            ReduceOnly = true,
            ConditionType = ConditionType.EntireClosePosition,
            TpTriggerPrice = tpTrigger,
            TpTriggerType = tpTrigger == null ? null : TriggerType.MarkPrice,
            TpPrice = tpTrigger == null ? null : decimal.Zero,
            SlTriggerPrice = slTrigger,
            SlTriggerType = slTrigger == null ? null : TriggerType.MarkPrice,
            SlPrice = slTrigger == null ? null : decimal.Zero,
        };

        // The existing order is cancelled only when shouldReopen is set; otherwise the request is
        // sent without cancelling it. A failed cancel stops the method before any new order is
        // placed.
        if (shouldReopen && existingAlgoId != null)
        {
            var cancelResponse = await tigerXApi.CancelAlgoOrderAsync(new CancelAlgoOrderRequest()
            {
                AlgoOrderId = existingAlgoId
            });

            TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(cancelResponse, currencyPair);
            if (!cancelResponse.Success)
            {
                return;
            }
        }

        var response = await tigerXApi.PlaceAlgoOrderAsync(request);
        TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(response, currencyPair);
    }

    /// <summary>
    /// Both legs are supplied by the caller, so no price classification is done. Any existing
    /// whole-position conditional order for the symbol is always cancelled first, and a failed
    /// cancel stops the method.
    /// </summary>
    public override async Task PlaceStopLossAndTakeProfit(CurrencyPair currencyPair, decimal stopLossPrice,
        decimal takeProfitPrice, decimal bestBidPrice, decimal bestAskPrice)
    {
        if (currencyPair.MarketType != MarketType.Futures)
        {
            NotificationManager.ShowNotification(TigerXTexts.WarningTitle,
                TigerXTexts.SlAndTpSupportedOnFuturesOnly);
            return;
        }

        var position = Positions.GetFirst(currencyPair);
        if (position == null)
        {
            NotificationManager.ShowNotification(TigerXTexts.WarningTitle, TigerXTexts.IsNotFoundPositionOrPair);
            return;
        }

        var side = position.RealPositionSide switch
        {
            RealPositionSide.Long => OrderSide.Sell,
            RealPositionSide.Short => OrderSide.Buy,
            _ => throw new ArgumentOutOfRangeException(),
        };

        var quantity = Math.Abs(position.Quantity);

        var openResponse = await tigerXApi.GetOpenAlgoOrdersAsync(new GetAlgoOrdersRequest()
        {
            Exchange = CommonExchangeType.TigerX
        });

        string? existingAlgoId = null;
        if (openResponse.Success)
        {
            var items = openResponse.Data?.List;
            var match = items?.FirstOrDefault(x =>
                x.Sym == currencyPair.TigerXSymbol &&
                x.AlgoOrderType == AlgoOrderType.Conditional &&
                x.ConditionType == ConditionType.EntireClosePosition);
            existingAlgoId = match?.AlgoOrderId;
        }

        if (existingAlgoId is not null)
        {
            var response = await tigerXApi.CancelAlgoOrderAsync(new CancelAlgoOrderRequest()
            {
                AlgoOrderId = existingAlgoId
            });

            TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(response, currencyPair);
            if (!response.Success)
            {
                return;
            }
        }

        var request = new PlaceAlgoOrderRequest()
        {
            AlgoOrderType = AlgoOrderType.Conditional,
            Sym = currencyPair.TigerXSymbol,
            Side = side,
            OrderQty = quantity,
            PositionSide = position.Side == CommonPositionSide.Long
                ? PositionSide.Long
                : (position.Side == CommonPositionSide.Short ? PositionSide.Short : PositionSide.Net),
            ReduceOnly = true,
            ConditionType = ConditionType.EntireClosePosition,
            TpTriggerPrice = takeProfitPrice,
            TpTriggerType = TriggerType.MarkPrice,
            TpPrice = decimal.Zero,
            SlTriggerPrice = stopLossPrice,
            SlTriggerType = TriggerType.MarkPrice,
            SlPrice = decimal.Zero,
        };

        var result = await tigerXApi.PlaceAlgoOrderAsync(request);
        TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(result, currencyPair);
    }

    #region Orders

    /// <summary>
    /// Spot market buys are sized in quote currency through GetUsdtOrderQuantity, and every other
    /// order is sized in lots. forceMarketOrder then chooses between a market order and a limit
    /// order at orderPrice.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity,
        decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        if (forceMarketOrder && currencyPair.MarketType == MarketType.Spot && operationType == TradingOperationType.Buy)
        {
            orderQuantity = ExchangeUtils.GetUsdtOrderQuantity(currencyPair, operationType, unitType, orderQuantity, orderPrice,
                marketPrice, forceMarketOrder);
        }
        else
        {
            orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, orderPrice,
                marketPrice, forceMarketOrder);
        }

        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        if (forceMarketOrder)
        {
            await PlaceMarketOrderAsync(currencyPair, orderQuantity, side, reduceOnly);
        }
        else
        {
            await PlaceLimitOrderAsync(currencyPair, orderQuantity, orderPrice, side, reduceOnly);
        }
    }

    private async Task PlaceLimitOrderAsync(CurrencyPair currencyPair, decimal quantity, decimal price, OrderSide side, bool? reduceOnly = null)
    {
        // The limit price is floored to the pair's price precision before sending.
        price = ExchangeUtils.TryFloorToPrecision(price, currencyPair.PricePrecision);

        var r = await tigerXApi.PlaceOrderAsync(new PlaceOrderRequest()
        {
            Sym = currencyPair.TigerXSymbol,
            Side = side,
            OrderType = OrderType.Limit,
            OrderQty = quantity,
            LimitPrice = price,
            ReduceOnly = reduceOnly,
        });

        TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(r, currencyPair);
    }


    private async Task PlaceMarketOrderAsync(CurrencyPair currencyPair, decimal quantity, OrderSide side, bool? reduceOnly = null)
    {
        // A spot market buy sends QuoteOrderQty instead of OrderQty and is floored to the quote
        // precision, falling back to price precision when no quote precision is set. Every other
        // market order is floored to lot precision.
        var isBuy = currencyPair.MarketType == MarketType.Spot && side == OrderSide.Buy;
        
        quantity = ExchangeUtils.TryFloorToPrecision(quantity,
            isBuy ? currencyPair.QuoteQuantityPrecision ?? currencyPair.PricePrecision : currencyPair.LotQuantityPrecision);

        var r = await tigerXApi.PlaceOrderAsync(new PlaceOrderRequest()
        {
            Sym = currencyPair.TigerXSymbol,
            Side = side,
            OrderType = OrderType.Market,
            OrderQty = !isBuy ? quantity : null,
            QuoteOrderQty = isBuy ? quantity : null,
            LimitPrice = null,
            ReduceOnly = reduceOnly,
        });

        TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(r, currencyPair);
    }

    /// <summary>
    /// A quantity given in a non-lot unit is divided by marketPrice and rounded to lot precision;
    /// for example, 100 at a price of 25 gives 4 lots. A zero marketPrice with a non-lot unit
    /// throws on the division. A quantity that ends at zero or below places nothing.
    /// </summary>
    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity,
        decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        var lotQty = unitType == TradingUnitType.Lot
            ? orderQuantity
            : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

        orderQuantity = lotQty;

        if (orderQuantity > decimal.Zero)
        {
            var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
            var orderPrice = decimal.Zero;
            if (isLimit)
            {
                // The limit price is moved away from the trigger by percentRange percent: above
                // the trigger for a buy, below it for a sell. For example, stop 200 with 1% gives
                // a buy limit of 202 and a sell limit of 198. A market stop keeps a price of zero.
                var offset = stopPrice * percentRange / 100m;
                // The offset limit price is floored using the pair's TickSize.
                orderPrice = ExchangeUtils.TryFloorToPrecision(
                    stopPrice + (operationType == TradingOperationType.Buy ? offset : -offset),
                    currencyPair.TickSize);
            }

            // A plain conditional order on a Net position side that triggers on mark price, with
            // all take-profit and stop-loss fields left null.
            var request = new PlaceAlgoOrderRequest()
            {
                AlgoOrderType = AlgoOrderType.Conditional,
                Sym = currencyPair.TigerXSymbol,
                Side = side,
                OrderQty = orderQuantity,
                PositionSide = PositionSide.Net,
                ConditionType = ConditionType.Conditional,
                ConditionalTriggerPrice = stopPrice,
                ConditionalTriggerType = TriggerType.MarkPrice,
                ConditionalPrice = orderPrice,
                TpTriggerPrice = null,
                TpTriggerType = null,
                TpPrice = null,
                SlTriggerPrice = null,
                SlTriggerType = null,
                SlPrice = null,
            };
            var response = await tigerXApi.PlaceAlgoOrderAsync(request);
            TradeSubServiceOperationsHelper.ShowErrorOrMeasureOutput(response, currencyPair);
        }
    }

    #endregion

    #endregion

    #region Websocket

    /// <summary>
    /// CleanAsync runs first because the loads append to the shared collections, and a reload would
    /// otherwise duplicate entries. The key is set on all three clients before the null check, so a
    /// missing key is also passed on to them. The four loads run concurrently; if any one throws,
    /// WhenAll rethrows and subscriptions are never started.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct)
    {
        await CleanAsync();

        var creds = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.TigerX);
        
        tigerXApi.SetApiKey(creds);
        // The public websocket client gets the key with false and the algo client with true, which
        // is the only difference between their setups.
        tigerXPublicApi.SetApiKey(creds, false);
        tigerXAlgoApi.SetApiKey(creds, true);

        if (creds == null)
        {
            return;
        }

        var tasks = new[]
        {
            UpdateOrdersInfo(),
            UpdatePositions(),
            UpdateAssets(),
            UpdateOpenAlgoOrders()
        };

        await Task.WhenAll(tasks);

        await SubscriptionManager.StartSubscriptionsAsync(creds.Environment);
    }

    /// <summary>
    /// Keeps every coin with a non-zero balance or available amount, plus the two named coins
    /// whatever their amounts, and files them all under the futures account. Debt is subtracted
    /// from both figures: balance 100, available 80 and debt 10 give a wallet balance of 90 and an
    /// available balance of 70. ToDictionary throws if the response repeats a coin.
    /// </summary>
    private async Task UpdateAssets()
    {
        var assets = await tigerXApi.GetPortfolioAssetsAsync(new PortfolioAssetsRequest{ExchangeType = CommonExchangeType.TigerX});
        ExchangeException.ThrowIfNotSuccess(assets);
        var items = (assets.Data?.List ?? new List<PortfolioAssetItem>())
            .Where(x => Str.Equals(x.Coin, "SMST-USD") ||
                        Str.Equals(x.Coin, "SMST-USDT") ||
                        x.Balance != decimal.Zero ||
                        x.Available != decimal.Zero
            )
            .ToDictionary(x => new AssetKey(CommonExchangeType.TigerX, CommonAccountType.Futures, x.Coin),
                x => new Asset()
                {
                    ExchangeType = CommonExchangeType.TigerX,
                    AccountType = CommonAccountType.Futures,
                    AssetName = x.Coin,
                    AvailableBalance = x.Available - x.Debt,
                    UnrealizedPnl = x.UnrealizedPnl,
                    WalletBalance = x.Balance - x.Debt,
                });
        foreach (var kvp in items)
        {
            Assets.Add(kvp.Key, kvp.Value);
        }
    }

    #endregion
}
