/*
 * Places Binance orders that open a position only once a trigger price is reached, in a stop
 * variant and a take-profit variant that differ only in order type. Each method first looks up the
 * pair's first tracked order flagged as a position and, when asked, awaits its closing before
 * sending anything new. It then branches on market type: spot pairs get a spot stop-loss or
 * take-profit order, and every other market type gets a USD futures conditional market order. A
 * successful response is registered with TradeSubServiceOperationsHelper, while an error response
 * is shown as an error notification and the method returns normally.
 */
using System;
using System.Threading.Tasks;

using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients;

using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Common;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Enums;

using JalbeDex.ApplicationCore.Primitives.Enums.Common;
using JalbeDex.ApplicationCore.Primitives.Enums.Exchanges;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;

using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub
{
    /// <summary>
    /// TradeSubService для <see cref="CryptoExchangeEnum.Binance"/>.
    /// Обёртка над <see cref="IBinanceRestClient"/>.
    /// </summary>
    public sealed partial class BinanceTradeSubService : TradeSubServiceBase
    {
        /// <summary>
        /// Opens a position through a stop-triggered order. Order side comes from RealPositionSide:
        /// Long sends Buy and any other value sends Sell, so side and quantity sign are
        /// independent.
        /// </summary>
        public override async Task MarketStopOpenPositionAsync(CurrencyPair currencyPair, bool needClosePrevious, Position position, decimal triggerPrice)
        {
            // Закрываем предыдущую позицию, если нужно
            var prev = Orders.GetFirst(currencyPair, o => o.IsPosition);
            // The previous position is looked up even when needClosePrevious is false, but it is
            // closed only when both conditions hold. With no tracked position, the new order is
            // placed without any closing step. The await means the closing call finishes before
            // the opening order is sent.
            if (needClosePrevious && prev != null)
                await ClosePreviousPositionAsync(prev);

            // Only Spot takes this branch; every other market type falls through to the USD
            // futures API.
            if (currencyPair.MarketType == MarketType.Spot)
            {
                // The quantity is sent as a magnitude, so a position.Quantity of -0.5 and one of
                // 0.5 send the same size, and the direction comes only from the side argument.
                var qty = ExchangeUtils.TryFloorToPrecision(position.Quantity, currencyPair.LotQuantityStep);

                // On spot the trigger is passed as stopPrice on a StopLoss order, and the client
                // order id comes from ExchangeReferralHelper for this pair.
                var placeOrder = await _client.SpotApi.Trading.PlaceOrderAsync(
                    symbol: currencyPair.Symbol,
                    side: position.RealPositionSide == RealPositionSide.Long ? OrderSide.Buy : OrderSide.Sell,
                    type: SpotOrderType.StopLoss,
                    quantity: Math.Abs(qty),
                    newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
                    stopPrice: triggerPrice);
                // Only a successful response is added to the tracked orders. A failed one is
                // reported to the user and not retried, and nothing is thrown to the caller.
                if (placeOrder.Success)
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrder, currencyPair);
                else
                    NotificationManager.ShowNotification(placeOrder.Error, null, NotificationType.Error);
            }
            else
            {
                // Quantity is position.Quantity floored to the lot step and sent unsigned. It is
                // followed by the two trailing flags, which Binance.Net maps to the close-position
                // and price-protect options; close-position is off so the order opens a position of
                // that size. Any position.Side outside Long, Short and
                // Combined throws before the request is sent. Combined maps to Both, which is the
                // one-way position mode.
                var marketOpen = await _client.UsdFuturesApi.Trading.PlaceConditionalOrderAsync(
                    currencyPair.Symbol,
                    position.RealPositionSide == RealPositionSide.Long ? OrderSide.Buy : OrderSide.Sell,
                    ConditionalOrderType.StopMarket,
                    Math.Abs(ExchangeUtils.TryFloorToPrecision(position.Quantity, currencyPair.LotQuantityStep)),
                    null,
                    position.Side switch
                    {
                        CommonPositionSide.Long => PositionSide.Long,
                        CommonPositionSide.Short => PositionSide.Short,
                        CommonPositionSide.Combined => PositionSide.Both,
                        _ => throw new ArgumentException($"{nameof(position.Side)} = {position.Side}")
                    },
                    TimeInForce.GoodTillExpiredOrCanceled,
                    null,
                    ExchangeReferralHelper.Get(currencyPair),
                    triggerPrice,
                    null,
                    null,
                    WorkingType.Contract,
                    false,
                    true);

                // Same outcome handling as the spot branch: track on success, notify on error.
                if (marketOpen.Success)
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(marketOpen, currencyPair);
                else
                    NotificationManager.ShowNotification(marketOpen.Error, null, NotificationType.Error);
            }
        }

        /// <summary>
        /// Mirrors the stop variant step for step, using TakeProfit on spot and TakeProfitMarket on
        /// futures instead of the stop types.
        /// </summary>
        public override async Task MarketTakeProfitOpenPositionAsync(CurrencyPair currencyPair, bool needClosePrevious, Position position, decimal triggerPrice)
        {
            // Закрываем предыдущую позицию, если нужно
            var prev = Orders.GetFirst(currencyPair, o => o.IsPosition);
            // Same closing rule as the stop variant: both the flag and an existing tracked
            // position are needed.
            if (needClosePrevious && prev != null)
                await ClosePreviousPositionAsync(prev);

            // Spot pairs use the spot API, and all other market types use USD futures.
            if (currencyPair.MarketType == MarketType.Spot)
            {
                // Math.Abs below drops any sign, so a negative quantity still sends a positive
                // size.
                var qty = ExchangeUtils.TryFloorToPrecision(position.Quantity, currencyPair.LotQuantityStep);

                // The trigger is sent as stopPrice on a TakeProfit spot order, with side chosen
                // from RealPositionSide as in the stop variant.
                var placeOrder = await _client.SpotApi.Trading.PlaceOrderAsync(
                    symbol: currencyPair.Symbol,
                    side: position.RealPositionSide == RealPositionSide.Long ? OrderSide.Buy : OrderSide.Sell,
                    type: SpotOrderType.TakeProfit,
                    quantity: Math.Abs(qty),
                    newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
                    stopPrice: triggerPrice);
                // A failed spot request ends the method with only an error notification.
                if (placeOrder.Success)
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(placeOrder, currencyPair);
                else
                    NotificationManager.ShowNotification(placeOrder.Error, null, NotificationType.Error);
            }
            else
            {
                // Same futures parameters as the stop variant. The floored quantity with the trailing
                // flags, and an unknown position.Side, behave the same way.
                var marketOpen = await _client.UsdFuturesApi.Trading.PlaceConditionalOrderAsync(
                    currencyPair.Symbol,
                    position.RealPositionSide == RealPositionSide.Long ? OrderSide.Buy : OrderSide.Sell,
                    ConditionalOrderType.TakeProfitMarket,
                    Math.Abs(ExchangeUtils.TryFloorToPrecision(position.Quantity, currencyPair.LotQuantityStep)),
                    null,
                    position.Side switch
                    {
                        CommonPositionSide.Long => PositionSide.Long,
                        CommonPositionSide.Short => PositionSide.Short,
                        CommonPositionSide.Combined => PositionSide.Both,
                        _ => throw new ArgumentException($"{nameof(position.Side)} = {position.Side}")
                    },
                    TimeInForce.GoodTillExpiredOrCanceled,
                    null,
                    ExchangeReferralHelper.Get(currencyPair),
                    triggerPrice,
                    null,
                    null,
                    WorkingType.Contract,
                    false,
                    true);

                // The futures result is handled like the spot result: registered on success, shown
                // as an error otherwise.
                if (marketOpen.Success)
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(marketOpen, currencyPair);
                else
                    NotificationManager.ShowNotification(marketOpen.Error, null, NotificationType.Error);
            }
        }
    }
}
