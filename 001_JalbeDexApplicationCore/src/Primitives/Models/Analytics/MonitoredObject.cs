/*
 * Defines the state of a monitored order-book target and of a monitored position. Each pairs a
 * type with its condition-and-action record and a mutable triggered flag. The order-book variant
 * also carries a target price, optional parameters and optional identifiers.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;

namespace JalbeDex.ApplicationCore.Primitives.Models.Analytics;

public class OrderBookMonitoredObject
{
    public required MonitoredObjectType             Type                         { get; init; }
    public required decimal                         TargetPrice                  { get; init; }
    public          MonitoredObjectParams?          MonitoredObjectParams        { get; init; }
    public required OrderBookMonitoringActions      OrderBookMonitoringActions   { get; init; }
    /// <summary>
    /// Unlike most members this is settable, so the flag can change after construction while the
    /// type, price and actions stay fixed.
    /// </summary>
    public required bool                            IsTriggered                  { get; set; }
    public          OnDensityChangePlaceMarketOrderParams? OnDensityChangePlaceMarketOrderParams { get; init; }
    public          string?                         CerberusLevelId              { get; set; }
    public          string?                         CerberusId                   { get; set; }
}

public class PositionMonitoredObject
{
    public required MonitoredObjectType       Type                       { get; init; }
    public required PositionMonitoringActions PositionMonitoringActions  { get; init; }
    public required bool                      IsTriggered                { get; set; }
}
