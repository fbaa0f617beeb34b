/*
 * Holds the mutable state of one time column in the tick cluster plot: its UTC start and end
 * times, the rows shown in it, bid and ask sums, the largest quantity and the ready-made text
 * labels. Nothing here computes these values. Other code fills in the public fields and
 * properties. The rows sit in a concurrent dictionary keyed by a double, so threads can add and
 * read them without taking a lock.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

public class TickClusterColumn( long utcTradeTime, long utcEndTradeTime, long timeZoneTradeTime )
{
	// General fields.
	public readonly ConcurrentDictionary<double, TickClusterRow> DisplayedRows = new();
	/// <summary>
	/// The long times from the constructor are kept as doubles here.
	/// </summary>
	public readonly double StartUtcTradeTime = utcTradeTime;
	public readonly double UtcEndTradeTime = utcEndTradeTime;
	public long FirstTickTime;
	public long LastTickTime;
	public bool HasValue;

	private double _yLastTick;
	private double _yFirstTick;
	/// <summary>
	/// The time-zone-adjusted milliseconds are formatted through UtcDateTime, so the text shows the
	/// shifted time without a second zone conversion.
	/// </summary>
	private string _dateText = DateTimeOffset.FromUnixTimeMilliseconds( timeZoneTradeTime ).UtcDateTime
		.ToString( TickClusterColumnStrings.DateTextFormat );
	/// <summary>
	/// The sum text starts out with the same placeholder string as the difference text.
	/// </summary>
	private string _sumOfAllValuesText = TickClusterColumnStrings.EmptyDifferenceColumn;
	private string _differenceColumn = TickClusterColumnStrings.EmptyDifferenceColumn;
	private decimal _sumOfBidValues;
	private decimal _sumOfAskValues;
	private decimal _maxQuantity;
	private OrderType _type;
	private TickClusterRow _lastTickRow;

	public double YLastTick
	{
		get => _yLastTick;
		set => _yLastTick = value;
	}

	public double YFirstTick
	{
		get => _yFirstTick;
		set => _yFirstTick = value;
	}

	public string DateText
	{
		get => _dateText;
		set => _dateText = value;
	}

	public string SumOfAllValuesText
	{
		get => _sumOfAllValuesText;
		set => _sumOfAllValuesText = value;
	}

	public string DifferenceOfValuesText
	{
		get => _differenceColumn;
		set => _differenceColumn = value;
	}

	public decimal SumOfBidValues
	{
		get => _sumOfBidValues;
		set => _sumOfBidValues = value;
	}

	public decimal SumOfAskValues
	{
		get => _sumOfAskValues;
		set => _sumOfAskValues = value;
	}

	public decimal MaxQuantity
	{
		get => _maxQuantity;
		set => _maxQuantity = value;
	}

	public OrderType Type
	{
		get => _type;
		set => _type = value;
	}

	public TickClusterRow LastTickRow
	{
		get => _lastTickRow;
		set => _lastTickRow = value;
	}
}
