/*
 * Double-based OHLCV candle for charting, built either from a decimal Kline or from raw values.
 * Decimal-to-double casts can lose precision. Candles compare by start time only.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Represents a single market data point in OHLCV format (Open, High, Low, Close, Volume), specifically for chart visualization.
/// </summary>
public struct VolumedOHLC
: IComparable<VolumedOHLC>
{
	public readonly double Open { get; }
	public readonly double High { get; }
	public readonly double Low { get; }
	public readonly double Close { get; }
	public readonly DateTime DateTime { get; }
	/// <summary>
	/// Computed from DateTime in both constructors; init lets an object initializer override it, so
	/// it can then disagree with DateTime.
	/// </summary>
	public double OADate { readonly get; init; }
	public readonly TimeSpan TimeSpan { get; }
	public readonly double Volume { get; }

	public VolumedOHLC(Kline kline)
	{
		Open = (double)kline.Open;
		High = (double)kline.High;
		Low = (double)kline.Low;
		Close = (double)kline.Close;
		DateTime = kline.DateTime;
		OADate = kline.DateTime.ToOADate();
		TimeSpan = kline.TimeSpan;
		Volume = (double)kline.Volume;
	}

	public VolumedOHLC(double open, double high, double low, double close, DateTime start, TimeSpan span, double volume)
	{
		Open = open;
		High = high;
		Low = low;
		Close = close;
		DateTime = start;
		OADate = start.ToOADate();
		TimeSpan = span;
		Volume = volume;
	}

	/// <summary>
	/// Only DateTime is compared, so sorting orders candles chronologically, and two candles with
	/// the same start compare as 0 whatever their prices.
	/// </summary>
	public int CompareTo(VolumedOHLC other)
	{
		return DateTime.CompareTo(other.DateTime);
	}
}
