/*
 * Immutable value holding one price level for a trade side, with its touch statistics, optional
 * thresholds and display fields.
 */
namespace JalbeDex.DataAccessLayer.SystemServices;

using System;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

public sealed record AutoLevelDescriptor(
    decimal Price,
    TradingOperationType Side,
    int Touches,
    double Score,
    DateTime FirstTouchUtc,
    DateTime LastTouchUtc,
    int ClosePasses,
    double SumVolume)
{
    public decimal? AzThreshold { get; init; }
    public decimal? DzThreshold { get; init; }
    /// <summary>
    /// Starts as an empty string rather than null, unlike Color.
    /// </summary>
    public string Route { get; init; } = string.Empty;
    public string? Color { get; init; }
}
