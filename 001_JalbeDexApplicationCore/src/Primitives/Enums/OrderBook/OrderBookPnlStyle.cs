namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookPnlStyle
{
    /// <summary>
    /// Line is 0 and so the default.
    /// </summary>
    Line,
    Panel
}
