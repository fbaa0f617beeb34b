/*
 * Two ruler placements: RulerAbovePrice 0 and RulerAboveTicks 1.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookRulerStyle
{
    RulerAbovePrice, RulerAboveTicks
}
