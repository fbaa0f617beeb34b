/*
 * Holds the two fixed field lists that the order-book defaults classes loop over to create one
 * entry per field: every volume threshold value and five trade quantity slots.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook;

public static class OrderBookDefaultsFields
{
	/// <summary>
	/// Enum.GetValues returns each declared member in value order, so a new enum member becomes a
	/// new threshold wherever this array is walked.
	/// </summary>
	public static readonly OrderBookVolumeThresholdField[] VolumeThresholds = Enum.GetValues<OrderBookVolumeThresholdField>();

	public static readonly TradingQuantityType[] TradeQuantities =
	[
		TradingQuantityType.Quantity1,
		TradingQuantityType.Quantity2,
		TradingQuantityType.Quantity3,
		TradingQuantityType.Quantity4,
		TradingQuantityType.Quantity5,
	];
}
