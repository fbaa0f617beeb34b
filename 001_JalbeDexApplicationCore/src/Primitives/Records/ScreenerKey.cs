/*
 * Value-equal key pairing a currency pair with a single price level.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public record struct ScreenerKey(
        CurrencyPair CurrencyPair,
        decimal PriceLevel);
}
