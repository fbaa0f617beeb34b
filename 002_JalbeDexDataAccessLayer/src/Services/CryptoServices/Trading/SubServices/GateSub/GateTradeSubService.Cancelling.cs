/*
 * Cancels open Gate.io orders for a trade sub-service, either every tracked manual order or a
 * given list. The manual bulk path runs a fixed chain of exchange calls: a batch spot cancel, then
 * all spot trigger orders, then perpetual orders by id, then per-symbol trigger cancels. It stops
 * at the first failed call after showing an error notification. The single-order path picks the
 * spot or perpetual API, and the plain or trigger endpoint, from the order's market and type, then
 * passes the result to TryRemoveOrderIfSuccess. The list path cancels the orders concurrently.
 */
using CryptoExchange.Net.Objects;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

public partial class GateTradeSubService : TradeSubServiceBase
{
    #region Manual
    public override async Task CancelAllOrdersAsync()
    {
        // Null entries in the order store are filtered out, and only orders flagged manual are
        // cancelled below, so automatic orders are not touched here.
        IEnumerable<Order> orders = this.Orders.GetItems(o => o != null);
        List<Order> orderList = orders.Where(o => o.IsManual).ToList();
        var manualOrdersToCancel = orders.Where(o => o.IsManual)
            .ToList();

        // Spot orders go out in one batch on the cross account, identified by id and symbol; the
        // call is made even when no spot orders were selected.
        WebCallResult<GateIoCancelResult[]> spotResult = await _client.SpotApi.Trading.CancelOrdersAsync(manualOrdersToCancel.Where(o => o.CurrencyPair.IsSpot).Select(o => new GateIoBatchCancelRequest()
        {
            Account = Constants.Cross,
            Id = o.Id,
            Symbol = o.CurrencyPair.Symbol,
        }));

        if (!spotResult.Success)
        {
            NotificationManager
                .ShowNotification(spotResult.Error!, type: NotificationType.Error);
            return;
        }

        // A successful batch call can still reject single orders; the first rejection that carries
        // a message is reported and ends the method, skipping every later cancellation step.
        if (spotResult.Data != null)
        {
            foreach (GateIoCancelResult result in spotResult.Data)
            {
                if (result is { Succeeded: false, ErrorMessage: not null })
                {
                    NotificationManager
                        .ShowNotification(Constants.CancelAllSpot, result.ErrorMessage!, NotificationType.Error);
                    return;
                }
            }
        }

        var spotOperations = await _client.SpotApi.Trading.CancelAllTriggerOrdersAsync();
        if (!spotOperations.Success)
        {
            NotificationManager
                .ShowNotification(spotOperations.Error!, type: NotificationType.Error);
            return;
        }

        // Orders with an empty id are dropped because long.Parse throws on them. Parsing is
        // deferred until a request enumerates these sequences.
        List<Order> ordersWithId = orderList.Where(o => !string.IsNullOrEmpty(o.Id))
            .ToList();
        IEnumerable<long> longIds = ordersWithId.Where(o => o.CurrencyPair.IsPerpetual)
            .Select(o => long.Parse(o.Id));

        IEnumerable<long> triggerSpotIds = ordersWithId.Where(o => o.CurrencyPair.IsSpot).Select(o => long.Parse(o.Id));

        var perpetualResult = await _client.PerpetualFuturesApi.Trading.CancelOrdersAsync(Usdt, longIds);
        if (!perpetualResult.Success)
        {
            NotificationManager
                .ShowNotification(perpetualResult.Error!, type: NotificationType.Error);
            return;
        }

        var triggerPerp = await _client.PerpetualFuturesApi.Trading.CancelOrdersAsync(Usdt, triggerSpotIds);
        if (!triggerPerp.Success)
        {
            NotificationManager
                .ShowNotification(triggerPerp.Error!, type: NotificationType.Error);
            return;
        }

        // Stop orders among the manual ones are split by market type, and each loop issues one
        // trigger-cancel call per order, so two stop orders on one symbol produce two calls for
        // that symbol.
        List<Order> triggerOrders = orderList.Where(o => o.IsStop).ToList();
        IEnumerable<Order> triggerSpotOrders = triggerOrders.Where(o => o.CurrencyPair.IsSpot);
        IEnumerable<Order> triggerPerpOrders = triggerOrders.Where(o => o.CurrencyPair.IsPerpetual);

        foreach (Order order in triggerSpotOrders)
        {
            _client.PerpetualFuturesApi.Trading.CancelTriggerOrdersAsync(Usdt, order.CurrencyPair.Symbol);
        }

        foreach (Order order in triggerPerpOrders)
        {
            _client.PerpetualFuturesApi.Trading.CancelTriggerOrdersAsync(Settle, order.CurrencyPair.Symbol);
        }
    }

    public override async Task CancelOrderAsync(Order order)
    {
        CurrencyPair pair = order.CurrencyPair;
        // Every market type other than Spot takes the perpetual branch.
        if (pair.MarketType == MarketType.Spot)
        {
            // Limit orders use the plain cancel endpoint and every other type uses the trigger
            // endpoint; the id must parse as a long, or an exception is thrown before any request.
            if (order.Type is CommonOrderType.LimitSell or CommonOrderType.LimitBuy)
            {
                var orderResult = await _client.SpotApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, long.Parse(order.Id));
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, pair, orderResult);
            }
            else
            {
                var orderResult = await _client.SpotApi.Trading.CancelTriggerOrderAsync(long.Parse(order.Id));
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, pair, orderResult);
            }
        }
        else
        {
            if (order.Type is CommonOrderType.LimitSell or CommonOrderType.LimitBuy)
            {
                // Perpetual calls are addressed with the pair's quote asset.
                var orderResult = await _client.PerpetualFuturesApi.Trading.CancelOrderAsync(pair.QuoteAsset, long.Parse(order.Id));
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, pair, orderResult);
            }
            else
            {
                var orderResult = await _client.PerpetualFuturesApi.Trading.CancelTriggerOrderAsync(pair.QuoteAsset, long.Parse(order.Id));
                TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, pair, orderResult);
            }
        }
    }
    #endregion Manual

    #region Automatic
    public override async Task CancelAllOrdersAsync(List<Order> orders)
    {
        // An empty list returns without any exchange call.
        if (orders.Count == 0)
        {
            return;
        }

        // All cancellations start at once; awaiting Task.WhenAll rethrows the first exception only
        // after every task has finished.
        await Task.WhenAll(orders.Select(CancelOrderInBatchAsync));
    }
    #endregion Automatic
}
