/*
 * Lists what an internal tab can contain, from Chart = 0 to Alert = 10; Placeholder9124 occupies
 * value 1.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum InternalTabContentType
    {
        Chart,
        Placeholder9124,
        OrderBook,
        Watchlist,
        Assets,
        Orders,
        Positions,
        TradeLog,
        Diary,
        Screener,
        Alert,
    }
}
