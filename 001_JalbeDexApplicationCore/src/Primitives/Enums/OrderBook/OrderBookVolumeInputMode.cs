/*
 * Three volume input modes with pinned values 0, 1 and 2.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookVolumeInputMode
{
    PercentOfBase = 0,
    Dollar = 1,
    Lot = 2
}
