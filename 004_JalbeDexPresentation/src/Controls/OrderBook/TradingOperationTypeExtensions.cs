using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.Presentation.Controls.OrderBook;

/// <summary>
/// The side of an order written as a word for the order book's display texts.
/// </summary>
internal static class TradingOperationTypeExtensions
{
    public static string ToWord(this TradingOperationType operationType) => operationType.ToString();
}
