/*
 * Places Gate perpetual-futures trigger orders that open and close positions on a currency pair.
 * Opening converts the requested amount into a whole number of contracts and picks the trigger
 * direction by comparing the trigger price with the second price. Closing either flattens the
 * first stored position for the pair, or places a reduce-only trigger at the current price,
 * optionally cancelling the first opened order before doing so. Each exchange call shows an error
 * notification on failure and otherwise records the returned order through the shared helper.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Constants;
using JalbeDex.DataAccessLayer.Helpers.CryptoHelpers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using GateIo.Net.Enums;
using GateIo.Net.Interfaces;
using GateIo.Net.Interfaces.Clients.PerpetualFuturesApi;
using GateIo.Net.Objects.Models;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

public partial class GateTradeSubService : TradeSubServiceBase
{
    #region Ініціалізації

    /// <summary>
    /// Відкриття виставлення стоп-заявки для відкриття угоди
    /// </summary>
    private async Task PlaceOpenTriggerOrder(
        TradingOperationType type,
        decimal first,
        decimal second,
        CurrencyPair currencyPair,
        TradingUnitType tradingUnitType,
        decimal tradingAmount)
    {
        var isLongOrder = type == TradingOperationType.Long;

        // A Long type buys, and every other type sells.
        var side = isLongOrder ? OrderSide.Buy : OrderSide.Sell;

        // The default is EqualOrLower. Both branches below switch to EqualOrHigher when first >=
        // second, so first 105 and second 100 gives EqualOrHigher, while first 95 keeps
        // EqualOrLower. Any type other than Long or Short keeps the default.
        var triggerType = TriggerType.EqualOrLower;
        
        if (type == TradingOperationType.Long)
        {
            if (first >= second)
                triggerType = TriggerType.EqualOrHigher;
        }
        else if (type == TradingOperationType.Short)
        {
            if (first >= second)
                triggerType = TriggerType.EqualOrHigher;
        }

        // The helper receives both prices and the unit type and returns a quantity, which replaces
        // the caller's amount before it is converted to contracts.
        tradingAmount = ExchangeUtils.GetLotOrderQuantity(currencyPair, type, tradingUnitType,
            tradingAmount, first, second, false);

        // Turns the quantity into a contract count using Math.Round's default to-even rounding.
        // For example, 0.25 / 0.1 = 2.5 rounds to 2, and an amount under half a contract rounds to
        // 0.
        var lotTradingAmount = (int)Math.Round(tradingAmount / currencyPair.ContractMultiplier);

        // The order triggers at the first price, measured against the last traded price, and is
        // sent as immediate-or-cancel.
        var orderResult =
            await _restClient.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(
                currencyPair.QuoteAsset,
                currencyPair.Symbol,
                side,
                lotTradingAmount,
                triggerType,
                first,
                priceType: PriceType.LastPrice,
                timeInForce: TimeInForce.ImmediateOrCancel);

        // The Error property is dereferenced only on the failure path. Only successful results
        // reach the order helper.
        if (!orderResult.Success)
            NotificationManager.ShowNotification(orderResult.Error!, type: NotificationType.Error);
        else
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResult, currencyPair);
    }

    private async Task OpenOrder(CurrencyPair currencyPair,
        TradingUnitType tradingUnitType,
        TradingOperationType position, decimal first, decimal second, decimal tradingAmount,
        decimal third, bool useThird)
    {
        // useThird decides whether the third price is passed at all. When it is false, the value
        // in third is ignored.
        if (useThird)
            await OpenOrderCore(currencyPair, tradingUnitType, position, first, second, tradingAmount, third);
        else
            await OpenOrderCore(currencyPair, tradingUnitType, position, first, second, tradingAmount);
    }
    
    #endregion
    
    #region Закриття

    /// <inheritdoc/>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        // Only the first position stored for the pair is considered.
        switch (Positions.GetFirst(currencyPair))
        {
            // With no position, an error notification is shown and no order is sent.
            case null:
                NotificationManager.ShowNotification(UiResources.NotFound, UiResources.NotFoundAnyPositions,
                    NotificationType.Error);
                break;
            case { Quantity: var quantity, RealPositionSide: RealPositionSide.Long }:
                // A long is closed by a sell of its absolute quantity, which flattens the
                // position.
                // Example: quantity 5 gives a sell of 5.
                await PlaceCloseOrder(currencyPair, Math.Abs(quantity), OrderSide.Sell);
                break;
            case { Quantity: var quantity2 }:
                // Any position not marked long is treated as short and closed with a buy of
                // its size.
                await PlaceCloseOrder(currencyPair, Math.Abs(quantity2), OrderSide.Buy);
                break;
        }
    }

    /// <inheritdoc/>
    public override async Task ClosePosition(CurrencyPair currencyPair, Position position,
        decimal currentPrice, bool cancelOpenedOrder)
    {
        // When requested, only the first order for the pair with Opened status is cancelled. The
        // cancellation is awaited before the close order is placed.
        if (cancelOpenedOrder)
        {
            var key = Orders
                .GetItems(currencyPair, static order => order.TradingPositionStatus is TradingPositionStatus.Opened)
                .FirstOrDefault();

            if (key is not null)
                await CancelOrder(key);
        }

        // The order carries size 0 with reduceOnly and a close side matching the position. A long
        // fires when the price falls to or below currentPrice, and a short fires when it rises to
        // or above it. Example: long at currentPrice 100 gives a sell that triggers at a last
        // price of 100 or lower.
        var orderResult = await _restClient.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(
            currencyPair.QuoteAsset,
            currencyPair.Symbol,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy, 0,
            reduceOnly: true,
            closeSide: position.RealPositionSide == RealPositionSide.Long ? CloseSide.CloseLong : CloseSide.CloseShort,
            triggerType: position.RealPositionSide == RealPositionSide.Long ? TriggerType.EqualOrLower : TriggerType.EqualOrHigher,
            triggerPrice: currentPrice,
            timeInForce: TimeInForce.ImmediateOrCancel);

        // Failures are reported the same way as in the opening path, and a successful order is
        // recorded for the pair.
        if (!orderResult.Success)
            NotificationManager.ShowNotification(orderResult.Error!, type: NotificationType.Error);
        else
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResult, currencyPair);
    }

    /// <summary>
    /// Mirrors ClosePosition, including the optional cancellation, but with the trigger directions
    /// swapped so the close fires when price moves in the position's favour.
    /// </summary>
    public async Task ClosePositionByTakeProfit(CurrencyPair currencyPair, Position position,
        decimal currentPrice, bool cancelOpenedOrder)
    {
        if (cancelOpenedOrder)
        {
            var key = Orders
                .GetItems(currencyPair, static order => order.TradingPositionStatus is TradingPositionStatus.Opened)
                .FirstOrDefault();

            if (key is not null)
                await CancelOrder(key);
        }

        // A long closes when the price reaches or exceeds currentPrice, and a short closes when it
        // reaches or drops below it. Example: short at currentPrice 50 gives a buy that triggers
        // at 50 or lower.
        var orderResult = await _restClient.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(
            currencyPair.QuoteAsset,
            currencyPair.Symbol,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy, 0,
            reduceOnly: true,
            closeSide: position.RealPositionSide == RealPositionSide.Long ? CloseSide.CloseLong : CloseSide.CloseShort,
            triggerType: position.RealPositionSide == RealPositionSide.Long ? TriggerType.EqualOrHigher : TriggerType.EqualOrLower,
            triggerPrice: currentPrice,
            timeInForce: TimeInForce.ImmediateOrCancel);

        // Same result handling as the other close: a notification on failure, otherwise the order
        // is recorded.
        if (!orderResult.Success)
            NotificationManager.ShowNotification(orderResult.Error!, type: NotificationType.Error);
        else
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResult, currencyPair);
    }

    #endregion
}
