/*
 * Picks between Sum and Proportional volume aggregation; Sum, value 0, is the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum VolumeAggregationMode
    {
        Sum,
        Proportional
    }
}
