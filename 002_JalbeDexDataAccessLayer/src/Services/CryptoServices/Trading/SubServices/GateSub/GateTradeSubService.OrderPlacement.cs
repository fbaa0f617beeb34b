/*
 * Places Gate.io orders for spot and perpetual futures pairs, and closes futures positions at
 * market. PlaceOrderAsync adjusts the quantity with ExchangeUtils.GetLotOrderQuantity, maps the
 * side to the library's OrderSide, and passes it to the market or limit helper. Each helper
 * branches on the pair's market type: spot calls send the quantity as given, while futures calls
 * turn it into a whole number of contracts by dividing by ContractMultiplier. Every placement ends
 * the same way: a failed result shows a warning with the error text and returns, and a successful
 * one is passed with the pair to TradeSubServiceOperationsHelper.TryGetOrAddOrder.
 */
using GateIo.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Resources;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using System.Threading.Tasks;
using static System.Math;
using Enums = JalbeDex.ApplicationCore.Primitives.Enums;
using ETrade = JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub
{
    /// <summary>
    /// Представляет сервис торговли на бирже Gate.io, предоставляющий функции для выполнения всех торговых операций.
    /// </summary>
    public partial class GateTradeSubService : TradeSubServiceBase
    {
        #region == Методы ==

        #region Public

        #region Order

        /// <summary>
        /// Размещает рыночный или лимитный ордер.
        /// </summary>
        /// <param name="currencyPair">Торговая пара</param>
        /// <param name="side">Сторона ордера (Buy/Sell)</param>
        /// <param name="quantityType">Единица измерения количества</param>
        /// <param name="quantity">Количество</param>
        /// <param name="price">Цена ордера</param>
        /// <param name="currentPrice">Текущая цена</param>
        /// <param name="isMarketOrder">Указывает, является ли ордер рыночным</param>
        /// <param name="reduceOnly">Указывает, что ордер только уменьшает позицию</param>
        public async Task PlaceOrderAsync(CurrencyPair currencyPair, ETrade.TradingOperationType side, ETrade.TradingUnitType quantityType,
            decimal quantity, decimal price, decimal currentPrice, bool isMarketOrder, bool? reduceOnly)
        {
            // The lot-adjusted quantity replaces the argument before branching, so both the market
            // and limit paths get the same normalized value.
            quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, side, quantityType, quantity, price, currentPrice, isMarketOrder);

            // Any side value other than Buy is sent as Sell.
            OrderSide orderSide = side is ETrade.TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
            // Market orders are priced from currentPrice and limit orders from price. The two
            // helpers take side and quantity in opposite argument order.
            if (isMarketOrder)
                await placeMarketOrderAsync(currencyPair, orderSide, quantity, currentPrice, reduceOnly);
            else
                await placeLimitOrderAsync(currencyPair, quantity, orderSide, price, reduceOnly);
        }

        #endregion

        #region MarketOrder

        /// <summary>
        /// Размещает рыночный ордер (спот или фьючерсный).
        /// </summary>
        /// <param name="currencyPair">Торговая пара</param>
        /// <param name="side">Сторона ордера (покупка/продажа)</param>
        /// <param name="quantity">Количество для торговли</param>
        /// <param name="price">Цена для пересчёта количества спотовой покупки в котируемую валюту</param>
        /// <param name="reduceOnly">Указывает, что ордер только уменьшает позицию</param>
        private async Task placeMarketOrderAsync(CurrencyPair currencyPair, OrderSide side, decimal quantity, decimal? price, bool? reduceOnly)
        {
            if (currencyPair.MarketType is ETrade.MarketType.Spot)
            {
                // For a spot market buy, quantity is multiplied by price and sent as a quote-asset
                // amount. For example, 0.5 at 60000 sends 30000. A null price counts as 1, so the
                // quantity is sent unchanged. Sells send the base quantity. No limit price is
                // passed, and the order is ImmediateOrCancel.
                var result = await currencyPairRestApi.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol, side, NewOrderType.Market,
                    side is OrderSide.Buy ? quantity * price.GetValueOrDefault(decimal.One) : quantity, null, TimeInForce.ImmediateOrCancel);

                // A failed call raises no exception. It only shows a warning, and no order is
                // recorded.
                if (!result.Success)
                {
                    NotificationManager.ShowNotification(result.Error!, null, Enums.Notification.NotificationType.Warning);
                    return;
                }

                // Only successful results reach this point, and the order is tracked against this
                // pair.
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                // The futures order is settled in the pair's QuoteAsset. The int cast truncates
                // the contract count toward zero. For example, 0.0255 with a multiplier of 0.001
                // gives 25.5, which becomes 25 contracts. The price is zero with
                // ImmediateOrCancel.
                var result = await currencyPairRestApi.PerpetualFuturesApi.Trading.PlaceOrderAsync(currencyPair.QuoteAsset, currencyPair.Symbol,
                    side, (int)(quantity / currencyPair.ContractMultiplier), decimal.Zero, null, reduceOnly, TimeInForce.ImmediateOrCancel);

                if (!result.Success)
                {
                    NotificationManager.ShowNotification(result.Error!, null, Enums.Notification.NotificationType.Warning);
                    return;
                }

                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
        }

        #endregion

        #region LimitOrder

        /// <summary>
        /// Размещает лимитный ордер (спот или фьючерсный).
        /// </summary>
        /// <param name="currencyPair">Торговая пара</param>
        /// <param name="quantity">Количество для торговли</param>
        /// <param name="side">Сторона ордера (покупка/продажа)</param>
        /// <param name="price">Цена ордера</param>
        /// <param name="reduceOnly">Указывает, что ордер только уменьшает позицию</param>
        private async Task placeLimitOrderAsync(CurrencyPair currencyPair, decimal quantity, OrderSide side, decimal price, bool? reduceOnly)
        {
            // The quantity is made non-negative, for example -3 becomes 3, because direction is
            // carried only by side.
            if (quantity < decimal.Zero)
                quantity = -quantity;

            if (currencyPair.MarketType is ETrade.MarketType.Spot)
            {
                // A spot limit order sends the base quantity and the price as GoodTillCancel.
                var result = await currencyPairRestApi.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol, side, NewOrderType.Limit,
                    quantity, price, TimeInForce.GoodTillCancel);

                if (!result.Success)
                {
                    NotificationManager.ShowNotification(result.Error!, null, Enums.Notification.NotificationType.Warning);
                    return;
                }

                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                // Contracts are truncated the same way as in the market branch, but this order
                // carries the limit price and stays GoodTillCancel.
                var result = await currencyPairRestApi.PerpetualFuturesApi.Trading.PlaceOrderAsync(currencyPair.QuoteAsset, currencyPair.Symbol,
                    side, (int)(quantity / currencyPair.ContractMultiplier), price, null, reduceOnly, TimeInForce.GoodTillCancel);

                if (!result.Success)
                {
                    NotificationManager.ShowNotification(result.Error!, null, Enums.Notification.NotificationType.Warning);
                    return;
                }

                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
        }

        #endregion

        #region TriggerOrder

        /// <summary>
        /// Размещает фьючерсный триггерный ордер с ценой исполнения, смещённой от триггерной цены.
        /// </summary>
        /// <param name="currencyPair">Торговая пара</param>
        /// <param name="quantity">Количество</param>
        /// <param name="triggerPrice">Триггерная цена</param>
        /// <param name="offsetPercent">Смещение цены исполнения в процентах</param>
        /// <param name="currentPrice">Текущая цена</param>
        /// <param name="side">Сторона ордера (Buy/Sell)</param>
        /// <param name="quantityType">Единица измерения количества</param>
        private async Task placeStopLimitFuturesOrderAsync(CurrencyPair currencyPair, decimal quantity, decimal triggerPrice, decimal offsetPercent,
            decimal currentPrice, ETrade.TradingOperationType side, ETrade.TradingUnitType quantityType)
        {
            // Any side value other than Buy is sent as Sell.
            OrderSide orderSide = side is ETrade.TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

            // The offset is a percentage of the trigger price. For example, a trigger of 100 with
            // 2 percent gives an offset of 2.
            decimal offset = triggerPrice * offsetPercent / 100;
            // A buy executes below the trigger and a sell above it. With the numbers above, a buy
            // is priced at 98 and a sell at 102.
            decimal price = triggerPrice + (side is ETrade.TradingOperationType.Buy ? -offset : offset);
            // The execution price is rounded to the number of decimals that
            // TradeUtilities.GetPrecisionFraction derives from the trigger price.
            price = Round(price, TradeUtilities.GetPrecisionFraction(triggerPrice));

            // The default fires when the price falls to the trigger. It switches to EqualOrHigher
            // only for Buy or Sell when the trigger is at or above the current price. With a
            // current price of 100, a trigger of 105 gives EqualOrHigher and a trigger of 95 keeps
            // EqualOrLower.
            TriggerType triggerType = TriggerType.EqualOrLower;
            if ((side is ETrade.TradingOperationType.Buy or ETrade.TradingOperationType.Sell) && triggerPrice >= currentPrice)
                triggerType = TriggerType.EqualOrHigher;

            // The quantity is sized with the computed execution price rather than the trigger, and
            // always as a non-market order.
            quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, side, quantityType, quantity, price, currentPrice, false);
            // Unlike the truncation in the market and limit helpers, Math.Round here uses banker's
            // rounding. For example, 25.5 becomes 26 and 24.5 becomes 24.
            int contracts = (int)Round(quantity / currencyPair.ContractMultiplier);

            // The trigger is compared against the last traded price. The execution price is the
            // offset price computed above.
            var result = await currencyPairRestApi.PerpetualFuturesApi.Trading.PlaceTriggerOrderAsync(currencyPair.QuoteAsset, currencyPair.Symbol,
                orderSide, contracts, triggerType, triggerPrice, price, null, null, null, PriceType.LastPrice);

            if (!result.Success)
            {
                NotificationManager.ShowNotification(result.Error!, null, Enums.Notification.NotificationType.Warning);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
        }

        #endregion

        #region CloseMarketPosition

        /// <summary>
        /// Закрывает рыночную позицию по указанной валютной паре.
        /// </summary>
        /// <param name="currencyPair">Валютная пара CurrencyPairBase, по которой открыта позиция</param>
        /// <param name="quantity">Количество для закрытия позиции</param>
        /// <param name="isQuoteQuantity">Указывает, является ли количество в котируемой валюте</param>
        public async override Task CloseMarketPositionAsync(CurrencyPair currencyPair, decimal quantity, bool isQuoteQuantity)
        {
            // Spot and any other non-futures market are refused with a warning that names the
            // exchange type.
            if (currencyPair.MarketType is not ETrade.MarketType.Futures)
            {
                NotificationManager.ShowNotification(CommonResources.tAttention, $"{ExTradingResources.tMarketClosingPositionsNotProdied} {ExchangeType}"
                    , Enums.Notification.NotificationType.Warning);
                return;
            }

            // Only the first position found for the pair is used. If none is found, a warning is
            // shown and no order is sent.
            var position = Positions.GetFirst(currencyPair);
            if (position == null)
            {
                NotificationManager.ShowNotification(CommonResources.tAttention, $" {CurrencyPairAnalyzerResources.mUnableFindPosition}",
                    Enums.Notification.NotificationType.Warning);
                return;
            }

            // The dispatch compares the sign of quantity with the position side. A long position
            // with negative quantity, or a short with positive, goes to
            // placeMarketOrderToClosePosition. The opposite pairings go to
            // placeMarketFuturesOrderToClosePosition.
            switch (position.RealPositionSide)
            {
                case RealPositionSide.Long when quantity < decimal.Zero:
                case RealPositionSide.Short when quantity > decimal.Zero:
                    await placeMarketOrderToClosePosition(currencyPair, position, quantity, isQuoteQuantity);
                    break;
                case RealPositionSide.Long when quantity > decimal.Zero:
                case RealPositionSide.Short when quantity < decimal.Zero:
                    await placeMarketFuturesOrderToClosePosition(currencyPair, position, quantity, isQuoteQuantity);
                    break;

                // Zero quantity, or a position side other than Long or Short, ends here with an
                // information notice and no order.
                default:
                    {
                        NotificationManager.ShowNotification(CommonResources.tAttention,
                            ExTradingResources.mCannotCloseZeroPosition, Enums.Notification.NotificationType.Information);
                    }
                    break;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
