/*
 * Which plot an order book view draws, with None as the zero value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum PlotType
    {
        None,
        OrderBook,
        Tick,
        TickCluster
    }
}
