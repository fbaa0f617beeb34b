/*
 * Groups the settings for a chart: a currency pair, the interval as both a string and a TimeSpan,
 * and whether aggregated trades are used.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

public record struct ChartServiceParams
{
    public required CurrencyPair CurrencyPair;
    public required string Interval;
    public required TimeSpan IntervalTimeSpan;
    public required bool UseAggTrades;
}
