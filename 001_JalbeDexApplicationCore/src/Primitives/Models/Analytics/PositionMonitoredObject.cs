/*
 * Declares the delegate pair used by position monitoring and the quantity, unit and operation
 * parameters that an order-book monitored object can carry.
 */
using System;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Analytics;

/// <summary>
/// Condition maps a currency pair and a position collection to one Position, the same type that
/// ActionAsync takes along with the pair and the orders.
/// </summary>
public record PositionMonitoringActions(
    Func<CurrencyPair, TradingCollection<Position>, Position>                  Condition,
    Func<CurrencyPair, Position, TradingCollection<Order>, Task> ActionAsync);

public record OnDensityChangePlaceMarketOrderParams(decimal InitialQuantity,
                                                    TradingUnitType    UnitType,
                                                    TradingOperationType OperationType,
                                                    decimal            OrderQuantity);
