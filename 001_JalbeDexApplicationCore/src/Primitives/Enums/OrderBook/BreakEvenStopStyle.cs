/*
 * Two break-even stop styles, explicitly pinned to 0 and 1.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum BreakEvenStopStyle
{
    BreakEvenPrice = 0,

    EntryWithOffset = 1
}
