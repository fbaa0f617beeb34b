using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using ScottPlot;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    /// <summary>
    /// Read-only access to candles and their axis limits for plotting.
    /// </summary>
    public interface IVolumedOHLCSource
    {
        IReadOnlyList<VolumedOHLC> GetOHLCs();

        /// <summary>
        /// Returns OHLC candles within the specified real-world time range [start, end] (inclusive),
        /// using candleStartTimeUtc comparison.
        /// </summary>
        IEnumerable<VolumedOHLC> GetRange(double start, double end);
        /// <summary>
        /// A span is only valid until the underlying storage next changes.
        /// </summary>
        System.ReadOnlySpan<VolumedOHLC> GetRangeSpan(double start, double end);

        CoordinateRange GetLimitsX();
        CoordinateRange GetLimitsY();
        /// <summary>
        /// Price limits of the candles within the xMin to xMax range only.
        /// </summary>
        CoordinateRange GetLimitsY(double xMin, double xMax);

        AxisLimits GetLimits();
    }
}
