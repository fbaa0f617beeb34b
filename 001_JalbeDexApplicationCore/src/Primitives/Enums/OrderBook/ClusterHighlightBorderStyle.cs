namespace JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

public enum ClusterHighlightBorderStyle
{
    /// <summary>
    /// Highlight the last tick of the cluster
    /// </summary>
    HighlightLatestTick,

    /// <summary>
    /// Highlight the tick of the cluster with the largest volume
    /// </summary>
    HighlightLargestVolume
}
