/*
 * Places Binance futures trailing-stop, position-reversal and conditional orders for a currency
 * pair, reporting a failed exchange call as a notification rather than throwing. Trailing stops
 * for spot pairs go to a separate spot routine. Futures trailing stops read the first cached
 * position for the pair, build a reduce-only order for its full size, and record the returned
 * order through the shared order helper. Reversal sends one market order for twice the position
 * size. The private helpers turn amounts into quantities and pick the conditional order type from
 * where the trigger sits against the live price.
 */
using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models.Futures;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.SharedApis;
using JalbeDex.ApplicationCore.Enums;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Binance.Net.Objects.Models.Spot;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

public sealed partial class BinanceTradeSubService : TradeSubServiceBase
{
    #region Actions

    public override async Task SetTrailingStopAsync(CurrencyPair pair, decimal callbackRate, decimal realtimePrice, decimal activationPercentage, decimal? entryPrice)
    {
        if (pair.MarketType == MarketType.Spot)
        {
            await SetSpotTrailingStopAsync(pair, callbackRate, realtimePrice, activationPercentage, entryPrice);
            return;
        }

        // Only the first position for the pair is used; with none, the method shows a notification
        // and sends no order.
        var position = Positions.GetFirst(pair);

        if (position is null)
        {
            NotificationManager.ShowNotification(ErrorMessages.EntryPriceIsMissing(), SuccessMessages.TryAgain(), NotificationType.Information);

            return;
        }

        var futures = _restClient.UsdFuturesApi;

        // The order closes the position, so it goes against the real direction: a long is closed
        // by selling, a short by buying.
        var side = position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;

        // Any side not listed falls back to Both.
        PositionSide positionSide = position.Side switch
        {
            CommonPositionSide.Long => PositionSide.Long,
            CommonPositionSide.Short => PositionSide.Short,
            CommonPositionSide.Both => PositionSide.Both,
            _ => PositionSide.Both
        };

        // The absolute value is sent because a short may hold a negative quantity, and the side
        // already carries the direction.
        var quantity = Math.Abs(position.Quantity);

        // A pair with a zero or negative tick size uses 0.01, so the activation price can still be
        // rounded to a step.
        var tickSize = pair.TickSize > 0 ? pair.TickSize : 0.01m;

        var activatePrice = TradeUtilities.GetTrailingStopActivatePrice(position.RealPositionSide == RealPositionSide.Long, realtimePrice, activationPercentage, tickSize, entryPrice);

        // The callback rate is held between 0.1 and 10; for example 15 becomes 10 and 0.05 becomes
        // 0.1.
        callbackRate = Math.Clamp(callbackRate, 0.1m, 10);

        var result = await futures.Trading.PlaceConditionalOrderAsync(pair.Symbol,
             side,
            ConditionalOrderType.TrailingStopMarket,
            quantity,
            positionSide: positionSide,
            reduceOnly: true,
            brokerId: ExchangeReferralHelper.Get(pair),
            callbackRate: callbackRate,
            activationPrice: activatePrice,
            workingType: WorkingType.Contract
         );

        if (!result.Success)
        {
            NotificationManager.ShowNotification(result.Error!, null, NotificationType.Information);

            return;
        }

        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, pair);

        if (order is not null)
        {
            // Price is set to the activation price as well, so the stored order carries the level
            // where trailing begins.
            order.ActivationPrice = activatePrice;
            order.Price = activatePrice;

            TradeSubServiceOperationsHelper.UpdateOrder(order);
        }

        NotificationManager.ShowNotification([pair.ExchangeType.ToString(), pair.MarketType.ToString(), pair.Symbol].JoinWith(SuccessMessages.HorizontalArrow()),
            string.Format(Languages.SuccessfullySetTrailingStopByCallbackAndActivation, activatePrice.ToString(SuccessMessages.CommaSeparatedRealNumbersFormat())), NotificationType.Information);
    }

    public override async Task ReversePositionAsync(CurrencyPair pair)
    {
        var position = Positions.GetFirst(pair);

        if (position is null)
        {
            NotificationManager.ShowNotification(ErrorMessages.EntryPriceIsMissing(), SuccessMessages.TryAgain(), NotificationType.Information);

            return;
        }

        // Doubling closes the position and opens the same size the other way; for example, a long
        // of 3 sends a sell of 6, where 3 closes the long and 3 opens a short.
        decimal amount = Math.Abs(position.Quantity) * 2;

        await MarketOrderAsync(pair, amount, position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy);
    }

    private async Task OpenOrderAsync(CurrencyPair pair, TradingOperationType operationType, TradingUnitType unitType, decimal amount, decimal price, decimal triggerPrice, bool hasStopPrice, decimal stopPrice)
    {
        if (hasStopPrice)
        {
            // Amounts not given in pair units are divided by price and rounded to the lot
            // precision; for example, 100 at price 25 with precision 2 gives 4.00. A price of zero
            // would throw here.
            amount = unitType == TradingUnitType.CurrencyPair ? amount : Math.Round(amount / price, pair.LotQuantityPrecision);

            await PlaceOrderAsync(pair, unitType, operationType, amount, triggerPrice, price, stopPrice);

            return;
        }

        // Same conversion as the stop-price branch, but no stop price is passed on.
        amount = unitType == TradingUnitType.CurrencyPair ? amount : Math.Round(amount / price, pair.LotQuantityPrecision);

        await PlaceOrderAsync(pair, unitType, operationType, amount, triggerPrice, price);
    }

    private async Task PlaceConditionalMarketOrderAsync(CurrencyPair pair, TradingOperationType operationType, decimal realtimePrice, decimal triggerPrice, decimal quantity)
    {
        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        // Both is always sent here, whatever the pair's position mode.
        var positionSide = PositionSide.Both;

        var orderType = ConditionalOrderType.TakeProfitMarket;

        // A buy whose trigger is at or above the live price becomes StopMarket; one below stays
        // TakeProfitMarket. Sells mirror this. For example, a buy at live 100 with trigger 105 is
        // StopMarket, and with trigger 95 it is TakeProfitMarket.
        switch (operationType)
        {
            case TradingOperationType.Buy:
                if (realtimePrice <= triggerPrice)
                {
                    orderType = ConditionalOrderType.StopMarket;
                }
                break;
            case TradingOperationType.Sell:
                if (realtimePrice >= triggerPrice)
                {
                    orderType = ConditionalOrderType.StopMarket;
                }
                break;
        }

        var result = await _restClient.UsdFuturesApi.Trading.PlaceConditionalOrderAsync(pair.Symbol,
            side,
            orderType,
            quantity,
            positionSide: positionSide,
            timeInForce: TimeInForce.GoodTillCanceled,
            brokerId: ExchangeReferralHelper.Get(pair),
            triggerPrice: triggerPrice
        );

        if (!result.Success)
        {
            NotificationManager.ShowNotification(result.Error!, null, NotificationType.Information);

            return;
        }

        // The new order is only recorded; the returned value is not used.
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, pair);
    }
    #endregion
}
