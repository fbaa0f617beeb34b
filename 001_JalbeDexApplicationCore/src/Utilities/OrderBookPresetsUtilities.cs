using System;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Utility methods for order book settings values.
/// </summary>
public static class OrderBookPresetsUtilities
{
    /// <summary>
    /// Values at or above 480 are capped at 480, and all others are truncated to a multiple of 5,
    /// for example 237 becomes 235.
    /// </summary>
    public static int GetValidInterval(int value) => value >= 480 ? 480 : value / 5 * 5;

    /// <summary>
    /// Clamps the klines limit to a valid range.
    /// </summary>
    public static int GetValidKlinesLimit(int value) => value < 10 ? 10 : value <= 500 ? value : 500;

    /// <summary>
    /// Clamps the volume tick history window to a valid range.
    /// 0 disables replay; 24 is the maximum (past ticks only, not the current tick).
    /// </summary>
    public static int GetValidTickHistoryLimit(int value) => value < 0 ? 0 : value <= 24 ? value : 24;

    /// <summary>
    /// Rounds an unlimited-input threshold percent to two decimals, mapping values at or below zero to <see langword="0"/>.
    /// </summary>
    /// <param name="value">Raw percent from user input.</param>
    /// <returns>Valid percent value.</returns>
    public static decimal ValidateUnlimitedZeroPercent(decimal value) => value <= decimal.Zero ? decimal.Zero : Math.Round(value, 2);

    /// <summary>
    /// Rounds an unlimited-input threshold percent to two decimals with a minimum of <c>0.01</c>.
    /// </summary>
    /// <param name="value">Raw percent from user input.</param>
    /// <returns>Valid percent value.</returns>
    public static decimal ValidateUnlimitedPercent(this decimal value) => value < 0.01m ? 0.01m : Math.Round(value, 2);

    /// <summary>
    /// Clamps a limited-input threshold percent to <c>0..99.99</c> and rounds to two decimals.
    /// </summary>
    public static decimal ValidateLimitedZeroPercent(decimal value)
    {
        if (value < decimal.Zero)
        {
            return decimal.Zero;
        }

        if (value > 99.99m)
        {
            return 99.99m;
        }

        return Math.Round(value, 2);
    }

    /// <summary>
    /// Clamps a limited-input threshold percent to <c>-99.99..99.99</c> and rounds to two decimals.
    /// </summary>
    public static decimal ValidateLimitedPercent(decimal value)
    {
        if (value < -99.99m)
        {
            return -99.99m;
        }

        if (value > 99.99m)
        {
            return 99.99m;
        }

        return Math.Round(value, 2);
    }
}
