/*
 * Places Binance orders for a currency pair and records each accepted order through
 * TradeSubServiceOperationsHelper.TryGetOrAddOrder; a rejected order instead puts the call's error
 * in a notification. Spot and USD futures markets go through different REST clients, chosen by the
 * pair's market type. PlaceOrderAsync normalizes quantity and price, then hands off to the market
 * or limit path. The position-trigger method reads the first stored position for the pair and
 * routes to stop-loss or take-profit setup. The stop-limit method always uses the futures
 * conditional-order endpoint.
 */
using a;
using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients.SpotApi;
using Binance.Net.Interfaces.Clients.UsdFuturesApi;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Exchange;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using System.Threading.Channels;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

public sealed partial class BinanceTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// Spot limit orders ignore reduceOnly, since only the futures call accepts it. Both branches
    /// use good-till-canceled, and quantity and price are sent as given, with no rounding here.
    /// </summary>
    public async Task PlaceLimitOrderAsync(CurrencyPair pair, OrderSide side, decimal quantity, decimal price, bool? reduceOnly)
    {
        switch (pair.MarketType)
        {
            case MarketType.Currency:
                WebCallResult<BinancePlacedOrder> placedOrder = await base.RestClient.SpotApi.Trading.PlaceOrderAsync(pair.Symbol, side, SpotOrderType.Limit, quantity, default(decimal?), ExchangeReferralHelper.Get(pair), price, TimeInForce.GoodTillCanceled);
                if (!placedOrder.Success)
                {
                    NotificationManager.ShowNotification(placedOrder.Error);
                }
                else
                {
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(placedOrder, pair);
                }
                break;
            // Every market type other than Currency is treated as USD futures.
            default:
            {
                WebCallResult<BinanceUsdFuturesOrder> placedOrder2 = await base.RestClient.UsdFuturesApi.Trading.PlaceOrderAsync(pair.Symbol, side, FuturesOrderType.Limit, quantity, price, null, TimeInForce.GoodTillCanceled, reduceOnly, ExchangeReferralHelper.Get(pair));
                if (!placedOrder2.Success)
                {
                    NotificationManager.ShowNotification(placedOrder2.Error);
                    break;
                }
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(placedOrder2, pair);
                break;
            }
        }
    }

    public async Task PlaceMarketOrderAsync(CurrencyPair pair, OrderSide side, decimal quantity, bool? reduceOnly)
    {
        switch (pair.MarketType)
        {
            case MarketType.Currency:
                // Only the spot branch floors quantity to the lot step here. The futures branch
                // passes the full quantity to the chunking helper.
                quantity = quantity.TryFloorToPrecision(pair.LotQuantityStep);
                WebCallResult<BinancePlacedOrder> placedOrder = await base.RestClient.SpotApi.Trading.PlaceOrderAsync(pair.Symbol, side, SpotOrderType.Market, quantity, default(decimal?), ExchangeReferralHelper.Get(pair));
                if (!placedOrder.Success)
                {
                    NotificationManager.ShowNotification(placedOrder.Error);
                    break;
                }
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(placedOrder, pair);
                break;
            default:
                // The futures quantity is split by the helper, and each chunk is sent as its own
                // market order. The delegate always returns a completed task, so a failed chunk is
                // only shown as a notification and is never signaled back to the helper.
                await TradeSubServiceOperationsHelper.WithMarketQtyChunksAsync(pair, quantity, delegate(decimal chunk)
                {
                    // Each chunk waits synchronously on the REST call through .Result, so the
                    // chunks go out one after another inside the delegate.
                    WebCallResult<BinanceUsdFuturesOrder> webCallResult = side == OrderSide.Sell ? base.RestClient.UsdFuturesApi.Trading.PlaceOrderAsync(pair.Symbol, OrderSide.Sell, FuturesOrderType.Market, chunk, null, null, TimeInForce.GoodTillCanceled, reduceOnly, ExchangeReferralHelper.Get(pair)).Result : base.RestClient.UsdFuturesApi.Trading.PlaceOrderAsync(pair.Symbol, OrderSide.Buy, FuturesOrderType.Market, chunk, null, null, TimeInForce.GoodTillCanceled, reduceOnly, ExchangeReferralHelper.Get(pair)).Result;
                    if (!webCallResult.Success)
                    {
                        NotificationManager.ShowNotification(webCallResult.Error);
                    }
                    else
                    {
                        TradeSubServiceOperationsHelper.TryGetOrAddOrder(webCallResult, pair);
                    }
                    return Task.CompletedTask;
                });
                break;
        }
    }

    /// <summary>
    /// Whether the trigger means stop-loss or take-profit depends on the position's direction and
    /// on which side of the lower/upper band it falls. For example, with lower 90 and upper 110, a
    /// long position with trigger 85 gets a stop loss, trigger 115 gets a take profit, and trigger
    /// 100 only raises a warning.
    /// </summary>
    public async Task PlacePositionTriggerOrderAsync(CurrencyPair pair, decimal triggerPrice, decimal upperPrice, decimal lowerPrice, bool hedgeMode)
    {
        // Only the first stored position for the pair is considered. Without one, an error
        // notification is shown and no order is sent.
        Position? position = Positions.GetFirst(pair);
        if (position == null)
        {
            NotificationManager.ShowNotification(vk.겔걝(), vk.겔걌(), NotificationType.Error);
            return;
        }
        switch (position.RealPositionSide)
        {
            case RealPositionSide.Long:
                if (triggerPrice < lowerPrice)
                {
                    await SetStopLossAsync(pair, position, triggerPrice, hedgeMode);
                }
                else if (triggerPrice > upperPrice)
                {
                    await SetTakeProfitAsync(pair, position, triggerPrice, hedgeMode);
                }
                else
                {
                    NotificationManager.ShowNotification(vk.겔걝(), vk.겔겝(), NotificationType.Warning);
                }
                break;
            // For shorts the band is mirrored, so a trigger above upperPrice is a stop loss and a
            // trigger below lowerPrice is a take profit.
            case RealPositionSide.Short:
                if (triggerPrice > upperPrice)
                {
                    await SetStopLossAsync(pair, position, triggerPrice, hedgeMode);
                }
                else if (triggerPrice < lowerPrice)
                {
                    await SetTakeProfitAsync(pair, position, triggerPrice, hedgeMode);
                }
                else
                {
                    NotificationManager.ShowNotification(vk.겔걝(), vk.겔겝(), NotificationType.Warning);
                }
                break;
            // Any other position side, such as a flat position, gets the same warning as a trigger
            // inside the band.
            default:
                NotificationManager.ShowNotification(vk.겔걝(), vk.겔겝(), NotificationType.Warning);
                break;
        }
    }

    public async Task PlaceOrderAsync(CurrencyPair pair, decimal quantity, TradingOperationType operationType, TradingUnitType unitType, decimal price, decimal amount, bool isMarket, bool? reduceOnly)
    {
        // Quantity is derived here from the unit type, price, amount and market flag, so it should
        // not be pre-converted by the caller.
        quantity = ExchangeUtils.GetLotOrderQuantity(pair, operationType, unitType, quantity, price, amount, isMarket);
        // Price is also adjusted to the tick size on market orders, though only the limit path
        // receives it.
        price = price.TryFloorToPrecision(pair.TickSize);
        if (isMarket)
        {
            await PlaceMarketOrderAsync(pair, quantity, operationType, reduceOnly);
        }
        else
        {
            await PlaceLimitOrderAsync(pair, quantity, price, operationType, reduceOnly);
        }
    }

    /// <summary>
    /// The limit price sits priceOffsetPercent away from the trigger, on the side favorable to the
    /// order. For example, trigger 100 with 1 percent gives offset 1, so a buy limit is 99 and a
    /// sell limit is 101, rounded to the fraction precision derived from the trigger price.
    /// </summary>
    public async Task PlaceStopLimitOrderAsync(CurrencyPair pair, decimal quantity, TradingOperationType operationType, decimal triggerPrice, decimal priceOffsetPercent, decimal currentPrice)
    {
        OrderSide side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
        // Both is sent as the position side, so this call does not target a hedge-mode long or
        // short leg.
        PositionSide positionSide = PositionSide.Both;
        decimal offset = triggerPrice * priceOffsetPercent / 100m;
        decimal limitPrice = triggerPrice + (operationType == TradingOperationType.Buy ? -offset : offset);
        limitPrice = Math.Round(limitPrice, TradeUtilities.GetPrecisionFraction(triggerPrice));
        // TakeProfit is the default. It becomes Stop when a buy triggers at or above the current
        // price, or a sell at or below it. For example, a buy with current 95 and trigger 100 is a
        // Stop, while current 105 keeps TakeProfit.
        ConditionalOrderType orderType = ConditionalOrderType.TakeProfit;
        switch (operationType)
        {
            case TradingOperationType.Buy:
                if (currentPrice <= triggerPrice)
                {
                    orderType = ConditionalOrderType.Stop;
                }
                break;
            case TradingOperationType.Sell:
                if (currentPrice >= triggerPrice)
                {
                    orderType = ConditionalOrderType.Stop;
                }
                break;
        }
        WebCallResult<BinanceFuturesConditionalOrder> placedOrder = await base.RestClient.UsdFuturesApi.Trading.PlaceConditionalOrderAsync(pair.Symbol, side, orderType, quantity, limitPrice, positionSide, TimeInForce.GoodTillCanceled, null, ExchangeReferralHelper.Get(pair), triggerPrice);
        if (!placedOrder.Success)
        {
            NotificationManager.ShowNotification(placedOrder.Error);
        }
        else
        {
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(placedOrder, pair);
        }
    }
}
