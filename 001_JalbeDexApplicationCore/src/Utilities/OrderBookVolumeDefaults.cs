/*
 * Supplies built-in default thresholds for each order book volume field in percent, dollar and lot
 * units, and any field not listed falls back to 100.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Default values for order book threshold metrics per value type.
/// </summary>
public static class OrderBookVolumeDefaults
{
    public static decimal GetPercent(OrderBookVolumeThresholdField field) =>
        field switch
        {
            OrderBookVolumeThresholdField.FillLimit => 100m,
            OrderBookVolumeThresholdField.LargeVolumeLimit => 100m,
            OrderBookVolumeThresholdField.ExtraLargeVolumeLimit => 200m,
            OrderBookVolumeThresholdField.ClusterFillLimit => 160m,
            OrderBookVolumeThresholdField.ClusterVisibleLimit => 0m,
            OrderBookVolumeThresholdField.VisibleTickVolume => 0.8m,
            OrderBookVolumeThresholdField.FilteredTickVolume => 0m,
            _ => 100m
        };

    /// <summary>
    /// The dollar default is the percent default applied to 1,000,000. ExtraLargeVolumeLimit gives
    /// 1,000,000 × 200 / 100 = 2,000,000, VisibleTickVolume gives 8,000, and fields at 0 give 0.
    /// </summary>
    public static decimal GetDollar(OrderBookVolumeThresholdField field) => (1_000_000m * GetPercent(field)) / 100m;

    /// <summary>
    /// Matches GetPercent except for VisibleTickVolume, which is 0 here rather than 0.8.
    /// </summary>
    public static decimal GetLot(OrderBookVolumeThresholdField field) =>
        field switch
        {
            OrderBookVolumeThresholdField.FillLimit => 100m,
            OrderBookVolumeThresholdField.LargeVolumeLimit => 100m,
            OrderBookVolumeThresholdField.ExtraLargeVolumeLimit => 200m,
            OrderBookVolumeThresholdField.ClusterFillLimit => 160m,
            OrderBookVolumeThresholdField.ClusterVisibleLimit => 0m,
            OrderBookVolumeThresholdField.VisibleTickVolume => 0m,
            OrderBookVolumeThresholdField.FilteredTickVolume => 0m,
            _ => 100m
        };
}
