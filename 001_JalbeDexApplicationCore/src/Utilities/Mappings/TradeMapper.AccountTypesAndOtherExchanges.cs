/*
 * Converts exchange-specific enums and models from the Gate.io, Binance, HyperLiquid, Aster,
 * BloFin, BitMart, Kraken, HTX, Upbit and BingX client libraries into the application's common
 * account types, order types, statuses, margin types, positions and orders. Most conversions are
 * single lookups into per-exchange maps. Those using GetValueOrDefault fall back to a fixed common
 * value, while those using the indexer have no fallback here. Trigger and HyperLiquid order types
 * are derived from combinations of trigger direction, price presence, close side and reduce-only
 * flags. Every method is stateless and can be called in any order.
 */
using System;
using System.Collections.Generic;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;
using CommonOrderStatus = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonOrderStatus;
using CloseSide = GateIo.Net.Enums.CloseSide;
using TriggerType = GateIo.Net.Enums.TriggerType;

namespace JalbeDex.ApplicationCore.Utilities.Mappings
{
    public static partial class TradeMapper
    {


        #region ------------------------------------ GateIo Side ------------------------------------


        /// <summary>
        /// Classifies a Gate.io perpetual trigger-order update from three facts: trigger direction,
        /// whether a limit price is set, and the close side. A close side makes it take-profit or
        /// stop-loss; no close side gives a plain stop. The currencyPair argument is not read.
        /// </summary>
        public static CommonOrderType ToCommonOrderType(GateIoPerpTriggerOrderUpdate orderUpdate, CurrencyPair currencyPair)
        {
            var trigger = orderUpdate.Trigger.TriggerType;
            // A price of exactly 0 counts as a market order and any other value as limit, so 0
            // must not be used as a real limit price.
            var isLimit = orderUpdate.Order.Price != 0;
            var closeSide = orderUpdate.Order.CloseSide;  // Buy или Sell для TP/SL

            // Worked example: GreaterThanOrEqual, price 0, CloseSide.Sell gives StopLossMarket.
            // LessThanOrEqual, price 25000, no close side gives StopLimit. Direction does not
            // matter once closeSide is null. Any other triple, such as an unrecognised trigger
            // type, falls to Undefined.
            return (trigger, isLimit, closeSide) switch
            {
                (TriggerType.GreaterThanOrEqual, true, CloseSide.Buy) => CommonOrderType.TakeProfitLimit,
                (TriggerType.GreaterThanOrEqual, false, CloseSide.Buy) => CommonOrderType.TakeProfitMarket,
                (TriggerType.GreaterThanOrEqual, true, CloseSide.Sell) => CommonOrderType.StopLossLimit,
                (TriggerType.GreaterThanOrEqual, false, CloseSide.Sell) => CommonOrderType.StopLossMarket,

                (TriggerType.LessThanOrEqual, true, CloseSide.Sell) => CommonOrderType.TakeProfitLimit,
                (TriggerType.LessThanOrEqual, false, CloseSide.Sell) => CommonOrderType.TakeProfitMarket,
                (TriggerType.LessThanOrEqual, true, CloseSide.Buy) => CommonOrderType.StopLossLimit,
                (TriggerType.LessThanOrEqual, false, CloseSide.Buy) => CommonOrderType.StopLossMarket,

                // Без closeSide (обычные trigger)
                (TriggerType.GreaterThanOrEqual, true, null) => CommonOrderType.StopLimit,
                (TriggerType.GreaterThanOrEqual, false, null) => CommonOrderType.StopMarket,
                (TriggerType.LessThanOrEqual, true, null) => CommonOrderType.StopLimit,
                (TriggerType.LessThanOrEqual, false, null) => CommonOrderType.StopMarket,

                _ => CommonOrderType.Undefined
            };
        }

