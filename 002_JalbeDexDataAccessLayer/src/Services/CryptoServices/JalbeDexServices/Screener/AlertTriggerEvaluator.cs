/*
 * Turns one screener notification into a map from trigger-type name to whether that metric crossed
 * its market's configured threshold. Each entry can be true only when its threshold is both
 * enabled and greater than zero. A zero or negative threshold therefore disables the check even
 * when its flag is set.
 */
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;

#nullable enable

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

public class AlertTriggerEvaluator
{
    /// <summary>
    /// Every key is added on every call, and disabled checks map to false. Keys are the
    /// TriggeredType names produced by string interpolation. BtcCorr, the change percents and
    /// ImpulsePercent are two-sided. For example, a BtcCorr of -0.85 with a threshold of 0.8
    /// triggers, because -0.85 &lt;= -0.8. A ChangePercent1h of -3 with a minimum of 2 triggers
    /// through Math.Abs. Natr, RelativeVolume, Volatility, VolatilityExpand and VolumeExpand
    /// trigger only on values at or above the threshold.
    /// </summary>
    public static Dictionary<string, bool> MapTriggeredAlerts(ScreenerSocketNotificationInternal alert, ScreenerMarketConfiguration configuration)
	{
		return new Dictionary<string, bool>
		{
			// Natr
			{ $"{TriggeredType.Natr}", configuration.NatrThresholdEnabled && configuration.NatrThreshold > 0 && alert.Natr >= configuration.NatrThreshold },
			// Correlation
			{ $"{TriggeredType.BtcCorr}", configuration.BtcCorrelationThresholdEnabled && configuration.BtcCorrelationThreshold > 0 && (alert.BtcCorr >= configuration.BtcCorrelationThreshold  ||  alert.BtcCorr <= -configuration.BtcCorrelationThreshold) },
			//Volume
			{ $"{TriggeredType.RelativeVolume}", configuration.RelativeVolumeThresholdEnabled && configuration.RelativeVolumeThreshold > 0 && alert.RelativeVolume >= configuration.RelativeVolumeThreshold },
			// Change 1h
			{ $"{TriggeredType.ChangePercent1h}", configuration.MinChangePercent1hEnabled && configuration.MinChangePercent1h > 0 && Math.Abs(alert.ChangePercent1h) >= configuration.MinChangePercent1h },
			// Change 4h
			{ $"{TriggeredType.ChangePercent4h}", configuration.MinChangePercent4hEnabled && configuration.MinChangePercent4h > 0 && Math.Abs(alert.ChangePercent4h) >= configuration.MinChangePercent4h },
			// Change 24h
			{ $"{TriggeredType.ChangePercent24h}", configuration.MinChangePercent24hEnabled && configuration.MinChangePercent24h > 0 && Math.Abs(alert.ChangePercent24h) >= configuration.MinChangePercent24h },
			// Volatility
			{ $"{TriggeredType.Volatility}", configuration.VolatilityThresholdEnabled && configuration.VolatilityThreshold > 0 && alert.Volatility >= configuration.VolatilityThreshold },
			// Volatility expand
			{ $"{TriggeredType.VolatilityExpand}", configuration.VolatilityExpandThresholdEnabled && configuration.VolatilityExpandThreshold > 0 && alert.VolatilityExpand >= configuration.VolatilityExpandThreshold },
			// Impulse
			{ $"{TriggeredType.ImpulsePercent}", configuration.ImpulsePercentThresholdEnabled && configuration.ImpulsePercentThreshold > 0 && Math.Abs(alert.ImpulsePercent) >= configuration.ImpulsePercentThreshold },
			// Volume expand
			{ $"{TriggeredType.VolumeExpand}", configuration.VolumeExpandThresholdEnabled && configuration.VolumeExpandThreshold > 0 && alert.VolumeExpand >= configuration.VolumeExpandThreshold }
		};
	} 
}
