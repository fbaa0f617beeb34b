/*
 * Stores an optional decimal for each of the five trade quantity slots, all starting as null. Set
 * raises a change named after the slot and a change for IsEmpty, but only when the value really
 * differs, and ResetAll clears each slot through Set.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;

public sealed class OrderBookTradeQuantityDefaults : NotifyPropertyChangedBase
{
	private readonly Dictionary<TradingQuantityType, decimal?> values = [];

	public OrderBookTradeQuantityDefaults()
	{
		foreach (var type in OrderBookDefaultsFields.TradeQuantities)
			values[type] = null;
	}

	/// <summary>
	/// Indexing throws KeyNotFoundException for a type outside the five seeded slots, and Set does
	/// the same.
	/// </summary>
	public decimal? Get(TradingQuantityType type) => values[type];

	public void Set(TradingQuantityType type, decimal? value)
	{
		// Nullable decimal equality treats null as equal to null and 1.0 as equal to 1.00, so such
		// a write raises nothing.
		if (values[type] == value)
			return;

		values[type] = value;
		OnPropertyChanged(type.ToString());
		OnPropertyChanged(nameof(IsEmpty));
	}

	public bool IsEmpty => values.Values.All(value => !value.HasValue);

	public void ResetAll()
	{
		// ToList takes a snapshot of the keys before Set writes into the dictionary during the
		// loop.
		foreach (var key in values.Keys.ToList())
			Set(key, null);
	}
}
