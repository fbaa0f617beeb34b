/*
 * Value record bundling a price level, quantity and order type for one order.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public record struct OrderParams(
        decimal PriceLevel,
        decimal Quantity,
        CommonOrderType CommonOrderType);
}
