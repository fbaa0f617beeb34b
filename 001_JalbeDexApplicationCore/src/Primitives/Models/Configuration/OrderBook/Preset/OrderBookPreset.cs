/*
 * Holds one order book preset's thresholds and display options. Each setter clamps its input
 * before storing it and raising a change notification. Fill and volume limits must stay positive,
 * while tick volumes, the tick period and the cluster visible limit may be zero. The cluster
 * interval is limited to values accepted by OrderBookPresetsUtilities.
 */
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;

public class OrderBookPreset : NotifyPropertyChangedBase
{
    /// <summary>
    /// These limits start at 1, and their setters map zero and negatives to 1.
    /// </summary>
    private decimal _fillLimit = 1;
    private decimal _largeVolumeLimit = 1;
    private decimal _extraLargeVolumeLimit = 1;

    /// <summary>
    /// These start at 0, and their setters keep zero while mapping negatives to 0.
    /// </summary>
    private decimal _visibleTickVolume = 0;
    private decimal _filteredTickVolume = 0;
    private int _tickSumPeriod = 0;

    private decimal _clusterFillLimit = 1;
    private decimal _clusterVisibleLimit = 0;
    private int _clusterTimeIntervalMinutes = 5;

    private decimal _baseValueMultiplierPercent;
    /// <summary>
    /// Starts as true, unlike the other flags, which use their type defaults.
    /// </summary>
    private bool _useDollarMode = true;

    public decimal FillLimit
    {
        get => _fillLimit;
        set => SetProperty(ref _fillLimit, value > 0 ? value : 1);
    }

    public decimal LargeVolumeLimit
    {
        get => _largeVolumeLimit;
        set => SetProperty(ref _largeVolumeLimit, value > 0 ? value : 1);
    }

    public decimal ExtraLargeVolumeLimit
    {
        get => _extraLargeVolumeLimit;
        set => SetProperty(ref _extraLargeVolumeLimit, value > 0 ? value : 1);
    }

    public decimal VisibleTickVolume
    {
        get => _visibleTickVolume;
        set => SetProperty(ref _visibleTickVolume, value >= 0 ? value : 0);
    }

    public decimal FilteredTickVolume
    {
        get => _filteredTickVolume;
        set => SetProperty(ref _filteredTickVolume, value >= 0 ? value : 0);
    }

    public int TickSumPeriod
    {
        get => _tickSumPeriod;
        set => SetProperty(ref _tickSumPeriod, value >= 0 ? value : 0);
    }

    public decimal ClusterFillLimit
    {
        get => _clusterFillLimit;
        set => SetProperty(ref _clusterFillLimit, value > 0 ? value : 1);
    }

    public decimal ClusterVisibleLimit
    {
        get => _clusterVisibleLimit;
        set => SetProperty(ref _clusterVisibleLimit, value >= 0 ? value : 0);
    }

    /// <summary>
    /// Defaults to 5. Inputs of 5 or more go through GetValidInterval, while anything below 5
    /// stores 1; assigning 3 gives 1, not 5.
    /// </summary>
    public int ClusterTimeIntervalMinutes
    {
        get => _clusterTimeIntervalMinutes;
        set => SetProperty(ref _clusterTimeIntervalMinutes, value >= 5
            ? OrderBookPresetsUtilities.GetValidInterval(value)
            : 1);
    }

    /// <summary>
    /// Stored as given, with no range check, so negative percentages are kept.
    /// </summary>
    public decimal BaseValueMultiplierPercent
    {
        get => _baseValueMultiplierPercent;
        set => SetProperty(ref _baseValueMultiplierPercent, value);
    }

    public bool UseDollarMode
    {
        get => _useDollarMode;
        set => SetProperty(ref _useDollarMode, value);
    }
}