        /// <summary>
        /// Handles Gate.io trigger updates that are not perpetual. Here a market order is signalled
        /// by a null Price, not by 0 as in the perpetual overloads. Stop orders are split by
        /// trigger direction; other orders map only Limit and Market.
        /// </summary>
        public static CommonOrderType ToCommonOrderType(GateIoTriggerOrderUpdate order)
        {
            if (order.IsStopOrder)
            {
                // For stop orders, GreaterThanOrEqual always yields a take-profit and
                // LessThanOrEqual always a stop-loss, whatever the order side.
                return order.TriggerType switch
                {
                    TriggerType.GreaterThanOrEqual =>
                        order.Price == null ? CommonOrderType.TakeProfitMarket : CommonOrderType.TakeProfitLimit,

                    TriggerType.LessThanOrEqual =>
                        order.Price == null ? CommonOrderType.StopLossMarket : CommonOrderType.StopLossLimit,

                    _ => CommonOrderType.Undefined
                };
            }

            return order.OrderType switch
            {
                GateIo.Net.Enums.OrderType.Limit => CommonOrderType.Limit,
                GateIo.Net.Enums.OrderType.Market => CommonOrderType.Market,
                _ => CommonOrderType.Undefined
            };
        }
        /// <summary>
        /// Uses the same decision table as the perpetual update overload, applied to the order
        /// snapshot type. If one table changes, the other must change the same way, or updates and
        /// snapshots of one order will disagree.
        /// </summary>
        public static CommonOrderType ToCommonOrderType(GateIoPerpTriggerOrder order)
        {
            var trigger = order.Trigger.TriggerType;
            var isLimit = order.Order.Price != 0;
            var closeSide = order.Order.CloseSide;

            return (trigger, isLimit, closeSide) switch
            {
                (TriggerType.GreaterThanOrEqual, true, CloseSide.Buy) => CommonOrderType.TakeProfitLimit,
                (TriggerType.GreaterThanOrEqual, false, CloseSide.Buy) => CommonOrderType.TakeProfitMarket,
                (TriggerType.GreaterThanOrEqual, true, CloseSide.Sell) => CommonOrderType.StopLossLimit,
                (TriggerType.GreaterThanOrEqual, false, CloseSide.Sell) => CommonOrderType.StopLossMarket,
                (TriggerType.LessThanOrEqual, true, CloseSide.Sell) => CommonOrderType.TakeProfitLimit,
                (TriggerType.LessThanOrEqual, false, CloseSide.Sell) => CommonOrderType.TakeProfitMarket,
                (TriggerType.LessThanOrEqual, true, CloseSide.Buy) => CommonOrderType.StopLossLimit,
                (TriggerType.LessThanOrEqual, false, CloseSide.Buy) => CommonOrderType.StopLossMarket,

                // Без closeSide (обычные trigger)
                (TriggerType.GreaterThanOrEqual, true, null) => CommonOrderType.StopLimit,
                (TriggerType.GreaterThanOrEqual, false, null) => CommonOrderType.StopMarket,
                (TriggerType.LessThanOrEqual, true, null) => CommonOrderType.StopLimit,
                (TriggerType.LessThanOrEqual, false, null) => CommonOrderType.StopMarket,
                
                _ => CommonOrderType.Undefined
            };
        }

        #endregion

        #region ------------------------------------ Common Side ------------------------------------



        /// <summary>
        /// Picks the common account type for an exchange and market. Binance, OKX and Kucoin share
        /// MarketAccountTypeMap, while Bybit and Gate have their own maps and Bitget delegates.
        /// Mexc and HyperLiquid return Spot only for MarketType.Spot and Futures otherwise. Blofin
        /// returns Futures for every market type. Unlisted exchanges throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static CommonAccountType MapCommon(MarketType marketType,
            CommonExchangeType exchangeType,
            ExchangeEnvironment? environment = default)
        {
            switch (exchangeType)
            {
                case CommonExchangeType.Binance:
                    // Calling Equals on the TigerX constant keeps a null environment harmless: the
                    // default null simply compares unequal and falls through to the market map. A
                    // TigerX environment returns Unified for every market type.
                    if (ExchangeEnvironment.TigerX.Equals(environment))
                        return CommonAccountType.Unified;
                    return MarketAccountTypeMap[marketType];

                case CommonExchangeType.Bybit:
                    return BybitMarketAccountTypeMap[marketType];

                case CommonExchangeType.OKX:
                    return MarketAccountTypeMap[marketType];

                case CommonExchangeType.Kucoin:
                    return MarketAccountTypeMap[marketType];

                case CommonExchangeType.Gate:
                    return GateAccountTypeMap[marketType];

                case CommonExchangeType.Bitget:
                    return BitgetTradeMapper.ToCommonAccountType(marketType);

                case CommonExchangeType.Mexc:
                    return marketType == MarketType.Spot ? CommonAccountType.Spot : CommonAccountType.Futures;
                
                case CommonExchangeType.HyperLiquid:
                    return marketType == MarketType.Spot ? CommonAccountType.Spot : CommonAccountType.Futures;
                case CommonExchangeType.Blofin:
                    return CommonAccountType.Futures;

                default:
                    throw new ArgumentOutOfRangeException(nameof(exchangeType), exchangeType, null);
            }
        }

