/*
 * Record struct for one trade fill: whether it is closing, its price, quantity and fee.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public record struct TradeFill(bool IsClosing, decimal Price, decimal Quantity, decimal Fee);
