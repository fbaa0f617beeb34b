/*
 * Nine on/off flags for screener thresholds. Each flag pairs with the decimal of the same stem in
 * IScreenerMetricsConfigurable, for example NatrThresholdEnabled with NatrThreshold.
 */
namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

public interface IScreenerEnabledMetricsConfigurable
{
    bool NatrThresholdEnabled { get; }
    bool BtcCorrelationThresholdEnabled { get; }
    bool RelativeVolumeThresholdEnabled { get; }
    bool MinChangePercent1hEnabled { get; }
    bool MinChangePercent4hEnabled { get; }
    bool MinChangePercent24hEnabled { get; }
    bool VolatilityThresholdEnabled { get; }
    bool VolatilityExpandThresholdEnabled { get; }
    bool ImpulsePercentThresholdEnabled { get; }
}
