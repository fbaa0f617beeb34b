/*
 * Cancels and closes Binance orders and positions for a currency pair. Each request goes to either
 * the spot API or the USD-margined futures API, depending on the pair's market type. On futures,
 * stop orders are cancelled through the conditional-order endpoints, while regular orders can be
 * cancelled in batches. Cancellation results go to TradeSubServiceOperationsHelper for local
 * removal, and failures on the cancel-all paths surface through NotificationManager. Closing a
 * whole position delegates to a four-argument CloseOrder overload with the opposite side.
 */
using Binance.Net.Enums;
using Binance.Net.Objects.Models;
using Binance.Net.Objects.Models.Futures;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Infrastructures;
using JalbeDex.DataAccessLayer.Infrastructures.Interfaces;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

public sealed partial class BinanceTradeSubService : TradeSubServiceBase
{
    public override async Task CancelOpeningOrders(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType == MarketType.Futures)
        {
            // The regular-order cancel starts before the conditional one is awaited, so both
            // requests are in flight together; cancelTask is awaited afterwards.
            var cancelTask = _apiManager.UsdFuturesApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
            var cancelResult2 = await _apiManager.UsdFuturesApi.Trading.CancelAllConditionalOrdersAsync(currencyPair.Symbol);
            var cancelResult = await cancelTask;

            // At most one notification is shown. A failure on regular orders takes precedence, and
            // a conditional-order error is skipped when the helper classifies it as the orders
            // already being gone.
            if (!cancelResult.Success)
            {
                NotificationManager.ShowNotification(cancelResult.Error);
            }
            else if (!cancelResult2.Success && !TradeSubServiceOperationsHelper.IsOrderAlreadyGoneError(cancelResult2.Error))
            {
                NotificationManager.ShowNotification(cancelResult2.Error);
            }
        }
        else
        {
            // Spot has no separate conditional path here, so one call covers the whole symbol.
            var cancelResult = await _apiManager.SpotApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);

            if (!cancelResult.Success)
                NotificationManager.ShowNotification(cancelResult.Error);
        }
    }

    public override async Task CloseOrder(Order order)
    {
        var currencyPair = order.CurrencyPair;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            // order.Id must parse as a long, because long.Parse throws on a non-numeric id. The
            // null is passed positionally before the referral value from ExchangeReferralHelper.
            var result = await _apiManager.SpotApi.Trading.CancelOrderAsync(currencyPair.Symbol, long.Parse(order.Id),
                null, ExchangeReferralHelper.Get(order.CurrencyPair));
            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, result);
        }
        else if (TradeMapper.IsStopOrder(order))
        {
            // Futures stop orders are cancelled through the conditional endpoint, which takes only
            // the id and no symbol.
            var result = await _apiManager.UsdFuturesApi.Trading.CancelConditionalOrderAsync(long.Parse(order.Id));
            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, result);
        }
        else
        {
            var result = await _apiManager.UsdFuturesApi.Trading.CancelOrderAsync(currencyPair.Symbol,
                long.Parse(order.Id), ExchangeReferralHelper.Get(order.CurrencyPair));
            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, result);
        }
    }

    public override async Task CloseOrders(List<Order> orders, CurrencyPair currencyPair)
    {
        // An empty list returns without sending any request.
        if (orders.Count == 0)
            return;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            // Spot orders are cancelled one at a time, each awaited before the next.
            foreach (var order in orders)
                await CloseOrder(order);

            return;
        }

        // GroupBy gives at most two groups: true for stop orders and false for the rest.
        var ordersGroupedByIsStopOrder = orders.GroupBy(TradeMapper.IsStopOrder);

        foreach (var ordersGroup in ordersGroupedByIsStopOrder)
        {
            if (ordersGroup.Key)
            {
                foreach (var conditionalOrder in ordersGroup)
                    await CloseOrder(conditionalOrder);

                continue;
            }

            // Regular orders are sent at most 10 ids per request. For example, 23 orders give
            // chunks of 10, 10 and 3, so three requests.
            var orderChunks = ordersGroup.Chunk(10)
                .Select(chunk => chunk.ToList());

            foreach (var chunk in orderChunks)
            {
                var ids = new List<long>(chunk.Select(o => long.Parse(o.Id)));
                var result =
                    await _apiManager.UsdFuturesApi.Trading.CancelMultipleOrdersAsync(currencyPair.Symbol, ids);
                // Each batch result is applied only to the orders in that chunk.
                TradeSubServiceOperationsHelper.TryRemoveOrdersIfSuccess(chunk, currencyPair, result);
            }
        }
    }

    public override async Task CloseAllPosition(CurrencyPair currencyPair)
    {
        // Only the first stored position for the pair is closed.
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(Localization.TradeSubServices_CloseAllPosition_hasNotOpenedOrders_,
                Localization
                    .TradeSubService_Remote_CancelConditionalOrderAsync_hasNotSTPConditionalOrders_);
            return;
        }

        // Quantity can be negative, so its absolute value is used. A long position is closed with
        // a sell and any other side with a buy.
        var absolutePositionSize = Math.Abs(position.Quantity);
        await CloseOrder(currencyPair, absolutePositionSize,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy, true);
    }

    public override async Task SetPositionLeverage(CurrencyPair currencyPair, int leverage)
    {
        // Pairs that are not futures are left unchanged without a notification.
        if (currencyPair.MarketType == MarketType.Futures)
        {
            var result =
                await _apiManager.UsdFuturesApi.Account.ChangeInitialLeverageAsync(currencyPair.Symbol, leverage);

            if (!result.Success)
            {
                NotificationManager.ShowNotification(result.Error);
                return;
            }

            // The local leverage changes only after the exchange accepts it, so a failed call
            // keeps the previous value.
            currencyPair.Leverage = leverage;
        }
    }
}
