/*
 * An immutable value holding the input mode and the percent, dollar and lot values from
 * OrderBookVolumeSettingsResolver.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.ApplicationCore.Utilities
{
    public readonly record struct ResolvedVolumeThreshold(
        OrderBookVolumeInputMode InputMode,
        decimal Percent,
        decimal Dollar,
        decimal Lot);
}
