/*
 * Holds one horizontal row of the order book plot. The constructor and Initialize set its Y
 * position, formatted price text and bold flag, while quantity, text, HasValue and Type are
 * assigned separately by callers.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class DisplayedOrderBookRow
{
    decimal quantity;
    string quantityText = string.Empty;

    public DisplayedOrderBookRow(double yCoordinate, decimal price, bool isZeroReductionEnabled, int zeroReductionFrom)
    {
        Initialize(yCoordinate, price, isZeroReductionEnabled, zeroReductionFrom);
    }

    /// <summary>
    /// Resets only YCoordinate, PriceText and IsPriceBold. A row initialized again keeps its
    /// previous Quantity, QuantityText, HasValue and Type.
    /// </summary>
    public void Initialize(double yCoordinate, decimal price, bool isZeroReductionEnabled, int zeroReductionFrom)
    {
        YCoordinate = yCoordinate;
        PriceText = PlotUtilities.GetPriceText(price, isZeroReductionEnabled, zeroReductionFrom);
        // The cast truncates toward zero before the modulo. So 120.7 becomes 120 and is bold,
        // 125.0 is not, and -10.5 becomes -10 and is bold.
        IsPriceBold = (int)yCoordinate % 10 == 0;
    }

    public decimal Quantity
    { get { return quantity; }
        set { quantity = value; }
    }

    public string QuantityText
    { get { return quantityText; }
        set { quantityText = value; }
    }

    string priceText = string.Empty;
    public string PriceText
    {
        get { return priceText; }
        private set { priceText = value; }
    }

    public bool IsPriceBold;
    public bool HasValue;


    public double YCoordinate;
    public OrderType Type;
}
