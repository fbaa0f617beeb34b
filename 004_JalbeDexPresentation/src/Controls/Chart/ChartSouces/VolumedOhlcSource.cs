/*
 * Serves a list of volumed candles to the chart by time range and computes axis limits from it.
 * Range queries binary-search by DateTime through DateTimeComparer, so the list must be sorted by
 * DateTime ascending. GetRange and GetRangeSpan share GetRangeIndexAndCount, and GetLimitsY(xMin,
 * xMax) reads the span. The list is held by reference, so edits made by its owner show up in later
 * queries.
 */
using ScottPlot;

using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace JalbeDex.Presentation.Controls.Chart.ChartSouces
{
    public class VolumedOhlcSource : IVolumedOHLCSource
    {
        private readonly List<VolumedOHLC> _Prices;
        private readonly DateTimeComparer _Comparer = new();

        public VolumedOhlcSource(List<VolumedOHLC> prices)
        {
            _Prices = prices;
        }

        public IReadOnlyList<VolumedOHLC> GetOHLCs()
        {
            return _Prices;
        }

        /// <summary>
        /// As an iterator, it finds the indices only when enumeration starts and reads items from
        /// the list as it stands then.
        /// </summary>
        public IEnumerable<VolumedOHLC> GetRange(double start, double end)
        {
            var (startIndex, count) = GetRangeIndexAndCount(start, end);
            for (int i = 0; i < count; i++)
                yield return _Prices[startIndex + i];
        }

        public ReadOnlySpan<VolumedOHLC> GetRangeSpan(double start, double end)
        {
            (int startIndex, int count) = GetRangeIndexAndCount(start, end);
            // The span views the list's backing array directly, so it is valid only until the list
            // changes; adding items can move that array.
            var arr = CollectionsMarshal.AsSpan(_Prices);
            return arr.Slice(startIndex, count);
        }

        /// <summary>
        /// Example with candles at OA dates 1, 2, 3, 4: a = 1.5 gives ~1, so startIndex is 1; b =
        /// 3.5 gives ~3, so endIndex is 2 and count is 2. Exact matches are included at both ends.
        /// </summary>
        private (int startIndex, int count) GetRangeIndexAndCount(double a, double b)
        {
            // Find the candle whose DateTime.ToOADate() equals 'a' or the next one after it
            int startIndex = _Prices.BinarySearch(new VolumedOHLC(0, 0, 0, 0, DateTime.FromOADate(a),TimeSpan.Zero, 0), _Comparer);
            int endIndex = _Prices.BinarySearch(new VolumedOHLC(0, 0, 0, 0, DateTime.FromOADate(b), TimeSpan.Zero, 0), _Comparer);

            // If startIndex is negative, it means 'a' is not found. BinarySearch returns the bitwise complement of the index of the next element in that case.
            if (startIndex < 0)
            {
                startIndex = ~startIndex;
            }

            // If endIndex is negative, it means 'b' is not found. BinarySearch returns the bitwise complement of the index of the first element greater than 'b'.
            // We need the last element less than or equal to 'b', so we decrement.
            if (endIndex < 0)
            {
                endIndex = ~endIndex - 1;
            }

            // Empty results cover a range wholly after the last candle (startIndex equals Count),
            // wholly before the first (endIndex -1), or falling between two candles (start past
            // end).
            if (startIndex > endIndex || endIndex < 0 || startIndex >= _Prices.Count)
            {
                return (0, 0);
            }

            return (startIndex, endIndex - startIndex + 1);
        }

        public AxisLimits GetLimits()
        {
            if (_Prices.Count == 0)
                return AxisLimits.NoLimits;
            return new AxisLimits(GetLimitsX(),GetLimitsY());
        }

        /// <summary>
        /// Scans every candle instead of taking the first and last, so the X range holds even if
        /// order is not kept.
        /// </summary>
        public CoordinateRange GetLimitsX()
        {
            if (_Prices.Count == 0)
                return CoordinateRange.NoLimits;

            double min = _Prices[0].DateTime.ToOADate();
            double max = min;
            for (int i = 1; i < _Prices.Count; i++)
            {
                double oa = _Prices[i].DateTime.ToOADate();
                if (oa < min) min = oa;
                if (oa > max) max = oa;
            }
            return new CoordinateRange(min, max);
        }

        public CoordinateRange GetLimitsY()
        {
            if (_Prices.Count == 0)
                return CoordinateRange.NoLimits;

            // Open and Close count alongside High and Low, so a candle whose open or close lies
            // outside its low and high still fits; volume plays no part.
            double min = double.MaxValue;
            double max = double.MinValue;

            foreach (var candle in _Prices)
            {
                min = Math.Min(min, candle.Low);
                min = Math.Min(min, candle.Open);
                min = Math.Min(min, candle.Close);
                max = Math.Max(max, candle.High);
                max = Math.Max(max, candle.Open);
                max = Math.Max(max, candle.Close);
            }

            return new CoordinateRange(min, max);
        }

        public CoordinateRange GetLimitsY(double xMin, double xMax)
        {
            var span = GetRangeSpan(xMin, xMax);
            
            // An empty range reports NoLimits instead of returning the MaxValue and MinValue
            // seeds.
            if (span.IsEmpty)
                return CoordinateRange.NoLimits;

            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (var candle in span)
            {
                min = Math.Min(min, candle.Low);
                min = Math.Min(min, candle.Open);
                min = Math.Min(min, candle.Close);
                max = Math.Max(max, candle.High);
                max = Math.Max(max, candle.Open);
                max = Math.Max(max, candle.Close);
            }
            return new CoordinateRange(min, max);
        }
    }
    public class DateTimeComparer : IComparer<VolumedOHLC>
    {
        /// <summary>
        /// Orders by DateTime alone; candles at equal times compare equal whatever their prices.
        /// </summary>
        public int Compare(VolumedOHLC x, VolumedOHLC y)
            => x.DateTime.CompareTo(y.DateTime);
    }
}
