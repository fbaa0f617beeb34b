/*
 * Side of a trade operation: Buy, which is the zero value, or Sell.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade
{
    public enum TradingOperationType
    {
        Buy,
        Sell
    }
}
