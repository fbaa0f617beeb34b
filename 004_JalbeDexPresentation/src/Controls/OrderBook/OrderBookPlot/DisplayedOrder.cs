/*
 * Holds the display state of one order drawn on the order book plot: its plot coordinate, price,
 * side, type, exchange, market and state, plus a list of Order objects in RealOrders. Most members
 * just store values. The logic is in IsStopOrTakeProfit, which classifies Type, and in the
 * Quantity setter, which builds QuantityText from State, MarketType, Type, ExchangeType and
 * IsNotExecuted. That text is built only when Quantity is assigned, so those properties must hold
 * their final values first. Changing them later leaves QuantityText unchanged until Quantity is
 * set again.
 */
using MemoryExtension;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Displayed;
using System.Collections.Generic;
using static MemoryExtension.Refl;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot
{
    public class DisplayedOrder : CommonDisplayedDraggable
    {
        List<Order> realOrders;
        public List<Order> RealOrders
        { get { return realOrders; }
            set { realOrders = value; }
        }
        /// <summary>
        /// Plot coordinate stored as a double beside the decimal Price; nothing in this class keeps
        /// the two in step.
        /// </summary>
        double priceCoordinate;
        public double PriceCoordinate
        {
            get { return priceCoordinate; }
            set { priceCoordinate = value; }
        }
        TradingOperationType side;
        public TradingOperationType Side
        { get { return side; }
            set { side = value; }
        }
        
        bool isNotExecuted;
        public bool IsNotExecuted
        {
            get { return isNotExecuted; }
            set { isNotExecuted = value; }
        }

        bool reduceOnly;
        public bool ReduceOnly 
        {
            get { return reduceOnly; }
            set { reduceOnly = value; }
        }

        CommonOrderType type;
        public CommonOrderType Type
        {
            get { return type; }
            set { type = value; } 
        }

        CommonExchangeType exchangeType;
        public CommonExchangeType ExchangeType
        {
            get { return exchangeType; }
            set { exchangeType = value; }
        }

        /// <summary>
        /// Starts as an empty string, so it is not null before Quantity is first assigned. It can
        /// also be set directly, but the next Quantity assignment overwrites it.
        /// </summary>
        string quantityText = string.Empty;
        public string QuantityText
        {
            get { return quantityText; }
            set { quantityText = value; }
        }

        decimal price;
        public decimal Price
        { get { return price; }
            set { price = value; }
        }

        /// <summary>
        /// Stored separately from Quantity; the Quantity setter neither reads nor updates it.
        /// </summary>
        decimal absoluteQuantity;
        public decimal AbsoluteQuantity
        { get { return absoluteQuantity; }
            set { absoluteQuantity = value; }
        }

        /// <summary>
        /// True only for the conditional, trailing, touch, pegged, algorithmic and start types
        /// listed here, and false for any other Type value.
        /// </summary>
        public bool IsStopOrTakeProfit
        {
            get { return Type is CommonOrderType.StopMarket or CommonOrderType.StopLimit
                    or CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit
                    or CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit
                    or CommonOrderType.TrailingStopMarket or CommonOrderType.TrailingStopLimit
                    or CommonOrderType.TimeReached or CommonOrderType.FirstTouch or CommonOrderType.DoubleTouch
                    or CommonOrderType.TwapLimit or CommonOrderType.VwapLimit or CommonOrderType.IcebergLimit
                    or CommonOrderType.PeggedMarket or CommonOrderType.TpSlOrder or CommonOrderType.PeggedLimit
                    or CommonOrderType.Reserve or CommonOrderType.BuyStart
                    or CommonOrderType.StaircaseStart or CommonOrderType.TWAPStart
                    or CommonOrderType.GridStart or CommonOrderType.VWAPStart
                    or CommonOrderType.IcebergStart or CommonOrderType.ScaledStart; }
        }

        LocalOrderState state;
        public LocalOrderState State
        { get { return state; }
            set { state = value; }
        }
        
        MarketType marketType;
        /// <summary>
        /// As a required member it must be set in the object initializer, and initializers run in
        /// written order. The Quantity setter reads it, so it has to come before Quantity there.
        /// </summary>
        public required MarketType MarketType
        { get { return marketType; }
            set { marketType = value; }
        }

        /// <summary>
        /// Null until some caller assigns it; nothing in this class sets or reads it.
        /// </summary>
        public float? MeasuredWidth;

        decimal quantity;
        public decimal Quantity
        { get { return quantity; }
            set
            {
                // The field is stored before the branches run, so they all see the new quantity.
                quantity = value;
                // Pending takes priority over every other rule: QuantityText becomes Res(() =>
                // g.무) whatever the quantity, market or type.
                if (State == LocalOrderState.Pending)
                {
                    QuantityText = Res(() => g.무);
                }
                else if (quantity != 0 && MarketType == MarketType.Futures)
                {
                    // Futures with a nonzero quantity. Take-profit, stop-loss and trailing types
                    // get a label, and TakeProfitMarket switches on IsNotExecuted. Any other type
                    // joins Res(() => o.i) and the quantity with Res(() => o.겨) as separator. For
                    // example, quantity 2.5 gives Res(() => o.i), the separator, then "2.5".
                    QuantityText = Type switch
                    {
                        CommonOrderType.TakeProfitMarket => IsNotExecuted ? Res(() => o.겉) : Res(() => g.TakeProfitLabel),
                        CommonOrderType.TakeProfitLimit => Res(() => g.TakeProfitLabel),
                        CommonOrderType.StopLossMarket => Res(() => g.StopLossLabel),
                        CommonOrderType.StopLossLimit => Res(() => g.StopLossLabel),
                        CommonOrderType.TpSlOrder => Res(() => o.겉),
                        CommonOrderType.TrailingStopMarket => Res(() => g.TrailingStopLabel),
                        CommonOrderType.TrailingStopLimit => Res(() => g.TrailingStopLabel),
                        _ => string.Join(Res(() => o.겨), Res(() => o.i), quantity)
                    };
                }
                else if (quantity != 0 && MarketType == MarketType.Spot)
                {
                    // The format from Res(() => o.겫) is used only when a prefix is found below.
                    string formattedQuantity = quantity.ToString(Res(() => o.겫));
                    bool isBybit = ExchangeType == CommonExchangeType.Bybit;
                    // Arms are tried in order, so the Bybit-only arms win first. For example,
                    // TakeProfitLimit gives g.겢 on Bybit, but on any other exchange it falls
                    // through to g.결. Types matched by no arm give null.
                    string? prefix = Type switch
                    {
                        CommonOrderType.TakeProfitMarket when isBybit => IsNotExecuted ? Res(() => g.겤) : Res(() => g.겢),
                        CommonOrderType.TakeProfitLimit when isBybit => Res(() => g.겢),
                        CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit when isBybit => Res(() => g.겡),
                        CommonOrderType.StopMarket or CommonOrderType.TakeProfitMarket or CommonOrderType.StopLossMarket => Res(() => g.겱),
                        CommonOrderType.StopLimit or CommonOrderType.TakeProfitLimit or CommonOrderType.StopLossLimit => Res(() => g.결),
                        CommonOrderType.TrailingStopMarket or CommonOrderType.TrailingStopLimit => Res(() => g.겲),
                        _ => null
                    };
                    // With no prefix, the text is joined like the futures default and uses the raw
                    // quantity rather than formattedQuantity.
                    QuantityText = prefix is null
                        ? string.Join(Res(() => o.겨), Res(() => o.i), quantity)
                        : string.Join(Res(() => o.겨), prefix, formattedQuantity);
                }
                else
                {
                    // Reached for a zero quantity that is not pending, or for a market type that
                    // is neither Futures nor Spot. No number is shown, and any type without its
                    // own label, TpSlOrder included, gets Res(() => o.겉).
                    QuantityText = Type switch
                    {
                        CommonOrderType.TakeProfitMarket => IsNotExecuted ? Res(() => o.겉) : Res(() => g.TakeProfitLabel),
                        CommonOrderType.TakeProfitLimit => Res(() => g.TakeProfitLabel),
                        CommonOrderType.StopLossMarket => Res(() => g.StopLossLabel),
                        CommonOrderType.StopLossLimit => Res(() => g.StopLossLabel),
                        CommonOrderType.TrailingStopMarket => Res(() => g.TrailingStopLabel),
                        CommonOrderType.TrailingStopLimit => Res(() => g.TrailingStopLabel),
                        _ => Res(() => o.겉)
                    };
                }
            }
        }
    }
}
