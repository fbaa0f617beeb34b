/*
 * Immutable positional records carrying product metadata, candle values and order book levels; as
 * records they compare by value, so equal field sets are equal.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex
{
    public sealed record PhemexProductDescriptor(
        string Symbol,
        string DisplaySymbol,
        string Type,
        string BaseCurrency,
        string QuoteCurrency,
        string Status,
        decimal TickSize,
        decimal LotSize,
        decimal MinOrderQty,
        decimal MinOrderValue,
        decimal ContractMultiplier,
        int PriceScale,
        int RatioScale,
        int ValueScale,
        int QtyScale);

    /// <summary>
    /// Decimal fields keep exact decimal digits without binary floating-point rounding.
    /// </summary>
    public sealed record PhemexCandle(
        long TimestampUnixSec,
        decimal Open,
        decimal High,
        decimal Low,
        decimal Close,
        decimal Volume,
        decimal QuoteTurnover);

    /// <summary>
    /// Positional syntax deconstructs as (Price, Size) in this order.
    /// </summary>
    public sealed record PhemexOrderBookLevel(
        decimal Price,
        decimal Size);
}
