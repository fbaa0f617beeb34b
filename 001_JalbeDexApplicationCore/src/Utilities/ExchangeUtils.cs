using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Shared exchange helpers: supported-exchange sets, precision and quantity rules.
/// </summary>
public static partial class ExchangeUtils
{
    /// <summary>
    /// Exchanges the screener has settings for. No narrower list exists, so every exchange is listed.
    /// </summary>
    public static IReadOnlyList<CommonExchangeType> JalbeDexScreenerSupportedExchanges { get; } = Enum.GetValues<CommonExchangeType>();

    /// <summary>
    /// Exchanges the watchlist server streams. No narrower list exists, so every exchange is listed.
    /// </summary>
    public static IReadOnlySet<CommonExchangeType> JalbeDexWatchlistSupportedExchanges { get; } =
        new HashSet<CommonExchangeType>(Enum.GetValues<CommonExchangeType>());

    /// <summary>
    /// TigerX servers in the order they are offered; the first is the default.
    /// </summary>
    public static IReadOnlyList<TigerXServer> TigerXServers { get; } = Enum.GetValues<TigerXServer>();

    /// <summary>
    /// Offset of the time zone from UTC at this moment, in milliseconds.
    /// </summary>
    public static long GetUtcOffsetMs(TimeZoneInfo timeZone) =>
        (long)timeZone.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds;

    /// <summary>
    /// Largest absolute quantity a position has reached, given the quantity just stored and the one
    /// before it. A closed position (zero) resets it, and a position that turns to the other side
    /// starts again from its new size.
    /// </summary>
    public static decimal GetNewMaximumQuantityForPosition(decimal maximumQuantity, decimal quantity, decimal previousQuantity)
    {
        if (quantity == 0)
        {
            return 0;
        }

        if (Math.Sign(previousQuantity) != Math.Sign(quantity))
        {
            return Math.Abs(quantity);
        }

        return Math.Max(maximumQuantity, Math.Abs(quantity));
    }

    /// <summary>
    /// Floors the value to a multiple of the step; a step of zero or less leaves it unchanged.
    /// </summary>
    public static decimal TryFloorToPrecision(this decimal value, decimal step) =>
        step <= 0 ? value : Math.Floor(value / step) * step;

    /// <summary>
    /// Floors the value to the given number of decimals; a negative count leaves it unchanged.
    /// </summary>
    public static decimal TryFloorToPrecision(this decimal value, int decimals) =>
        decimals < 0 ? value : Math.Round(value, decimals, MidpointRounding.ToNegativeInfinity);
}