        /// <summary>
        /// Extension lookup from a common position side to the real side, with no fallback for a
        /// side missing from the map.
        /// </summary>
        public static RealPositionSide MapCommon(this CommonPositionSide positionSide)
        {
            return RealPositionSideMap[positionSide];
        }

        /// <summary>
        /// Maps a buy/sell operation to a position side through OperationPositionSideMap. The name
        /// says inverse, but only that map decides the result.
        /// </summary>
        public static RealPositionSide MapCommonInverse(this TradingOperationType tradingOperationType)
        {
            return OperationPositionSideMap[tradingOperationType];
        }
        public static CommonSymbolStatus ToCommon(HTX.Net.Enums.SymbolStatus symbolStatus)
        {
            return HtxSymbolStatusMap[symbolStatus];
        }
        public static CommonSymbolStatus ToCommon(HTX.Net.Enums.ContractStatus symbolStatus)
        {
            return HtxContractStatusMap[symbolStatus];
        }

        public static CommonSymbolStatus ToCommon(Upbit.Net.Enums.SymbolStatus symbolStatus)
        {
            return UpbitSymbolStatusMap[symbolStatus];
        }

        public static CommonSymbolStatus ToCommon(BingX.Net.Enums.SymbolStatus status)
        {
            // Any BingX status not in the map is reported as NotTrading, so new exchange statuses
            // block trading instead of throwing.
            return BingXSymbolStatusMap.GetValueOrDefault(status, CommonSymbolStatus.NotTrading);
        }

        /// <summary>
        /// Takes a raw integer status code, so only codes present in NumericSymbolStatusMap are
        /// accepted.
        /// </summary>
        public static CommonSymbolStatus ToCommon(int symbolStatus)
        {
            return NumericSymbolStatusMap[symbolStatus];
        }

        public static CommonSymbolStatus ToCommon(Aster.Net.Enums.SymbolStatus symbolStatus)
        {
            return AsterSymbolStatusMap[symbolStatus];
        }

        public static CommonOrderStatus ToCommon(Aster.Net.Enums.OrderStatus orderStatus)
        {
            return AsterOrderStatusMap[orderStatus];
        }

        /// <summary>
        /// The guard uses lifted nullable comparison: a null quantity is not equal to 0, so the
        /// guard passes. With the default argument, TakeProfitMarket and StopMarket both become
        /// StopMarket. Only an explicit quantity of 0 sends them through AsterOrderTypeMap, as do
        /// all other types.
        /// </summary>
        public static CommonOrderType ToCommon(Aster.Net.Enums.OrderType orderType, decimal? quantity = default)
        {
            return orderType switch
            {
                Aster.Net.Enums.OrderType.TakeProfitMarket when quantity != 0 => CommonOrderType.StopMarket,
                Aster.Net.Enums.OrderType.StopMarket when quantity != 0 => CommonOrderType.StopMarket,
                _ => AsterOrderTypeMap[orderType],
            };
        }

        public static CommonPositionSide ToCommon(Aster.Net.Enums.PositionSide positionSide)
        {
            return AsterPositionSideMap[positionSide];
        }

        public static CommonMarginType ToCommon(Aster.Net.Enums.MarginType marginType)
        {
            return AsterMarginTypeMap[marginType];
        }



        public static CommonOrderStatus ToCommon(HyperLiquid.Net.Enums.OrderStatus orderStatus)
        {
            // Unknown HyperLiquid order statuses default to Active, so an unmapped status keeps
            // the order visible as open.
            return HyperLiquidOrderStatusMap.GetValueOrDefault(orderStatus, CommonOrderStatus.Active);
        }

        public static CommonMarginType ToCommon(HyperLiquid.Net.Enums.MarginType marginType)
        {
            // Any margin type other than Isolated, including unknown values, is treated as Cross.
            return marginType switch
            {
                HyperLiquid.Net.Enums.MarginType.Cross => CommonMarginType.Cross,
                HyperLiquid.Net.Enums.MarginType.Isolated => CommonMarginType.Isolated,
                _ => CommonMarginType.Cross
            };
        }

