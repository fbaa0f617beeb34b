/*
 * Holds one aggregated trade's time, price and quantity; all three must be set in an object
 * initializer.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public record struct AggTradeCandle
{
    public required DateTime TradeTime;
    public required decimal Price;
    public required decimal Qty;

    public AggTradeCandle()
    {
    }
}
