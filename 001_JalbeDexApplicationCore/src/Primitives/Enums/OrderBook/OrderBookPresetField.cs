/*
 * Twelve preset fields valued 0–11 in declaration order; inserting a member shifts every later
 * value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum OrderBookPresetField
{
    BaseValue,
    BaseValueMultiplier,
    FillLimit,
    LargeVolumeLimit,
    ExtraLargeVolumeLimit,
    ClusterFillLimit,
    VisibleTickVolume,
    FilteredTickVolume,
    ClusterNotableLimit,
    TickSumPeriod,
    ClusterTimeIntervalMinutes,
    UseDollarMode
}
