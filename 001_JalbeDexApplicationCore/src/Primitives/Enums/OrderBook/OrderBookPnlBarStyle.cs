namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookPnlBarStyle
{
    /// <summary>
    /// PnL bar is displayed beside the price
    /// </summary>
    BesidePrice,

    /// <summary>
    /// PnL bar is displayed over the price
    /// </summary>
    OverPrice
}
