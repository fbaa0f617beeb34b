/*
 * Market kind, either spot or futures, with Spot as the zero value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade;

public enum MarketType
{
    Spot,
    Futures
}
