/*
 * Two panel positions, and Top, at 0, is the type's default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookTradePanelPosition
{
    Top, Bottom
}
