/*
 * Per-price state of one cluster column: the y coordinate and price are fixed when the row is
 * created, while quantities, side, delta size, label and flags are set afterwards and read by the
 * renderer to size, colour and label the row.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

public class TickClusterRow
{
    public readonly double YCoordinate;
    
    public OrderType Type { get; set; }
    
    public decimal Quantity { get; set; }
    
    public decimal DeltaAbs { get; set; }
    
    public decimal Price { get; }
    
    public string Text { get; set; } = string.Empty;
    
    public decimal BidQuantity { get; set; }
    
    public decimal AskQuantity { get; set; }
    
    /// <summary>
    /// The renderer prints the row's text only when this is true.
    /// </summary>
    public bool HasValue { get; set; }
    
    public bool MustHaveValue;
    
    public decimal FillPercentage { get; set; }

    public TickClusterRow(double yCoordinate, decimal price)
    {
        YCoordinate = yCoordinate;
        Price = price;
    }
}
