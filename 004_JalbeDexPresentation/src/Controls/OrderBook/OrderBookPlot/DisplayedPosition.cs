/*
 * Holds the display state of an open position on the order book plot. It keeps entry price, side,
 * profitability, and price and profit coordinates. It also keeps the highest and lowest wick
 * prices with their plot coordinates. Every member just stores a value except Quantity, whose
 * setter also rebuilds QuantityText.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot
{
    public class DisplayedPosition
    {
        /// <summary>
        /// Coordinates are stored as doubles separately from the decimal prices; nothing here
        /// derives one from the other.
        /// </summary>
        double priceCoordinate;
        public double PriceCoordinate
        {
            get { return priceCoordinate; }
            set { priceCoordinate = value; }
        }

        double profitCoordinate;
        public double ProfitCoordinate
        {
            get { return profitCoordinate; }
            set { profitCoordinate = value; }
        }

        decimal maxPnlWickPrice;
        public decimal MaxPnlWickPrice
        { get { return maxPnlWickPrice; }
            set { maxPnlWickPrice = value; }
        }

        decimal minPnlWickPrice;
        public decimal MinPnlWickPrice
        { get { return minPnlWickPrice; }
            set { minPnlWickPrice = value; }
        }

        double maxPnlWickCoordinate;
        public double MaxPnlWickCoordinate
        { get { return maxPnlWickCoordinate; }
            set { maxPnlWickCoordinate = value; }
        }

        double minPnlWickCoordinate;
        public double MinPnlWickCoordinate
        { get { return minPnlWickCoordinate; }
            set { minPnlWickCoordinate = value; }
        }

        string quantityText = string.Empty;
        public string QuantityText
        { get { return quantityText; }
            set { quantityText = value; }
        }

        decimal quantity;
        public decimal Quantity
        { get { return quantity; }
            // The text is g.주문수량 followed by the decimal's ToString in the current culture, which
            // keeps its scale. So 0.50m appends "0.50", and a negative quantity keeps its minus
            // sign.
            set { quantity = value; QuantityText = g.주문수량 + quantity.ToString(); }
        }

        bool isProfitable;
        public bool IsProfitable
        { get { return isProfitable; }
            set { isProfitable = value; }
        }

        RealPositionSide side;
        public RealPositionSide Side
        { get { return side; }
            set { side = value; }
        }

        decimal entryPrice;
        public decimal EntryPrice
        { get { return entryPrice; }
            set { entryPrice = value; }
        }

        /// <summary>
        /// Not updated by the Quantity setter, so callers must set it themselves.
        /// </summary>
        decimal absoluteQuantity;
        public decimal AbsoluteQuantity
        { get { return absoluteQuantity; }
            set { absoluteQuantity = value; }
        }
    }
}
