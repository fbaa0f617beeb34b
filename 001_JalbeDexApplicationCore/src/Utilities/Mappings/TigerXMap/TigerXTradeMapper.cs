/*
 * Converts TigerX position, order and algo-order records into the application's common Position
 * and Order models, and converts between TigerX symbol strings and currency pair keys. Algo orders
 * with both a take-profit and a stop-loss trigger are split by ToCommonOrders into two Order legs;
 * any other algo order goes through ToCommon, which asks MapAlgoOrderType for the order type and a
 * price resolver for the single price. Status and side come from small switch mappers shared by
 * every conversion. The class holds no state, so its methods can be called in any order.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

namespace JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap
{
    public static class TigerXTradeMapper
    {
        /// <summary>
        /// Margin type is always Cross and leverage comes from the currency pair, not from the
        /// position data; the zeros and the second AvgPrice are passed by position to the Position
        /// constructor.
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, PositionData position)
        {
            return new Position(
                currencyPair,
                position.PositionQty,
                position.AvgPrice,
                0,
                position.UnrealizedPnl,
                CommonMarginType.Cross,
                currencyPair.Leverage,
                ToCommon(position.PositionSide),
                0,
                position.AvgPrice,
                exchangeEnvironment: ExchangeEnvironment.TigerX);
        }

        /// <summary>
        /// Returns two legs only when both TpTriggerPrice and SlTriggerPrice are above zero; with
        /// only one, or none, it returns the single order built by ToCommon for this item type.
        /// </summary>
        public static List<Order> ToCommonOrders(CurrencyPair currencyPair, OpenAlgoOrderItem src)
        {
            var hasTp = src.TpTriggerPrice is > 0m;
            var hasSl = src.SlTriggerPrice is > 0m;
            // Pattern precedence makes this (TpPrice is null or 0) && (SlPrice is null or 0); when
            // it is true both legs get market types, otherwise both get limit types, even if only
            // one leg has a limit price.
            var isOcoLike = src.TpPrice is null or 0m && src.SlPrice is null or 0m;

            if (!hasTp || !hasSl)
            {
                return [ToCommon(currencyPair, src)];
            }

            var side = src.Side == OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell;
            var status = MapOrderStatus(src.OrderState);
            var qty = src.OrderQty;
            var filled = src.ExecutedQty;

            // Both legs share the AlgoOrderId, side, status, quantity and filled quantity, so they
            // differ only in Type and Price; Price holds the trigger price, not the limit price.
            var tpOrder = new Order
            {
                CurrencyPair = currencyPair,
                Id = src.AlgoOrderId,
                OrderStatus = status,
                Side = side,
                Type = isOcoLike ? CommonOrderType.TakeProfitMarket : CommonOrderType.TakeProfitLimit,
                Price = src.TpTriggerPrice ?? 0m,
                Quantity = qty,
                QuantityFilled = filled,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default
            };

            var slOrder = new Order
            {
                CurrencyPair = currencyPair,
                Id = src.AlgoOrderId,
                OrderStatus = status,
                Side = side,
                Type = isOcoLike ? CommonOrderType.StopLossMarket : CommonOrderType.StopLossLimit,
                Price = src.SlTriggerPrice ?? 0m,
                Quantity = qty,
                QuantityFilled = filled,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default
            };

            return [tpOrder, slOrder];
        }

        /// <summary>
        /// Same split as the OpenAlgoOrderItem overload; the only difference is that ExecutedQty is
        /// nullable here and becomes 0 when missing.
        /// </summary>
        public static List<Order> ToCommonOrders(CurrencyPair currencyPair, AlgoOrderData src)
        {
            var hasTp = src.TpTriggerPrice is > 0m;
            var hasSl = src.SlTriggerPrice is > 0m;
            var isOcoLike = src.TpPrice is null or 0m && src.SlPrice is null or 0m;

            if (!hasTp || !hasSl)
            {
                return [ToCommon(currencyPair, src)];
            }

            var side = src.Side == OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell;
            var status = MapOrderStatus(src.OrderState);
            var qty = src.OrderQty;
            var filled = src.ExecutedQty ?? 0m;

            var tpOrder = new Order
            {
                CurrencyPair = currencyPair,
                Id = src.AlgoOrderId,
                OrderStatus = status,
                Side = side,
                Type = isOcoLike ? CommonOrderType.TakeProfitMarket : CommonOrderType.TakeProfitLimit,
                Price = src.TpTriggerPrice ?? 0m,
                Quantity = qty,
                QuantityFilled = filled,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default
            };

            var slOrder = new Order
            {
                CurrencyPair = currencyPair,
                Id = src.AlgoOrderId,
                OrderStatus = status,
                Side = side,
                Type = isOcoLike ? CommonOrderType.StopLossMarket : CommonOrderType.StopLossLimit,
                Price = src.SlTriggerPrice ?? 0m,
                Quantity = qty,
                QuantityFilled = filled,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default
            };

            return [tpOrder, slOrder];
        }

        public static Order ToCommon(CurrencyPair currencyPair, OrderItem src)
        {
            // A blank or whitespace OrderId falls back to ClientOrderId, and to an empty string if
            // that is null too.
            var orderId = string.IsNullOrWhiteSpace(src.OrderId) ? src.ClientOrderId ?? string.Empty : src.OrderId;
            // Any nonzero OrderQty wins, including a negative one; QuoteOrderQty is used only when
            // OrderQty is exactly 0.
            var qty = src.OrderQty != 0 ? src.OrderQty : src.QuoteOrderQty;

            return new Order
            {
                CurrencyPair = currencyPair,
                Id = orderId,
                OrderStatus = MapOrderStatus(src.OrderState),
                Side = ToCommon(src.Side),
                Type = ToCommon(src.ExchangeOrderType),
                Price = src.LimitPrice,
                Quantity = qty,
                QuantityFilled = src.ExecutedQty,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default,
                Fee = src.Fee
            };
        }

        /// <summary>
        /// Unlike the OrderItem overload, quantity is never replaced by a quote quantity and
        /// ReduceOnly is always false.
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, OrderData src)
        {
            var orderId = string.IsNullOrWhiteSpace(src.OrderId) ? src.ClientOrderId ?? string.Empty : src.OrderId;
            var qty = src.OrderQty;

            return new Order
            {
                CurrencyPair = currencyPair,
                Id = orderId,
                OrderStatus = MapOrderStatus(src.OrderState),
                Side = ToCommon(src.Side),
                Type = ToCommon(src.ExchangeOrderType),
                Price = src.LimitPrice,
                Quantity = qty,
                QuantityFilled = src.ExecutedQty,
                ReduceOnly = false,
                State = LocalOrderState.Default,
                Fee = src.Fee
            };
        }

        /// <summary>
        /// Used for an algo order that is not split into legs; Type comes from MapAlgoOrderType and
        /// Price from ResolvePrice, so trigger prices take precedence over limit prices.
        /// </summary>
        public static Order ToCommon(CurrencyPair currencyPair, AlgoOrderData src)
        {
            var side = src.Side == OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell;
            var legType = MapAlgoOrderType(src);
            var status = MapOrderStatus(src.OrderState);

            var price = ResolvePrice(src);
            var qty = ResolveQuantity(src);
            var filled = src.ExecutedQty ?? 0m;

            return new Order
            {
                CurrencyPair = currencyPair,
                Id = src.AlgoOrderId,
                OrderStatus = status,
                Side = side,
                Type = legType,
                Price = price,
                Quantity = qty,
                QuantityFilled = filled,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Branches are checked in order and the first match wins, so an OCO with a TP trigger
        /// never reaches the TP-only branch. Example: ConditionType PartialClosePosition,
        /// TpTriggerPrice 105, SlTriggerPrice null, TpPrice 0 gives PartialTakeProfitMarket.
        /// </summary>
        public static CommonOrderType MapAlgoOrderType(AlgoOrderData o)
        {
            // Enum.IsDefined with a string matches member names case-sensitively, so this shortcut
            // applies only if AlgoOrderType has a member named exactly "trailing"; otherwise the
            // trigger prices below decide.
            if (Enum.IsDefined(typeof(AlgoOrderType), "trailing"))
            {
                var orderType = o.AlgoOrderType;
                if (orderType.ToString().Equals("trailing", StringComparison.OrdinalIgnoreCase))
                    return CommonOrderType.TrailingTpSl;
            }

            var hasTp = o.TpTriggerPrice is > 0m;
            var hasSl = o.SlTriggerPrice is > 0m;
            var hasCond = o.ConditionalTriggerPrice is > 0m;

            if (o.ConditionType == ConditionType.Oco && (hasTp || hasSl))
            {
                // An OCO counts as market only if no execution price is above zero; a single
                // positive TpPrice, SlPrice or ConditionalPrice makes it OcoOrderLimit.
                var isOcoLike = !(o.TpPrice.IsPositive() || o.SlPrice.IsPositive() || o.ConditionalPrice.IsPositive());
                return isOcoLike ? CommonOrderType.OcoOrderMarket : CommonOrderType.OcoOrderLimit;
            }

            if (hasTp && hasSl)
            {
                // A negative TpPrice or SlPrice is neither null nor zero, so it counts as a limit
                // leg here even though the OCO check above would not count it as positive.
                var isMarketLegs = o.TpPrice.IsNullOrZero() && o.SlPrice.IsNullOrZero();
                return isMarketLegs ? CommonOrderType.TpSlOrderMarket : CommonOrderType.TpSlOrderLimit;
            }

            if (hasTp)
            {
                var isMarket = o.TpPrice.IsNullOrZero();
                if (o.ConditionType == ConditionType.PartialClosePosition)
                {
                    return isMarket
                        ? CommonOrderType.PartialTakeProfitMarket
                        : CommonOrderType.PartialTakeProfitLimit;
                }

                return isMarket
                    ? CommonOrderType.TakeProfitMarket
                    : CommonOrderType.TakeProfitLimit;
            }

            if (hasSl)
            {
                var isMarket = o.SlPrice.IsNullOrZero();
                if (o.ConditionType == ConditionType.PartialClosePosition)
                {
                    return isMarket
                        ? CommonOrderType.PartialStopLossMarket
                        : CommonOrderType.PartialStopLossLimit;
                }

                return isMarket
                    ? CommonOrderType.StopLossMarket
                    : CommonOrderType.StopLossLimit;
            }

            if (hasCond)
            {
                var isMarket = o.ConditionalPrice.IsNullOrZero();
                return isMarket ? CommonOrderType.StopMarket : CommonOrderType.StopLimit;
            }

            // Reached only when no TP, SL or conditional trigger is positive; a positive up or
            // down trigger then marks the order as trailing.
            if (!hasTp && !hasSl && !hasCond && ((o.TriggerUpPrice is > 0m) ||
                                                 (o.TriggerDownPrice is > 0m)))
            {
                return CommonOrderType.TrailingTpSl;
            }

            return CommonOrderType.Undefined;
        }

        /// <summary>
        /// Trigger prices come first, then execution prices, then LimitPrice, then
        /// TriggeredLimitPrice. Example: TpTriggerPrice 105 and TpPrice 104 gives 105; all unset or
        /// non-positive gives 0.
        /// </summary>
        private static decimal ResolvePrice(AlgoOrderData a)
        {
            if (a.TpTriggerPrice is > 0m) return a.TpTriggerPrice.Value;
            if (a.SlTriggerPrice is > 0m) return a.SlTriggerPrice.Value;
            if (a.ConditionalTriggerPrice is > 0m) return a.ConditionalTriggerPrice.Value;

            if (a.ConditionalPrice is > 0m) return a.ConditionalPrice.Value;
            if (a.TpPrice is > 0m) return a.TpPrice.Value;
            if (a.SlPrice is > 0m) return a.SlPrice.Value;
            if (a.LimitPrice is > 0m) return a.LimitPrice.Value;

            if (a.TriggeredLimitPrice is > 0m) return a.TriggeredLimitPrice.Value;

            return 0m;
        }

        /// <summary>
        /// A non-positive OrderQty falls back to TriggeredLimitQuantity; if neither is above zero
        /// the result is 0.
        /// </summary>
        private static decimal ResolveQuantity(AlgoOrderData a)
        {
            if (a.OrderQty > 0m) return a.OrderQty;
            if (a.TriggeredLimitQuantity is > 0m) return a.TriggeredLimitQuantity.Value;

            return 0m;
        }

        /// <summary>
        /// Mirrors the AlgoOrderData overload, but the price comes from ResolveAlgoPrice, which
        /// puts execution prices ahead of trigger prices, and ExecutedQty is used without a null
        /// fallback.
        /// </summary>
        public static Order ToCommon(CurrencyPair cp, OpenAlgoOrderItem src)
        {
            var side = src.Side == OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell;
            var legType = MapAlgoOrderType(src);
            var status = MapOrderStatus(src.OrderState);

            var price = ResolveAlgoPrice(src);
            var qty = src.OrderQty;
            var filled = src.ExecutedQty;

            return new Order
            {
                CurrencyPair = cp,
                Id = src.AlgoOrderId,
                OrderStatus = status,
                Side = side,
                Type = legType,
                Price = price,
                Quantity = qty,
                QuantityFilled = filled,
                ReduceOnly = src.ReduceOnly,
                State = LocalOrderState.Default
            };
        }

        /// <summary>
        /// Same decision order as the AlgoOrderData overload, but without the final trailing check
        /// on up and down trigger prices, so such orders map to Undefined here.
        /// </summary>
        public static CommonOrderType MapAlgoOrderType(OpenAlgoOrderItem o)
        {
            if (Enum.IsDefined(typeof(AlgoOrderType), "trailing"))
            {
                var orderType = o.AlgoOrderType;
                if (orderType.ToString().Equals("trailing", StringComparison.OrdinalIgnoreCase))
                    return CommonOrderType.TrailingTpSl;
            }

            var hasTp = o.TpTriggerPrice is > 0m;
            var hasSl = o.SlTriggerPrice is > 0m;
            var hasCond = o.ConditionalTriggerPrice is > 0m;

            if (o.ConditionType == ConditionType.Oco && (hasTp || hasSl))
            {
                var isOcoLike = !(o.TpPrice.IsAboveZero() || o.SlPrice.IsAboveZero() || o.ConditionalPrice.IsAboveZero());
                return isOcoLike ? CommonOrderType.OcoOrderMarket : CommonOrderType.OcoOrderLimit;
            }

            if (hasTp && hasSl)
            {
                var isMarketLegs = o.TpPrice.IsUnsetOrZero() && o.SlPrice.IsUnsetOrZero();
                return isMarketLegs ? CommonOrderType.TpSlOrderMarket : CommonOrderType.TpSlOrderLimit;
            }

            if (hasTp)
            {
                var isMarket = o.TpPrice.IsUnsetOrZero();
                if (o.ConditionType == ConditionType.PartialClosePosition)
                {
                    return isMarket
                        ? CommonOrderType.PartialTakeProfitMarket
                        : CommonOrderType.PartialTakeProfitLimit;
                }

                return isMarket
                    ? CommonOrderType.TakeProfitMarket
                    : CommonOrderType.TakeProfitLimit;
            }

            if (hasSl)
            {
                var isMarket = o.SlPrice.IsUnsetOrZero();
                if (o.ConditionType == ConditionType.PartialClosePosition)
                {
                    return isMarket
                        ? CommonOrderType.PartialStopLossMarket
                        : CommonOrderType.PartialStopLossLimit;
                }

                return isMarket
                    ? CommonOrderType.StopLossMarket
                    : CommonOrderType.StopLossLimit;
            }

            if (hasCond)
            {
                var isMarket = o.ConditionalPrice.IsUnsetOrZero();
                return isMarket ? CommonOrderType.StopMarket : CommonOrderType.StopLimit;
            }

            return CommonOrderType.Undefined;
        }

        /// <summary>
        /// Reverse of ResolvePrice: execution prices, then LimitPrice, then triggers. Example:
        /// TpPrice 104 and TpTriggerPrice 105 gives 104; if every price is non-positive it returns
        /// 0.
        /// </summary>
        private static decimal ResolveAlgoPrice(OpenAlgoOrderItem a)
        {
            if (a.ConditionalPrice is > 0m) return a.ConditionalPrice.Value;
            if (a.TpPrice is > 0m) return a.TpPrice.Value;
            if (a.SlPrice is > 0m) return a.SlPrice.Value;
            if (a.LimitPrice > 0m) return a.LimitPrice;

            if (a.ConditionalTriggerPrice is > 0m) return a.ConditionalTriggerPrice.Value;
            if (a.TpTriggerPrice is > 0m) return a.TpTriggerPrice.Value;
            if (a.SlTriggerPrice is > 0m) return a.SlTriggerPrice.Value;

            return 0;
        }

        /// <summary>
        /// Margin type is always Cross and leverage comes from the pair; it also passes the pair's
        /// MarketPrice and a null argument to the constructor.
        /// </summary>
        public static Position ToCommon(CurrencyPair currencyPair, PositionResponseData src)
        {
            return new Position(
                currencyPair,
                src.PositionQty,
                src.AvgPrice,
                0,
                src.UnrealizedPnl,
                CommonMarginType.Cross,
                currencyPair.Leverage,
                ToCommon(src.PositionSide),
                0,
                0m,
                currencyPair.MarketPrice,
                null,
                ExchangeEnvironment.TigerX);
        }

        /// <summary>
        /// Net and None both map to Both; with no discard arm, any other value throws a
        /// SwitchExpressionException.
        /// </summary>
        public static CommonPositionSide ToCommon(PositionSide side) => side switch
        {
            PositionSide.Long => CommonPositionSide.Long,
            PositionSide.Short => CommonPositionSide.Short,
            PositionSide.Net => CommonPositionSide.Both,
            PositionSide.None => CommonPositionSide.Both
        };

        /// <summary>
        /// Both New and Open count as Active; any state not listed maps to Done instead of
        /// throwing.
        /// </summary>
        public static CommonOrderStatus MapOrderStatus(OrderState state) => state switch
        {
            OrderState.New => CommonOrderStatus.Active,
            OrderState.Open => CommonOrderStatus.Active,
            OrderState.Cancelled => CommonOrderStatus.Cancelled,
            OrderState.Filled => CommonOrderStatus.Filled,
            OrderState.PartiallyFilled => CommonOrderStatus.PartiallyFilled,
            OrderState.Reject => CommonOrderStatus.Rejected,
            OrderState.Fail => CommonOrderStatus.Failed,
            _ => CommonOrderStatus.Done
        };

        /// <summary>
        /// PendingCancel is reported as already Cancelled, Completed as Triggered, and any unlisted
        /// state as Failed.
        /// </summary>
        public static CommonOrderStatus MapOrderStatus(AlgoOrderState state) => state switch
        {
            AlgoOrderState.PendingNew => CommonOrderStatus.Created,
            AlgoOrderState.New => CommonOrderStatus.Active,
            AlgoOrderState.Processing => CommonOrderStatus.Triggered,
            AlgoOrderState.PendingCancel => CommonOrderStatus.Cancelled,
            AlgoOrderState.Cancelled => CommonOrderStatus.Cancelled,
            AlgoOrderState.Completed => CommonOrderStatus.Triggered,
            AlgoOrderState.Failed => CommonOrderStatus.Failed,
            _ => CommonOrderStatus.Failed
        };

        /// <summary>
        /// Has no discard arm, so any value other than Buy or Sell throws at runtime.
        /// </summary>
        private static TradingOperationType ToCommon(OrderSide a) => a switch
        {
            OrderSide.Buy => TradingOperationType.Buy,
            OrderSide.Sell => TradingOperationType.Sell
        };

        /// <summary>
        /// Every order type other than Market, including unknown ones, maps to Limit.
        /// </summary>
        private static CommonOrderType ToCommon(OrderType a) => a switch
        {
            OrderType.Limit => CommonOrderType.Limit,
            OrderType.Market => CommonOrderType.Market,
            _ => CommonOrderType.Limit
        };

        /// <summary>
        /// Produces the lowercase market segment used by GetTigerXSymbol; any market type other
        /// than Spot or Futures throws.
        /// </summary>
        private static string ToTigerXMarketType(MarketType marketType) => marketType switch
        {
            MarketType.Spot => "spot",
            MarketType.Futures => "perp",
            _ => throw new ArgumentOutOfRangeException(nameof(marketType), marketType, null)
        };

        /// <summary>
        /// Upper-casing the input makes the match case-insensitive, so "perp", "PERP" and "Perp"
        /// all give Futures; on failure the out value is Spot and the result false.
        /// </summary>
        private static bool TryGetMarketType(string value, out MarketType marketType)
        {
            switch (value.ToUpperInvariant())
            {
                case "SPOT":
                    marketType = MarketType.Spot;
                    return true;
                case "PERP":
                    marketType = MarketType.Futures;
                    return true;
                default:
                    marketType = MarketType.Spot;
                    return false;
            }
        }

        public static CurrencyPairKey? GetCurrencyPairKeyFromTigerXSymbol(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;

            // A count of 4 caps the split at four parts, so any further underscores stay inside
            // the quote asset, and empty segments from doubled underscores are dropped.
            var parts = symbol.Split('_', 4, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4) return null;

            // The first segment must parse, ignoring case, as a CommonExchangeType name, and the
            // second must be spot or perp; otherwise the result is null.
            if (!Enum.TryParse<CommonExchangeType>(parts[0], ignoreCase: true, out var exchangeType)) return null;
            if (!TryGetMarketType(parts[1], out var marketType)) return null;

            var baseAsset = parts[2];
            var quoteAsset = parts[3];

            // Example: "X_PERP_AB_CD", with X a valid exchange name, gives the symbol "abcd" with
            // market Futures; the boundary between base and quote is not kept.
            return new CurrencyPairKey((baseAsset + quoteAsset).ToLowerInvariant(), exchangeType, marketType);
        }

        /// <summary>
        /// Builds the form that GetCurrencyPairKeyFromTigerXSymbol parses: upper-case exchange,
        /// lowercase market, upper-case assets, joined by underscores. Example: a Futures pair
        /// AB/CD on exchange X gives "X_perp_AB_CD".
        /// </summary>
        public static string GetTigerXSymbol(CurrencyPair currencyPair)
        {
            var exchange = currencyPair.ExchangeType.ToString().ToUpperInvariant();
            var market = ToTigerXMarketType(currencyPair.MarketType);
            return
                $"{exchange}_{market}_{currencyPair.BaseAsset.ToUpperInvariant()}_{currencyPair.QuoteAsset.ToUpperInvariant()}";
        }

        /// <summary>
        /// IsNullOrZero and IsUnsetOrZero give the same result, as do IsPositive and IsAboveZero; a
        /// negative value is false for all four, so it counts neither as unset nor as positive.
        /// </summary>
        internal static bool IsNullOrZero(this decimal? value) => value is null or 0m;
        
        internal static bool IsPositive(this decimal? value) => value is > 0.0m;

        internal static bool IsUnsetOrZero(this decimal? value) => value is null or 0m;

        internal static bool IsAboveZero(this decimal? value) => value is > 0.0m;
    }
}
