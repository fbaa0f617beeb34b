/*
 * Kinds of order book row, with None as the default zero value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum OrderType
    {
        None,
        Bid,
        Ask,
        ExtremeBid,
        ExtremeAsk
    }
}
