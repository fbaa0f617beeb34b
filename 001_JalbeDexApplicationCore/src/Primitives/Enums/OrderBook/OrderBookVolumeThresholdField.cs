/*
 * Names each volume threshold setting of the order book, from the fill limit through the filtered
 * tick volume.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook
{
    public enum OrderBookVolumeThresholdField
    {
        FillLimit,
        LargeVolumeLimit,
        ExtraLargeVolumeLimit,
        ClusterFillLimit,
        ClusterVisibleLimit,
        VisibleTickVolume,
        FilteredTickVolume
    }
}
