namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Represents a single market data point in OHLCV format (Open, High, Low, Close, Volume).
/// </summary>
public class Kline(
	decimal open,
	decimal high,
	decimal low,
	decimal close,
	DateTime start,
	TimeSpan span,
	decimal volume,
	decimal? quoteVolume = null)
{
	/// <summary>
	/// Immutable once built; QuoteVolume stays null when the caller leaves it out.
	/// </summary>
	public decimal Open { get; } = open;
	public decimal High { get; } = high;
	public decimal Low { get; } = low;
	public decimal Close { get; } = close;
	/// <summary>
	/// Start of the candle; the end is DateTime + TimeSpan, so a 10:00 start with a 15-minute span
	/// closes at 10:15.
	/// </summary>
	public DateTime DateTime { get; } = start;
	public TimeSpan TimeSpan { get; } = span;
	public decimal Volume { get; } = volume;
	public decimal? QuoteVolume { get; } = quoteVolume;
}
