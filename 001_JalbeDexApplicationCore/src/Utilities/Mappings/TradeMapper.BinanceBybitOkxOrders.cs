/*
 * Converts order and position models from the Binance futures and spot, Bybit V5 and OKX client
 * libraries into the application's common Order and Position types, as one part of the partial
 * TradeMapper class. Each overload takes a CurrencyPair the caller has already resolved and copies
 * it onto the result. It then picks one Price out of the exchange's limit, stop or trigger fields.
 * Status and order-type conversion go to other ToCommon overloads of the same class. Every Order
 * built here starts with State set to LocalOrderState.Default, and OKX quantities are scaled by
 * the pair's ContractMultiplier.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using AsterEnums = Aster.Net.Enums;

namespace JalbeDex.ApplicationCore.Utilities.Mappings
{
    public static partial class TradeMapper
    {
        #region  Binance

        #region BinanceFutures

        /// <summary>
        /// Мапит штатную сделку Binance
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Futures.BinanceUsdFuturesOrder order)
        {
            // For Stop and TakeProfit the stop price wins, and Price is used only when StopPrice
            // is null; a StopPrice of zero is kept as it is. Side is a numeric enum cast, so the
            // Binance and common side enums must share the same underlying values.
            if (order.Type == Binance.Net.Enums.FuturesOrderType.Stop ||
                order.Type == Binance.Net.Enums.FuturesOrderType.TakeProfit)
            {
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.Id.ToString(),
                    Price = order.StopPrice ?? order.Price,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.ReduceOnly,
                    State = LocalOrderState.Default
                };
            }
            else
            {
                // Other types keep a nonzero Price. When Price is zero, StopPrice is used if
                // present, so a stop-market order with Price 0 and StopPrice 95 maps to 95; if
                // both are missing the result stays 0.
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.Id.ToString(),
                    Price = order.Price == 0 ? order.StopPrice ?? order.Price : order.Price,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.ReduceOnly,
                    State = LocalOrderState.Default
                };
            }       
        }

        /// <summary>
        /// Мапит специфичную сделку Binance (Стоп, Тейк...)
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Futures.BinanceFuturesConditionalOrder order)
        {
            // Conditional stop and take-profit orders use TriggerPrice unless it is null or zero,
            // in which case they fall back to the limit Price.
            if (order.Type == Binance.Net.Enums.FuturesOrderType.Stop ||
                order.Type == Binance.Net.Enums.FuturesOrderType.TakeProfit)
            {
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.Id.ToString(),
                    Price = order.TriggerPrice == null || order.TriggerPrice == 0 ? order.Price : order.TriggerPrice.Value,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.ReduceOnly,
                    State = LocalOrderState.Default
                };
            }

            // ActivationPrice is filled only for TrailingStopMarket orders with a nonzero
            // ActivatePrice; every other type leaves it null.
            decimal? activationPrice = null;
            if (order.Type == Binance.Net.Enums.FuturesOrderType.TrailingStopMarket && order.ActivatePrice != null && order.ActivatePrice != 0)
                activationPrice = order.ActivatePrice;

            // A zero Price is replaced by TriggerPrice, or by 0 when that is null. For example,
            // Price 0 with TriggerPrice 50 gives 50, while Price 48 with TriggerPrice 50 stays 48.
            decimal price = order.Price == 0 ? order.TriggerPrice ?? 0m : order.Price;
            
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.Id.ToString(),
                Price = price,
                Quantity = order.Quantity,
                Type = ToCommon(order.Type, order.Quantity),
                Side = (TradingOperationType)order.Side,
                ReduceOnly = order.ReduceOnly,
                State = LocalOrderState.Default,
                ActivationPrice = activationPrice
            };
        }

        /// <summary>
        /// Мапит обновлённую информацию по сделке Binance
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Futures.Socket.BinanceFuturesStreamOrderUpdateData order)
        {
            // In the stream update StopPrice is compared directly with zero, with no null check. A
            // zero stop falls back to Price, and the id comes from OrderId rather than Id.
            if (order.Type == Binance.Net.Enums.FuturesOrderType.Stop ||
                order.Type == Binance.Net.Enums.FuturesOrderType.TakeProfit)
            {
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.OrderId.ToString(),
                    Price = order.StopPrice == 0 ? order.Price : order.StopPrice,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.IsReduce,
                    State = LocalOrderState.Default
                };
            }
            else
            {
                // Non-stop updates prefer a nonzero Price and otherwise take StopPrice, mirroring
                // the non-stop branch of the BinanceUsdFuturesOrder mapping.
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.OrderId.ToString(),
                    Price = order.Price != 0 ? order.Price : order.StopPrice,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.IsReduce,
                    State = LocalOrderState.Default
                };
            }       
        }

        /// <summary>
        /// Мапит обновлённую информацию по специфичной сделке Binance (Стоп, Тейк...)
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Futures.Socket.BinanceAlgoOrderUpdateOrder order)
        {
            // Algo stop and take-profit updates follow the same trigger-first rule as the
            // conditional-order mapping above.
            if (order.Type == Binance.Net.Enums.FuturesOrderType.Stop ||
                order.Type == Binance.Net.Enums.FuturesOrderType.TakeProfit)
            {
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.Id.ToString(),
                    Price = order.TriggerPrice == null || order.TriggerPrice == 0 ? order.Price : order.TriggerPrice.Value,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.ReduceOnly,
                    State = LocalOrderState.Default
                };
            }
            else
            {
                decimal price;
                // For TrailingStopMarket a nonzero TriggerPrice wins even over a set Price, while
                // other types prefer a nonzero Price. With Price 100 and TriggerPrice 105, a
                // trailing stop maps to 105 and a limit order to 100.
                if (order.Type == Binance.Net.Enums.FuturesOrderType.TrailingStopMarket &&
                    order.TriggerPrice != null && order.TriggerPrice != 0)
                    price = order.TriggerPrice.Value;
                else
                    price = order.Price != 0 ? order.Price : (order.TriggerPrice ?? 0m);
                
                // ActivationPrice is set to null here, unlike the conditional-order overload,
                // which reads ActivatePrice for trailing stops.
                return new Order
                {
                    CurrencyPair = currencyPair,
                    OrderStatus = ToCommon(order.Status),
                    Id = order.Id.ToString(),
                    Price = price,
                    Quantity = order.Quantity,
                    Type = ToCommon(order.Type, order.Quantity),
                    Side = (TradingOperationType)order.Side,
                    ReduceOnly = order.ReduceOnly,
                    State = LocalOrderState.Default,
                    ActivationPrice = null
                };
            }       
        }

        #endregion

        #region BinanceSpot

        /// <summary>
        /// Мапит обновлённую информацию по сделке Binance Spot 
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Spot.Socket.BinanceStreamOrderUpdate order)
        {
            // Spot mappings call the one-argument type overload with no quantity and set
            // ReduceOnly to false. A nonzero Price wins and StopPrice is the fallback.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.Id.ToString(),
                Price = order.Price != 0 ? order.Price : order.StopPrice,
                Quantity = order.Quantity,
                Type = ToCommon(order.Type),
                Side = (TradingOperationType)order.Side,
                ReduceOnly = false,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Мапит штатную сделку Binance Spot
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Spot.BinancePlacedOrder order)
        {
            // A placed spot order uses StopPrice when it is non-null and nonzero, otherwise Price.
            // Unlike the futures and stream mappings, it also copies QuantityFilled.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.Id.ToString(),
                Price = order.StopPrice == null || order.StopPrice == 0 ? order.Price : order.StopPrice.Value,
                Quantity = order.Quantity,
                Type = ToCommon(order.Type),
                QuantityFilled = order.QuantityFilled,
                Side = (TradingOperationType)order.Side,
                ReduceOnly = false,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Мапит штатную сделку Binance Spot
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Spot.BinanceOrder order)
        {
            // Queried spot orders follow the same stop-first price rule and copy QuantityFilled,
            // just as placed orders do.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.Id.ToString(),
                Price = order.StopPrice == null || order.StopPrice == 0 ? order.Price : order.StopPrice.Value,
                Quantity = order.Quantity,
                Type = ToCommon(order.Type),
                QuantityFilled = order.QuantityFilled,
                Side = (TradingOperationType)order.Side,
                ReduceOnly = false,
                State = LocalOrderState.Default
            };
        }

        #endregion

        #endregion

        #region Bybit

        /// <summary>
        /// Мапит открытую позицию
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, Bybit.Net.Objects.Models.V5.BybitPosition position)
        {
            // Missing Bybit values default to 0, leverage defaults to 1, and a missing side
            // becomes PositionSide.None before conversion. This snapshot passes MarkPrice, and
            // puts 0 in the slot that the update overload fills with RealizedPnl.
            return new Position(
                currencyPair,
                position.Quantity,
                position.AveragePrice ?? 0m,
                position.LiquidationPrice ?? 0m,
                position.UnrealizedPnl ?? 0m,
                ToCommon(position.TradeMode),
                position.Leverage ?? 1m,
                ToCommon(position.Side ?? Bybit.Net.Enums.PositionSide.None),
                0m,
                null,
                position.MarkPrice ?? 0m,
                0m,
                null);
        }

        /// <summary>
        /// Мапит обновлённую позицию
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, Bybit.Net.Objects.Models.V5.BybitPositionUpdate position)
        {
            // The update carries RealizedPnl (null becomes 0) but gives 0 in the slot where the
            // snapshot overload passes MarkPrice.
            return new Position(
                currencyPair,
                position.Quantity,
                position.AveragePrice ?? 0m,
                position.LiquidationPrice ?? 0m,
                position.UnrealizedPnl ?? 0m,
                ToCommon(position.TradeMode),
                position.Leverage ?? 1m,
                ToCommon(position.Side ?? Bybit.Net.Enums.PositionSide.None),
                position.RealizedPnl ?? 0,
                null,
                0m,
                null,
                null);
        }

        /// <summary>
        /// Maps a Bybit V5 order. The BybitOrderUpdate overload below repeats this logic line for
        /// line, so a change to one usually has to be made in both.
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Bybit.Net.Objects.Models.V5.BybitOrder order)
        {
            // Matches a New Limit order whose StopOrderType is PartialTakeProfit. Such an order
            // keeps its own limit Price and is typed Limit directly, skipping the type mapper.
            bool isStopMarketOrder = order is { Status: Bybit.Net.Enums.OrderStatus.New, OrderType: Bybit.Net.Enums.OrderType.Limit, StopOrderType: Bybit.Net.Enums.StopOrderType.PartialTakeProfit };

            // Otherwise a nonzero TriggerPrice beats Price, and a null Price becomes 0.
            // TriggerPrice 30000 with Price 29950 gives 30000; TriggerPrice 0 with Price null
            // gives 0.
            decimal price = isStopMarketOrder ? order.Price ?? 0 : (order.TriggerPrice != null && order.TriggerPrice != 0 ? order.TriggerPrice.Value : order.Price ?? 0);

            // StopLoss and TakeProfit stop-order types get Quantity 0, and other types keep the
            // exchange quantity. The type mapper receives the chosen price plus
            // LastPriceOnCreated, which falls back to that same price when absent.
            Order result = new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.OrderId,
                Price = price,
                Quantity = order.StopOrderType == Bybit.Net.Enums.StopOrderType.StopLoss || order.StopOrderType == Bybit.Net.Enums.StopOrderType.TakeProfit ? 0m : order.Quantity,
                Type = isStopMarketOrder ? Primitives.Enums.Trade.CommonOrderType.Limit : ToCommon(order.OrderType, order.StopOrderType, price, order.LastPriceOnCreated ?? price),
                Side = (TradingOperationType)order.Side,
                ReduceOnly = order.ReduceOnly ?? false,
                State = LocalOrderState.Default
            };

            return result;
        }
            
        /// <summary>
        /// Mirrors the BybitOrder mapping for order updates, with the same partial-take-profit
        /// check, price rule and zero quantity for StopLoss and TakeProfit.
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, Bybit.Net.Objects.Models.V5.BybitOrderUpdate order)
        {
            // Same match as in the snapshot overload: a New Limit PartialTakeProfit order bypasses
            // the type mapper and is treated as Limit.
            bool isStopMarketOrder = order is { Status: Bybit.Net.Enums.OrderStatus.New, OrderType: Bybit.Net.Enums.OrderType.Limit, StopOrderType: Bybit.Net.Enums.StopOrderType.PartialTakeProfit };
            
            // Same price rule as the snapshot overload: a nonzero TriggerPrice first, then Price,
            // then 0.
            decimal price = isStopMarketOrder ? order.Price ?? 0 : (order.TriggerPrice != null && order.TriggerPrice != 0 ? order.TriggerPrice.Value : order.Price ?? 0);
            
            Order result = new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.OrderId,
                Price = price,
                Quantity = order.StopOrderType == Bybit.Net.Enums.StopOrderType.StopLoss || order.StopOrderType == Bybit.Net.Enums.StopOrderType.TakeProfit ? 0m : order.Quantity,
                Type = isStopMarketOrder ? Primitives.Enums.Trade.CommonOrderType.Limit : ToCommon(order.OrderType, order.StopOrderType, price, order.LastPriceOnCreated ?? price),
                Side = (TradingOperationType)order.Side,
                ReduceOnly = order.ReduceOnly ?? false,
                State = LocalOrderState.Default
            };

            return result;
        }
        
        #endregion

        #region OKX

        /// <summary>
        /// Мапит открытую позицию
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, OKX.Net.Objects.Account.OKXPosition position)
        {
            // A null PositionsQuantity becomes 0, and the value is scaled by ContractMultiplier,
            // so 5 with a multiplier of 0.01 gives 0.05. The leverage cast to int drops any
            // fraction, so 12.5 becomes 12.
            return new Position(
                currencyPair,
                position.PositionsQuantity.GetValueOrDefault() * currencyPair.ContractMultiplier,
                position.AveragePrice ?? 0m,
                position.LiquidationPrice ?? 0m,
                position.UnrealizedPnl ?? 0m,
                ToCommon(position.MarginMode),
                (int)(position.Leverage ?? 1m),
                ToCommon(position.PositionSide),
                position.RealizedPnl ?? 0m,
                position.BreakEvenPrice,
                0m,
                position.Fee,
                null);
        }

        /// <summary>
        /// Мапит штатную сделку
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, OKX.Net.Objects.Trade.OKXOrder order)
        {
            // A missing OrderId yields an empty Id, and a missing Price becomes 0. Quantity is
            // scaled by ContractMultiplier, but QuantityFilled is copied unscaled.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.OrderState),
                Id = order.OrderId.HasValue ? order.OrderId.Value.ToString() : string.Empty,
                Price = order.Price ?? 0,
                Quantity = (order.Quantity ?? 0) * currencyPair.ContractMultiplier,
                Type = ToCommon(order.OrderType),
                QuantityFilled = order.QuantityFilled ?? 0,
                Side = (TradingOperationType)order.OrderSide,
                ReduceOnly = order.ReduceOnly,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Мапит специфичную сделку (Стоп, Тейк...)
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, OKX.Net.Objects.Trade.OKXAlgoOrder order)
        {
            // A non-null StopLossTriggerPrice makes the order StopLossMarket, even if a
            // take-profit trigger is also set. Otherwise it becomes TakeProfitMarket, priced at
            // the take-profit trigger or 0.
            Primitives.Enums.Trade.CommonOrderType type;
            decimal price;
            if (order.StopLossTriggerPrice != null)
            {
                price = order.StopLossTriggerPrice ?? 0;
                type = Primitives.Enums.Trade.CommonOrderType.StopLossMarket;
            }  
            else
            {
                price = order.TakeProfitTriggerPrice ?? 0;
                type = Primitives.Enums.Trade.CommonOrderType.TakeProfitMarket;
            }  

            // The Id prefers AlgoId, then the numeric OrderId, then an empty string, so an algo
            // order with neither ends up with an empty Id.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.State),
                Id = order.AlgoId ?? (order.OrderId.HasValue ? order.OrderId.Value.ToString() : string.Empty),
                Price = price,
                Quantity = (order.Quantity ?? 0) * currencyPair.ContractMultiplier,
                Type = type,
                Side = (TradingOperationType)order.OrderSide,
                ReduceOnly = order.ReduceOnly,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Мапит обновлённую информацию по сделке
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, OKX.Net.Objects.Trade.OKXOrderUpdate order, string orderId)
        {
            // The Id comes from the caller's orderId argument rather than from the update.
            // QuantityFilled is left unset, and Price and Quantity default to 0 when null.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.OrderState),
                Id = orderId,
                Price = order.Price ?? 0,
                Quantity = (order.Quantity ?? 0) * currencyPair.ContractMultiplier,
                Type = ToCommon(order.OrderType),
                Side = (TradingOperationType)order.OrderSide,
                ReduceOnly = order.ReduceOnly,
                State = LocalOrderState.Default
            };
        }

        #endregion
    }
}
