/*
 * Nine read-only decimal screener thresholds. Each one has a same-stem Enabled flag in
 * IScreenerEnabledMetricsConfigurable.
 */
namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

public interface IScreenerMetricsConfigurable
{
    decimal NatrThreshold { get; }
    decimal BtcCorrelationThreshold { get; }
    decimal RelativeVolumeThreshold { get; }
    decimal MinChangePercent1h { get; }
    decimal MinChangePercent4h { get; }
    decimal MinChangePercent24h { get; }
    decimal VolatilityThreshold { get; }
    decimal VolatilityExpandThreshold { get; }
    decimal ImpulsePercentThreshold { get; }
}