        /// <summary>
        /// Builds an order from a HyperLiquid open-order entry. Its status is always Active, its
        /// type always Limit and ReduceOnly is always false. The filled amount is derived: Quantity
        /// 10 and QuantityRemaining 4 give QuantityFilled 6.
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair,
            HyperLiquid.Net.Objects.Models.HyperLiquidOpenOrder order)
        {
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = CommonOrderStatus.Active,
                Id = order.OrderId.ToString(),
                Price = order.Price,
                Quantity = order.Quantity,
                QuantityFilled = order.Quantity - order.QuantityRemaining,
                Type = CommonOrderType.Limit,
                Side = order.OrderSide == HyperLiquid.Net.Enums.OrderSide.Buy
                    ? TradingOperationType.Buy
                    : TradingOperationType.Sell,
                ReduceOnly = false,
                State = LocalOrderState.Default
            };
        }

        public static Order ToCommon(CurrencyPair currencyPair,
            HyperLiquid.Net.Objects.Models.HyperLiquidOrder order)
        {
            // Определяем цену триггера для условных ордеров
            var triggerPrice = order.TriggerPrice ?? 0;
            // The result depends only on whether triggerPrice is non-zero: TriggerPrice 95 gives
            // 95, while a null TriggerPrice with Price 100 gives 100. IsTrigger alone never
            // selects the trigger price.
            var price = (order.IsTrigger || triggerPrice != 0) 
                && triggerPrice != 0 
                    ? triggerPrice 
                    : order.Price;
            
            CommonOrderType type;
            
            // Для TP/SL ордеров (позиционных или reduce-only) - специальная логика
            if (order.IsPositionTpSl || order.ReduceOnly)
            {
                type = order.OrderType switch
                {
                    HyperLiquid.Net.Enums.OrderType.StopMarket => CommonOrderType.StopLossMarket,
                    HyperLiquid.Net.Enums.OrderType.StopLimit => CommonOrderType.StopLossLimit,
                    HyperLiquid.Net.Enums.OrderType.TakeProfitMarket => CommonOrderType.TakeProfitMarket,
                    HyperLiquid.Net.Enums.OrderType.TakeProfitLimit => CommonOrderType.TakeProfitLimit,
                    HyperLiquid.Net.Enums.OrderType.Limit => CommonOrderType.Limit,
                    HyperLiquid.Net.Enums.OrderType.Market => CommonOrderType.Market,
                    _ => CommonOrderType.Limit
                };
            }
            else
            {
                // Обычные ордера (не TP/SL)
                type = order.OrderType switch
                {
                    HyperLiquid.Net.Enums.OrderType.Limit => CommonOrderType.Limit,
                    HyperLiquid.Net.Enums.OrderType.Market => CommonOrderType.Market,
                    HyperLiquid.Net.Enums.OrderType.StopMarket => CommonOrderType.StopMarket,
                    HyperLiquid.Net.Enums.OrderType.StopLimit => CommonOrderType.StopLimit,
                    HyperLiquid.Net.Enums.OrderType.TakeProfitMarket => CommonOrderType.StopMarket,
                    HyperLiquid.Net.Enums.OrderType.TakeProfitLimit => CommonOrderType.StopLimit,
                    _ => CommonOrderType.Limit
                };
            }

            // The status is always Active, so this overload is only suitable for orders that are
            // still open.
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = CommonOrderStatus.Active,
                Id = order.OrderId.ToString(),
                Price = price,
                Quantity = order.Quantity,
                QuantityFilled = order.Quantity - order.QuantityRemaining,
                Type = type,
                Side = order.OrderSide == HyperLiquid.Net.Enums.OrderSide.Buy
                    ? TradingOperationType.Buy
                    : TradingOperationType.Sell,
                ReduceOnly = order.ReduceOnly,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Builds a common position from a HyperLiquid position record, replacing every missing
        /// numeric field with 0. A missing leverage becomes 1, and the margin type becomes the enum
        /// default.
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, HyperLiquid.Net.Objects.Models.HyperLiquidPosition position)
        {
            var pos = position.Position;
            // The side is derived from the sign of this quantity, so a missing or zero quantity is
            // reported as Long.
            var quantity = pos.PositionQuantity ?? 0;

            // Realized PnL is 0, break-even price is null and the last argument is 0, because the
            // source record supplies none of them.
            return new Position(
                currencyPair,
                quantity,
                pos.AverageEntryPrice ?? 0,
                pos.LiquidationPrice ?? 0,
                pos.UnrealizedPnl ?? 0,
                pos.Leverage != null ? ToCommon(pos.Leverage.MarginType) : default,
                pos.Leverage?.Value ?? 1, // Default leverage
                quantity >= 0 ? CommonPositionSide.Long : CommonPositionSide.Short, // Direct from position sign
                0, // realizedPnl not available
                null, // breakEvenPrice not available
                0);
        }

        #endregion




        #region ------------------------------------------ Bitmart ------------------------------------------

        public static CommonSymbolStatus ToCommon(BitMart.Net.Enums.SymbolStatus symbolStatus)
        {
            // An unmapped BitMart spot status becomes NotTrading.
            return BitMartSymbolStatusMap.GetValueOrDefault(symbolStatus, CommonSymbolStatus.NotTrading);
        }

        public static CommonSymbolStatus ToCommon(BitMart.Net.Enums.ContractStatus contractStatus)
        {
            // An unmapped BitMart contract status becomes NotTrading, matching the spot overload.
            return BitMartContractStatusMap.GetValueOrDefault(contractStatus, CommonSymbolStatus.NotTrading);
        }

        #endregion

        #region ------------------------------------------ Kraken ------------------------------------------
        public static CommonSymbolStatus ToCommon(Kraken.Net.Enums.SymbolStatus symbolStatus)
        {
            // An unmapped Kraken status becomes NotTrading.
            return KrakenSymbolStatusMap.GetValueOrDefault(symbolStatus, CommonSymbolStatus.NotTrading);
        }
        #endregion

        #region ------------------------------------------ BloFin ------------------------------------------

        public static CommonSymbolStatus ToCommon(BloFin.Net.Enums.SymbolStatus symbolStatus)
        {
            // An unmapped BloFin symbol status becomes NotTrading.
            return BloFinSymbolStatusMap.GetValueOrDefault(symbolStatus, CommonSymbolStatus.NotTrading);
        }

        public static CommonOrderStatus ToCommon(BloFin.Net.Enums.OrderStatus orderStatus)
        {
            // Unmapped BloFin order statuses become Inactive, unlike HyperLiquid, where the
            // fallback is Active.
            return BloFinOrderStatusMap.GetValueOrDefault(orderStatus, CommonOrderStatus.Inactive);
        }

        public static CommonOrderStatus ToCommon(BloFin.Net.Enums.TpSlOrderStatus orderStatus)
        {
            // TP/SL order statuses use their own map but share the Inactive fallback.
            return BloFinTpSlOrderStatusMap.GetValueOrDefault(orderStatus, CommonOrderStatus.Inactive);
        }

        public static CommonOrderType ToCommon(BloFin.Net.Enums.OrderType orderType)
        {
            // An unmapped BloFin order type becomes Undefined.
            return BloFinOrderTypeMap.GetValueOrDefault(orderType, CommonOrderType.Undefined);
        }

        public static CommonPositionSide ToCommon(BloFin.Net.Enums.PositionSide positionSide)
        {
            // An unmapped BloFin position side becomes Both.
            return BloFinPositionSideMap.GetValueOrDefault(positionSide, CommonPositionSide.Both);
        }

        public static CommonMarginType ToCommon(BloFin.Net.Enums.MarginMode marginMode)
        {
            // An unmapped BloFin margin mode becomes Isolated, whereas the HyperLiquid fallback is
            // Cross.
            return BloFinMarginModeMap.GetValueOrDefault(marginMode, CommonMarginType.Isolated);
        }

        #endregion


        #region ------------------------------------------ Binance ------------------------------------------

        /// <summary>
        /// Builds a position from the Binance USDT futures position details. Realized PnL is set to
        /// 0 and break-even price to null. The mark price is passed as the last constructor
        /// argument.
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Futures.BinancePositionDetailsUsdt position)
        {
            return new Position(
                currencyPair,
                position.Quantity,
                position.EntryPrice,
                position.LiquidationPrice,
                position.UnrealizedPnl,
                ToCommon(position.MarginType),
                position.Leverage,
                ToCommon(position.PositionSide),
                0m, // RealizedPnl - не доступен из этого типа
                null, // BreakEvenPrice - не доступен из этого типа
                position.MarkPrice
            );
        }

        /// <summary>
        /// The stream position carries no liquidation or mark price, so both are passed as 0.
        /// Leverage is taken from currencyPair, so it must be set there before calling.
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, Binance.Net.Objects.Models.Futures.Socket.BinanceFuturesStreamPosition position)
        {
            return new Position(
                currencyPair,
                position.Quantity,
                position.EntryPrice,
                0m, // LiquidationPrice - не доступен из этого типа
                position.UnrealizedPnl,
                ToCommon(position.MarginType),
                currencyPair.Leverage, // Leverage - используем из currencyPair
                ToCommon(position.PositionSide),
                position.RealizedPnl,
                position.BreakEvenPrice,
                0m
            );
        }

        #endregion
    }
}
