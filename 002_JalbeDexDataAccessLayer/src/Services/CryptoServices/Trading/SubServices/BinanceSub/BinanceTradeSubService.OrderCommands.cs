/*
 * Sends order commands to Binance and mirrors the exchange state into the service's shared
 * `Orders`, `Account` and `Positions` stores. Almost every order is placed through the USD-M
 * futures API. The spot API is tried as a second source when an order lookup or cancel fails on
 * futures. Most placement methods follow one pattern: call the exchange, show `res.Error` through
 * `NotificationManager` on failure, and register the result with
 * `TradeSubServiceOperationsHelper.TryGetOrAddOrder` on success. `GetOrdersAsync` is the full
 * resync: it rebuilds local orders and balances from open futures, conditional and spot orders and
 * from both account endpoints.
 */
using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Interfaces.Clients.UsdFuturesApi;
using Binance.Net.Objects.Models;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Settings.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub
{
    public sealed partial class BinanceTradeSubService : TradeSubServiceBase
    {
        /// <summary>
        /// Places a futures market order. The client order id is the referral prefix from
        /// `ExchangeReferralHelper` for the pair. With `reduceOnly` true, the exchange may only
        /// shrink an existing position.
        /// </summary>
        public async Task OpenMarketOrderAsync(CurrencyPair currencyPair, OrderSide orderSide, bool reduceOnly, decimal quantity)
        {
            var res = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                currencyPair.Symbol,
                orderSide,
                FuturesOrderType.Market,
                quantity,
                reduceOnly: reduceOnly,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair));
            // A failed call only raises a notification, so callers never see an exception or a
            // return value from this method.
            if (!res.Success)
                NotificationManager.ShowNotification(res.Error);
            else
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(res, currencyPair);
        }
        /// <summary>
        /// Walks every locally stored Binance order. Each order's body runs inside its own
        /// try/catch, so an error on one order, such as `long.Parse` throwing on a non-numeric
        /// `Id`, is shown as a notification and the loop moves on to the next order.
        /// </summary>
        public async Task Test_StopOrCancelAllOrdersAsync()
        {
            foreach (var o in Orders.GetItems(o => o.CurrencyPair.ExchangeType == CommonExchangeType.Binance))
            {
                try
                {
                    // For market and stop orders, the order is looked up on futures first and then
                    // on spot. An order found on neither is skipped.
                    if (o.Type == CommonOrderType.Market || o.Type == CommonOrderType.Stop)
                    {
                        var futuresOrder = await client.UsdFuturesApi.Trading.GetOrderAsync(o.CurrencyPair.Symbol, orderId: long.Parse(o.Id));
                        if (!futuresOrder.Success || futuresOrder.Data == null)
                        {
                            var spotOrder = await client.SpotApi.Trading.GetOrderAsync(o.CurrencyPair.Symbol, orderId: long.Parse(o.Id));
                            if (!spotOrder.Success || spotOrder.Data == null)
                                continue;
                        }
                    }
                    else if (o.Type == CommonOrderType.TrailingStop)
                    {
                        // For a trailing-stop order, every open order on the symbol is cancelled,
                        // on both the futures and the spot market.
                        _ = client.UsdFuturesApi.Trading.CancelAllOrdersAsync(o.CurrencyPair.Symbol);
                        _ = client.SpotApi.Trading.CancelAllOrdersAsync(o.CurrencyPair.Symbol);
                    }
                }
                catch (Exception ex)
                {
                    _ = NotificationManager.ShowNotificationAsync(ex.Message);
                }
            }
        }
        /// <summary>
        /// Cancels orders one at a time in local store order. Each `CancelOrderAsync` call finishes
        /// before the next starts.
        /// </summary>
        public async Task CancelAllOrdersAsync()
        {
            foreach (var o in Orders.GetItems(o => o.CurrencyPair.ExchangeType == CommonExchangeType.Binance))
                await CancelOrderAsync(o);
        }
        /// <summary>
        /// Cancels one locally known order, but only if the exchange still reports it. The method
        /// first confirms that the id exists on futures or spot. It then lists the symbol's open
        /// orders and cancels the entry whose numeric id matches `order.Id`.
        /// </summary>
        public async Task CancelOrderAsync(Order order)
        {
            // Existence is decided only by the request's `Success` flag, first on futures and then
            // on spot. `order.Id` must parse as a `long`, or a `FormatException` is thrown.
            var isHasOrder = (await client.UsdFuturesApi.Trading.GetOrderAsync(order.CurrencyPair.Symbol, orderId: long.Parse(order.Id))).Success;
            if (!isHasOrder)
                isHasOrder = (await client.SpotApi.Trading.GetOrderAsync(order.CurrencyPair.Symbol, orderId: long.Parse(order.Id))).Success;

            if (isHasOrder)
            {
                var orderResults = await client.UsdFuturesApi.Trading.GetOpenOrdersAsync(symbol: order.CurrencyPair.Symbol);
                // A null list marks a failed futures request. Only then are spot open orders
                // fetched. If the spot request also fails, the list ends up empty and no cancel
                // happens.
                var openOrders = orderResults.Success ? orderResults.Data.Select(o => (o.Symbol, o.Id)).ToList() : null;
                if (openOrders == null)
                {
                    var spotOrderResults = await client.SpotApi.Trading.GetOpenOrdersAsync(symbol: order.CurrencyPair.Symbol);
                    openOrders = spotOrderResults.Success ? spotOrderResults.Data.Select(o => (o.Symbol, o.Id)).ToList() : new List<(string Symbol, long Id)>();
                }

                foreach (var o in openOrders)
                {
                    // Each listed order is checked again on futures, then spot. An order neither
                    // market reports is skipped.
                    var futuresOrder = await client.UsdFuturesApi.Trading.GetOrderAsync(o.Symbol, orderId: o.Id);
                    if (!futuresOrder.Success || futuresOrder.Data == null)
                    {
                        var spotOrder = await client.SpotApi.Trading.GetOrderAsync(o.Symbol, orderId: o.Id);
                        if (!spotOrder.Success || spotOrder.Data == null)
                            continue;
                    }

                    // The match compares the local string id with the exchange's numeric id in
                    // text form. For example, local "123456" matches exchange id 123456.
                    if (order.Id == o.Id.ToString())
                    {
                        // The futures cancel runs first. The continuation sends a spot cancel when
                        // the futures result is null or unsuccessful.
                        _ = client.UsdFuturesApi.Trading.CancelOrderAsync(o.Symbol, orderId: o.Id).ContinueWith(t =>
                        {
                            if (t.Result == null || !t.Result.Success)
                            {
                                client.SpotApi.Trading.CancelOrderAsync(o.Symbol, orderId: o.Id);
                            }
                        });
                        // The `is var` pattern binds whatever entry `TryGetOrCreateAsync` returns
                        // for this order. That entry's type is then set to `Limit`.
                        if ((await Orders.TryGetOrCreateAsync(order)) is var orderCollection)
                        {
                            orderCollection.Type = CommonOrderType.Limit;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Cancels every open order for the symbol on futures, then on spot. The spot call starts
        /// only after the futures call completes.
        /// </summary>
        public async Task CancelOrdersBySymbolAsync(CurrencyPair currencyPair)
        {
            await client.UsdFuturesApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
            await client.SpotApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
        }
        /// <summary>
        /// Lists the symbol's open futures orders. It keeps the plain `TakeProfit` and
        /// `TakeProfitMarket` types and cancels each one in turn.
        /// </summary>
        public async Task CancelTakeProfitOrdersByMarket(CurrencyPair currencyPair)
        {
            var orderResults = await client.UsdFuturesApi.Trading.GetOpenOrdersAsync(symbol: currencyPair.Symbol);
            var tpOrders = orderResults.Data.Where(data => data.Type == FuturesOrderType.TakeProfit || data.Type == FuturesOrderType.TakeProfitMarket);

            foreach (var o in tpOrders)
                await client.UsdFuturesApi.Trading.CancelOrderAsync(o.Symbol, orderId: o.Id);
        }
        /// <summary>
        /// Places a futures limit order at `price`. `GoodTillCanceled` keeps it on the book until
        /// it fills or is cancelled.
        /// </summary>
        public async Task OpenLimitOrderAsync(CurrencyPair currencyPair, OrderSide orderSide, bool reduceOnly, decimal quantity, decimal price)
        {
            var res = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                currencyPair.Symbol,
                orderSide,
                FuturesOrderType.Limit,
                quantity,
                price: price,
                reduceOnly: reduceOnly,
                timeInForce: TimeInForce.GoodTillCanceled,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair));
            if (!res.Success)
                NotificationManager.ShowNotification(res.Error);
            else
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(res, currencyPair);
        }
        /// <summary>
        /// Generic futures placement. The optional arguments are passed through to
        /// `PlaceOrderAsync`. `triggerPrice` is sent as both `stopPrice` and `activationPrice`, so
        /// one value serves stop types and trailing types. `trailingDelta` becomes the
        /// `callbackRate`.
        /// </summary>
        public async Task OpenConditionalOrderAsync(
            OrderSide side,
            FuturesOrderType orderType,
            decimal quantity,
            CurrencyPair currencyPair,
            decimal? price = null,
            decimal? triggerPrice = null,
            decimal? trailingDelta = null,
            TimeInForce? timeInForce = null,
            bool? reduceOnly = null,
            bool? closePosition = null,
            PositionSide? positionSide = null,
            WorkingType? workingType = null
        )
        {
            var res = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                            symbol: currencyPair.Symbol,
                            side: side,
                            type: orderType,
                            quantity: quantity,
                            price: price,
                            positionSide: positionSide,
                            timeInForce: timeInForce,
                            reduceOnly: reduceOnly,
                            newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
                            stopPrice: triggerPrice,
                            activationPrice: triggerPrice,
                            callbackRate: trailingDelta,
                            workingType: workingType,
                            closePosition: closePosition
                        );
            if (!res.Success)
                NotificationManager.ShowNotification(res.Error);
            else
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(res, currencyPair);
        }
        /// <summary>
        /// Sets a take-profit order that closes the whole position. Quantity is null and
        /// `closePosition` is true. The side is the reverse of the entry: entry `Buy` (long) gives
        /// a `Sell` take-profit, and entry `Sell` gives `Buy`.
        /// </summary>
        public async Task SetTakeProfitLimitAsync(CurrencyPair currencyPair, OrderSide entrySide, decimal reference, decimal price)
        {
            // Both prices are truncated to the pair's precision before they are sent. For example,
            // with a precision of 2 digits, 101.239 becomes 101.23.
            reference = Calc.TruncateByPrec(reference, currencyPair.Precision);
            price = Calc.TruncateByPrec(price, currencyPair.Precision);

            bool isLong = entrySide == OrderSide.Buy;
            var tpSide = isLong ? OrderSide.Sell : OrderSide.Buy;

            // `reference` is sent as the activation price. The trigger follows the mark price, not
            // the last trade price.
            var res = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                currencyPair.Symbol,
                tpSide,
                FuturesOrderType.TakeProfit,
                null,
                price: price,
                timeInForce: TimeInForce.GoodTillCanceled,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
                activationPrice: reference,
                workingType: WorkingType.Mark,
                closePosition: true);
            if (!res.Success)
                NotificationManager.ShowNotification(res.Error);
            else
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(res, currencyPair);
        }
        /// <summary>
        /// Same as `SetTakeProfitLimitAsync`, except that it closes only `quantity`. `reduceOnly:
        /// true` stops the order from opening or flipping a position.
        /// </summary>
        public async Task OpenTakeProfitLimitAsync(CurrencyPair currencyPair, OrderSide entrySide, decimal quantity, decimal reference, decimal price)
        {
            reference = Calc.TruncateByPrec(reference, currencyPair.Precision);
            price = Calc.TruncateByPrec(price, currencyPair.Precision);

            bool isLong = entrySide == OrderSide.Buy;
            var side = isLong ? OrderSide.Sell : OrderSide.Buy;

            var res = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                currencyPair.Symbol,
                side,
                FuturesOrderType.TakeProfit,
                quantity,
                price: price,
                timeInForce: TimeInForce.GoodTillCanceled,
                reduceOnly: true,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
                activationPrice: reference,
                workingType: WorkingType.Mark
            );
            if (!res.Success)
                NotificationManager.ShowNotification(res.Error);
            else
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(res, currencyPair);
        }
        /// <summary>
        /// Returns true when the pair has no futures market, because there is nothing to change.
        /// Otherwise it returns true only if the leverage change succeeds.
        /// </summary>
        public async Task<bool> SetLeverageAsync(CurrencyPair currencyPair, int leverage, bool canHasOrders)
        {
            if (!currencyPair.HasFutures)
            {
                return true;
            }

            // Open orders block the change only when the caller passes `canHasOrders` false. If
            // the open-orders request itself fails, the check is skipped and the leverage change
            // is still attempted.
            var allOrders = await client.UsdFuturesApi.Trading.GetOpenOrdersAsync(currencyPair.Symbol);
            if (allOrders.Success && allOrders.Data.Any() && !canHasOrders)
            {
                NotificationManager.ShowNotification($"For {currencyPair.Symbol} {Loc.Get("XamlResources__CancelAllOrdersAndSetLeverage")}");
                return false;
            }
            var result = await client.UsdFuturesApi.Account.ChangeInitialLeverageAsync(currencyPair.Symbol, leverage);
            if (!result.Success)
            {
                NotificationManager.ShowNotification(result.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the leverage brackets for the symbol. It returns the `InitialLeverage` of the
        /// first bracket of the first symbol entry. For example, bracket leverages [125, 100, 50]
        /// return 125.
        /// </summary>
        public async Task<int> GetLeverageAsync(CurrencyPair currencyPair)
        {
            var allBrackets = await client.UsdFuturesApi.Account.GetBracketsAsync(currencyPair.Symbol);
            
            if (allBrackets.Success && allBrackets.Data != null)
            {
                // Returns 0 when the request fails, no symbol entry comes back, or the bracket
                // list is empty.
                return allBrackets.Data.FirstOrDefault()?.Brackets.Select(b => b.InitialLeverage).FirstOrDefault() ?? 0;
            }
            return 0;
        }
        /// <summary>
        /// Re-creates a batch of stored orders on the exchange, dispatching on each order's common
        /// type. Every order must first be found on futures or spot by its numeric id. Orders found
        /// on neither are reported with the futures error and skipped.
        /// </summary>
        public async Task CreateOrdersAsync(Order[] orders)
        {
            var clientOrders = orders.ToList();

            foreach (var o in clientOrders)
            {
                var order = await client.UsdFuturesApi.Trading.GetOrderAsync(o.CurrencyPair.Symbol, orderId: long.Parse(o.Id));
                if (!order.Success || order.Data == null)
                {
                    var spotOrder = await client.SpotApi.Trading.GetOrderAsync(o.CurrencyPair.Symbol, orderId: long.Parse(o.Id));
                    if (!spotOrder.Success || spotOrder.Data == null)
                    {
                        NotificationManager.ShowNotification(order.Error);
                        continue;
                    }
                }

                // A limit order is placed again on futures with `TimeInForce` mapped from the
                // stored value. Its client id is the referral prefix followed by the stored id.
                if (o.Type == CommonOrderType.Limit)
                {
                    var newOrder = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                        o.CurrencyPair.Symbol,
                        o.Side == CommonOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                        FuturesOrderType.Limit,
                        o.Quantity,
                        price: o.Price,
                        reduceOnly: o.ReduceOnly,
                        timeInForce: o.TimeInForce.ToTimeInForce(),
                        newClientOrderId: $"{ExchangeReferralHelper.Get(o.CurrencyPair)}{o.Id}");
                    if (newOrder.Success)
                    {
                        // After the new limit order is accepted, the old order is cancelled by its
                        // numeric id. `origClientOrderId` is set to the parent id with a `_tac`
                        // suffix.
                        _ = client.UsdFuturesApi.Trading.CancelOrderAsync(o.CurrencyPair.Symbol, orderId: long.Parse(o.Id), origClientOrderId: $"{o.ParentId}_tac");

                        if (newOrder.Success)
                        {
                            if ((await this.Orders.TryGetOrCreateAsync(o)) is var orderCollection)
                            {
                                orderCollection.Type = CommonOrderType.Limit;
                            }
                        }
                    }
                    else
                        NotificationManager.ShowNotification(newOrder.Error);
                }
                else if (o.Type == CommonOrderType.AverageLimit)
                {
                    // An average-limit order is not re-created as a limit order. It is filled
                    // immediately as a market order for the stored quantity and side.
                    await ConvertToMarketAsync(o.CurrencyPair, o.Quantity, o.Side == CommonOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell);
                }
                else if (o.Type == CommonOrderType.StopLimit)
                {
                    // For a stop-limit order, `Value` must hold a single decimal. `decimal.Parse`
                    // throws on anything else, and the catch-free loop passes that exception to
                    // the caller.
                    decimal price = decimal.Parse(o.Value);

                    // The stop-limit order is re-created as a close-position stop-market order
                    // triggered at the parsed price. No limit price is sent.
                    var newOrder = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                        o.CurrencyPair.Symbol,
                        o.Side == CommonOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                        FuturesOrderType.StopMarket,
                        o.Quantity,
                        price: null,
                        reduceOnly: true,
                        closePosition: true,
                        newClientOrderId: $"{ExchangeReferralHelper.Get(o.CurrencyPair)}{o.Id}",
                        stopPrice: price);
                    if (newOrder.Success)
                    {
                        if ((await this.Orders.TryGetOrCreateAsync(o)) is var orderCollection)
                        {
                            orderCollection.Type = CommonOrderType.StopLimit;
                        }
                    }
                    else
                        NotificationManager.ShowNotification(newOrder.Error);
                }
                else if (o.Type == CommonOrderType.StopMarket)
                {
                    // For a stop-market order, `Value` holds ';'-separated parts, and only the
                    // first part is read as the stop price. For example, "61250.5;0.1" gives
                    // 61250.5. If the first part is not a number, the stop price becomes 0.
                    var priceParts = o.Value.Split(';');

                    decimal.TryParse(priceParts[0], out decimal stopPrice);

                    var newOrder = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                        o.CurrencyPair.Symbol,
                        Enum.Parse<OrderSide>(o.Side.ToString()),
                        FuturesOrderType.StopMarket,
                        quantity: null,
                        reduceOnly: true,
                        closePosition: true,
                        newClientOrderId: $"{ExchangeReferralHelper.Get(o.CurrencyPair)}{o.Id}",
                        stopPrice: stopPrice);
                    if (newOrder.Success)
                    {
                        if ((await this.Orders.TryGetOrCreateAsync(o) is var orderCollection))
                        {
                            orderCollection.Type = CommonOrderType.StopMarket;
                        }
                    }
                    else
                        NotificationManager.ShowNotification(newOrder.Error);
                }
                else if (o.Type == CommonOrderType.OCO)
                {
                    // For an OCO order, `Value` must contain at least two '|' parts, each in the
                    // form "value;precision". Fewer parts, or a missing ';', throw an index
                    // exception.
                    var valueParts = o.Value.Split('|');

                    var part1 = valueParts[0];
                    var part2 = valueParts[1];

                    // Builds two reduce-only child orders. Each gets a fresh GUID id, the parent's
                    // pair, account, side, group and quantity, and its type from `ToType()` on its
                    // own part.
                    Order[] orderParts =
                    [
                        new(){
                            Id = Guid.NewGuid().ToString(),
                            CurrencyPair = o.CurrencyPair,
                            Account = o.Account,
                            Type = part1.ToType(),
                            Value = part1.Split(';')[0],
                            Side = o.Side,
                            ParentId = o.Id,
                            ComparePrecisionString = part1.Split(';')[1],
                            Group = o.Group,
                            Quantity = o.Quantity,
                            ReduceOnly = true
                        },
                        new(){
                            Id = Guid.NewGuid().ToString(),
                            CurrencyPair = o.CurrencyPair,
                            Account = o.Account,
                            Type = part2.ToType(),
                            Value = part2.Split(';')[0],
                            Side = o.Side,
                            ParentId = o.Id,
                            ComparePrecisionString = part2.Split(';')[1],
                            Group = o.Group,
                            Quantity = o.Quantity,
                            ReduceOnly = true
                        }
                    ];

                    foreach (var item in orderParts)
                    {
                        // The children's ids are recorded on the parent before the children are
                        // submitted, so the parent lists its legs.
                        o.Childs.Add(item.Id);
                    }

                    // The two children go back through `CreateOrdersAsync` with the same per-type
                    // dispatch. The parent is then stored locally.
                    this.CreateOrdersAsync(orderParts);
                    await this.Orders.TryGetOrCreateAsync(o);
                }
                else if (o.Type == CommonOrderType.TakeProfitLimit)
                {
                    // For a take-profit-limit order, `Value` is "stopPrice;price". The first part
                    // is the trigger and the last part is the limit price. With one part, both
                    // take the same value. A non-number becomes 0.
                    var prices = o.Value.Split(';');

                    decimal.TryParse(prices.First(), out decimal stopPrice);
                    decimal.TryParse(prices.Last(), out decimal price);

                    // The take-profit side is the reverse of the stored side, as in
                    // `SetTakeProfitLimitAsync`.
                    bool isLong = o.Side.ToOrderSide() == OrderSide.Buy;

                    var side = isLong ? OrderSide.Sell : OrderSide.Buy;

                    var priceNet = await client.UsdFuturesApi.ExchangeData.GetMarkPriceAsync(o.CurrencyPair.Symbol);

                    // The order is re-created only while the mark price is above the trigger. For
                    // example, mark 100 and stop 95 places it. Mark 90 and stop 95 skips the order
                    // and leaves the local store untouched.
                    if (priceNet.Data.MarkPrice > stopPrice)
                    {
                        var exchange = await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                                o.CurrencyPair.Symbol,
                                side,
                                FuturesOrderType.TakeProfit,
                                quantity: null,
                                price: price,
                                newClientOrderId: $"{ExchangeReferralHelper.Get(o.CurrencyPair)}{o.Id}",
                                activationPrice: stopPrice,
                                workingType: WorkingType.Mark,
                                closePosition: true);

                        // The original order is cancelled by numeric id only after the new
                        // take-profit order is accepted.
                        if(exchange.Success)
                            _ = client.UsdFuturesApi.Trading.CancelOrderAsync(o.CurrencyPair.Symbol, orderId: long.Parse(o.Id));
                    }
                    else
                        continue;

                    if ((await this.Orders.TryGetOrCreateAsync(o)) is var orderCollection)
                    {
                        orderCollection.Type = CommonOrderType.TakeProfitLimit;
                    }
                }
            }
        }
        /// <summary>
        /// Places a non-reduce-only futures market order for `quantity`. No success check or
        /// notification follows, and the exchange result is discarded.
        /// </summary>
        public async Task ConvertToMarketAsync(CurrencyPair currencyPair, decimal? quantity, OrderSide side)
        {
            await client.UsdFuturesApi.Trading.PlaceOrderAsync(
                currencyPair.Symbol,
                side,
                FuturesOrderType.Market,
                quantity,
                reduceOnly: false,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair));
        }

        /// <summary>
        /// Full resync. It cancels all orders for `currencyPair`, re-creates the open futures
        /// orders in batches, then merges conditional orders, spot orders and both account balances
        /// into the local stores.
        /// </summary>
        public async Task GetOrdersAsync(CurrencyPair currencyPair)
        {
            await CancelOrdersBySymbolAsync(currencyPair);

            var futuresPairs = this.GetCurrencyPairs().ToList();
            var limitOrderResults = await this.client.UsdFuturesApi.Trading.GetOpenOrdersAsync();
            
            // `TakeProfitMarket` orders are left out. Each remaining order is mapped to a common
            // `Order` through its futures pair, and a symbol with no known futures pair throws
            // `NotImplementedException`. A failed request gives an empty list.
            var restOrders = !limitOrderResults.Success ? new List<Order>() : limitOrderResults.Data.Where(o => o.Type != FuturesOrderType.TakeProfitMarket)
                                                   .GroupBy(o => futuresPairs.FirstOrDefault(cp => cp.MarketType == MarketType.Futures && Str.Equals(cp.Symbol, o.Symbol)) ?? throw new NotImplementedException(Loc.Get("XamlResources__UnknownSymbolException")))
                                                   .SelectMany(group => group.Select(o => TradeMapper.ToCommon(group.Key, o)))
                                                   .ToList();
            
            // Orders go out in chunks of at most five. `batchCount` is count/5 + 1. For 12 orders
            // that is 3 batches of 5, 5 and 2. For 10 orders it is also 3, and the last
            // `GetRange(10, 0)` is an empty batch.
            var batchCount = restOrders.Count() / 5 + 1;

            for (int i = 0; i < batchCount; i++)
            {
                try
                {
                    int index = i * 5;
                    // `lastIndex` is the chunk length, not an end index. It is 5 while at least
                    // five orders remain, otherwise the remainder.
                    int lastIndex = restOrders.Count() - index >= 5 ? 5 : restOrders.Count() - index;

                    CreateOrdersAsync(restOrders.GetRange(index, lastIndex).ToArray());
                }
                catch(Exception ex)
                {
                    await NotificationManager.ShowNotificationAsync(ex.Message);
                }
            }

            // Conditional orders are fetched before the second cancel of the pair's orders. The
            // pre-cancel list is what gets stored locally below.
            var conditionalOrderResults = await client.UsdFuturesApi.Trading.GetOpenConditionalOrdersAsync();

            await CancelOrdersBySymbolAsync(currencyPair);

            if (conditionalOrderResults.Success)
            {
                var conditionalPairs = this.GetCurrencyPairs().ToList();
                // Each conditional order is mapped with the same futures-pair lookup, and unknown
                // symbols throw.
                var conditionalOrders = conditionalOrderResults.Data.GroupBy(o => conditionalPairs.FirstOrDefault(cp => cp.MarketType == MarketType.Futures && Str.Equals(cp.Symbol, o.Symbol)) ?? throw new NotImplementedException(Loc.Get("XamlResources__UnknownSymbolException")))
                                                                    .SelectMany(group => group.Select(o => TradeMapper.ToCommon(group.Key, o)))
                                                                    .ToList();

                foreach (var orderMap in conditionalOrders)
                    await this.Orders.TryGetOrCreateAsync(orderMap);
            }

            var spotOrderResults = await this.client.SpotApi.Trading.GetOpenOrdersAsync();

            if (spotOrderResults.Success)
            {
                var spotPairs = this.GetCurrencyPairs().ToList();
                // Spot orders match pairs by symbol ignoring case and only among spot pairs. Each
                // pair's orders are wrapped in their own collection, then stored one by one.
                var spotOrderGroups = spotOrderResults.Data.GroupBy(o => spotPairs.FirstOrDefault(cp => cp.MarketType == MarketType.Spot && string.Equals(cp.Symbol, o.Symbol, StringComparison.OrdinalIgnoreCase)) ?? throw new NotImplementedException(Loc.Get("XamlResources__UnknownSymbolException")))
                                                           .Select(group => new EnhancedObservableCollection<Order>(group.Select(o => TradeMapper.ToCommon(group.Key, o))))
                                                           .ToList();

                foreach (var spotOrders in spotOrderGroups)
                    foreach (var spotOrder in spotOrders)
                        await this.Orders.TryGetOrCreateAsync(spotOrder);
            }

            var balanceResults = await this.client.UsdFuturesApi.Account.GetAccountInfoV3Async();

            if (balanceResults.Success)
            {
                // Futures assets are kept if they are the service's quote or base currency, or if
                // they have a non-zero wallet or available balance. Each is keyed by exchange,
                // account type and asset name.
                var account = balanceResults.Data.Assets.Where(b => Str.Equals(b.Asset, quoteCurrency) || Str.Equals(b.Asset, baseCurrency) || b.WalletBalance != 0 || b.AvailableBalance != 0)
                                           .ToDictionary(b => new AssetKey(CommonExchangeType.Binance, CommonAccountType.Futures, b.Asset), b => new Asset
                                           {
                                               ExchangeType = CommonExchangeType.Binance,
                                               AccountType = CommonAccountType.Futures,
                                               AssetName = b.Asset,
                                               AvailableBalance = b.AvailableBalance,
                                               UnrealizedPnl = b.UnrealizedProfit,
                                               WalletBalance = b.WalletBalance
                                           });
                // Entries are written by key, so existing assets are overwritten and assets
                // missing from this response stay in `Account`.
                account.ToList().ForEach(a => this.Account[a.Key] = a.Value);
            }

            var spotBalanceResults = await this.client.SpotApi.Account.GetAccountInfoAsync();

            if (spotBalanceResults.Success)
            {
                // The spot balances go through the same filter and merge. `Total` maps to the
                // wallet balance, and the unrealized PnL is fixed at 0 because spot holdings have
                // none.
                var balance = spotBalanceResults.Data.Balances.Where(b => Str.Equals(b.Asset, quoteCurrency) || Str.Equals(b.Asset, baseCurrency) || b.Total != 0 || b.Available != 0)
                                             .ToDictionary(b => new AssetKey(CommonExchangeType.Binance, CommonAccountType.Spot, b.Asset), b => new Asset
                                             {
                                                 ExchangeType = CommonExchangeType.Binance,
                                                 AccountType = CommonAccountType.Spot,
                                                 AssetName = b.Asset,
                                                 AvailableBalance = b.Available,
                                                 UnrealizedPnl = 0,
                                                 WalletBalance = b.Total
                                             });

                balance.ToList().ForEach(b => this.Account[b.Key] = b.Value);
            }
        }

        /// <summary>
        /// Replaces `Positions` with all futures positions whose entry price is non-zero, mapped
        /// through a case-insensitive futures-pair lookup. Unknown symbols throw.
        /// </summary>
        public async Task GetPositionsAsync(CurrencyPair currencyPair)
        {
            var chartPairs = this.GetCurrencyPairs();
            var positionsResults = await this.client.UsdFuturesApi.Trading.GetPositionsAsync();

            Positions = positionsResults.Data.Where(p => p.EntryPrice != 0)
                                             .GroupBy(p => chartPairs.FirstOrDefault(sp => sp.MarketType == MarketType.Futures && string.Equals(sp.Symbol, p.Symbol, StringComparison.OrdinalIgnoreCase)) ?? throw new NotImplementedException(Loc.Get("XamlResources__UnknownSymbolException")))
                                             .SelectMany(group => group.Select(p => TradeMapper.ToCommon(group.Key, p))).ToList();
        }

        /// <summary>
        /// Closes the futures position on `cp` with a reduce-only market order, after cancelling
        /// all of the symbol's futures orders. It returns false when the positions request fails or
        /// when no open position matches the symbol exactly.
        /// </summary>
        public async Task<bool> ClosePositionOnCurrencyPair(CurrencyPair cp)
        {
            await client.UsdFuturesApi.Trading.CancelAllOrdersAsync(cp.Symbol);

            var response = await this.client.UsdFuturesApi.Trading.GetPositionsAsync();

            if (response.Success)
            {
                var allPositions = response.Data;
                var positionToClose = allPositions.FirstOrDefault(p => p.Symbol == cp.Symbol);

                if (positionToClose == null || positionToClose.EntryPrice == 0)
                    return false;

                var pearCurrencyPairs = this.GetCurrencyPairs();
                _ = this.Update(pearCurrencyPairs);
                var currencyPair = pearCurrencyPairs.FirstOrDefault(pcp => pcp.Symbol == cp.Symbol);

                // A long position is closed with a `Sell`, and any other side with a `Buy`.
                // Non-long quantities are sent as absolute values, so a short of -0.5 closes with
                // a quantity of 0.5.
                var closeOrderResults = await this.client.UsdFuturesApi.Trading.PlaceOrderAsync(
                                                                        symbol: positionToClose.Symbol,
                                                                        side: positionToClose.PositionSide == PositionSide.Long ? OrderSide.Sell : OrderSide.Buy,
                                                                        type: FuturesOrderType.Market,
                                                                        quantity: positionToClose.PositionSide == PositionSide.Long ? positionToClose.Quantity : Math.Abs(positionToClose.Quantity),
                                                                        reduceOnly: true,
                                                                        newClientOrderId: ExchangeReferralHelper.Get(cp)
                                                                    );

                if (!closeOrderResults.Success)
                    NotificationManager.ShowNotification(closeOrderResults.Error);
                else
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(closeOrderResults, cp);

                // Returns true once a close order has been attempted. A rejected close order is
                // only shown as a notification and does not change the return value.
                return true;
            }
            else
            {
                NotificationManager.ShowNotification(response.Error);
                return false;
            }
        }

        /// <summary>
        /// Places a reduce-only stop-market order at `price` truncated to the pair's precision. The
        /// client id is the referral prefix followed by `orderId`, and the exchange result is not
        /// inspected.
        /// </summary>
        public async Task SetStopMarketOrder(string orderId, OrderSide side, CurrencyPair currencyPair, decimal price)
        {
            var resultsStopMarket = await this.client.UsdFuturesApi.Trading.PlaceOrderAsync(
                                                    currencyPair.Symbol,
                                                    side,
                                                    FuturesOrderType.StopMarket,
                                                    null,
                                                    reduceOnly: true,
                                                    newClientOrderId: $"{ExchangeReferralHelper.Get(currencyPair)}{orderId}",
                                                    stopPrice: Calc.TruncateByPrec(price, currencyPair.Precision));
        }
        /// <summary>
        /// Like `SetStopMarketOrder`, but the stop price is the ticker's last traded price. If the
        /// ticker request fails, no order is placed.
        /// </summary>
        public async Task SetStopMarketOnCurrentPrice(string orderId, OrderSide side, CurrencyPair currencyPair)
        {
            var priceChangeResults = await this.client.UsdFuturesApi.ExchangeData.GetTickerAsync(currencyPair.Symbol);

            if (priceChangeResults.Success)
            {
                var price = priceChangeResults.Data.LastPrice;
                var resultsStopMarket = await this.client.UsdFuturesApi.Trading.PlaceOrderAsync(
                                                        currencyPair.Symbol,
                                                        side,
                                                        FuturesOrderType.StopMarket,
                                                        null,
                                                        reduceOnly: true,
                                                        newClientOrderId: $"{ExchangeReferralHelper.Get(currencyPair)}{orderId}",
                                                        stopPrice: Calc.TruncateByPrec(price, currencyPair.Precision));
            }
        }
    }
}
