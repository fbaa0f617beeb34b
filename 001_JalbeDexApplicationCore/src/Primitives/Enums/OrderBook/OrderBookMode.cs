/*
 * Three display modes: Default 0, TicksHidden 1, ClustersHidden 2.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookMode
{
    Default,
    TicksHidden,
    ClustersHidden
}
