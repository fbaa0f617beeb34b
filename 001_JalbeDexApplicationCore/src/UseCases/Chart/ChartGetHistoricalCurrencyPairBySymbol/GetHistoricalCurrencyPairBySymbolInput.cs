using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.UseCases.Chart.ChartGetHistoricalCurrencyPairBySymbol;

/// <summary>
/// Historical klines of a pair: the chart interval text (e.g. 1m, 1h), the end of the window (now when null) and the
/// number of klines.
/// </summary>
public sealed record GetHistoricalCurrencyPairBySymbolInput(CurrencyPair CurrencyPair, string Interval, DateTime? EndTimeUtc, int Limit);
