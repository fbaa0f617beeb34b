/*
 * Immutable positional record grouping quantity, unit, operation and stop-price settings for a
 * monitored object.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Analytics;

public record MonitoredObjectParams(
	decimal InitialQuantity,
	TradingUnitType UnitType,
	TradingOperationType OperationType,
	decimal OrderQuantity,
	decimal StopPrice);
