/*
 * Builds left-axis ticks at a fixed interval. It widens the visible range by one interval on each
 * side, steps through it, and passes each nonzero value through
 * ScreenerUtilities.AdjustDistanceCoordinates. Each value is then labelled, and only ticks whose
 * adjusted position still falls inside the range are kept.
 */
using JalbeDex.Presentation.Controls.Screener.Utilities;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerBase;

public class CustomAdjustedTickGenerator : ITickGenerator
{
    public double Interval { get; set; }

    public Func<double, string> LabelFormatter { get; set; }

    /// <remarks>
    /// Ticks are automatically generated when <see cref="Regenerate"/> is invoked.
    /// </remarks>
    public Tick[] Ticks { get; set; }


    /// <inheritdoc/>
    public int MaxTickCount { get; set; }

    public CustomAdjustedTickGenerator(double interval = 1)
    {
        Interval = interval;
        LabelFormatter = ScottPlot.TickGenerators.LabelFormatters.Numeric;
        Ticks = [];
        MaxTickCount = 10_000;
    }

    /// <inheritdoc/>
    public void Regenerate(
        CoordinateRange range,
        Edge edge,
        PixelLength size,
        Paint paint,
        LabelStyle labelStyle)
    {
        List<Tick> ticks = [];

        // Example with Interval 10 and range 23 to 57: low = 23 - 3 - 10 = 10, high = 57 - 7 + 10
        // = 60, values = 5. The C# remainder keeps the dividend's sign, so a minimum of -23 gives
        // -23 + 3 - 10 = -30.
        double low = range.Min - range.Min % Interval - Interval;
        double high = range.Max - range.Max % Interval + Interval;
        int values = (int)((high - low) / Interval);

        // Caps the loop so a wide range or a tiny interval cannot produce an unbounded tick list.
        values = Math.Min(values, MaxTickCount);
        // The loop stops one step short of the far end: descending from 60 gives 60, 50, 40, 30,
        // 20, and ascending from 10 gives 10 through 50; the final filter then drops values
        // outside the range.
        for (int i = 0; i < values; i++)
        {
            double value = range.IsInverted ? low + i * Interval : high - i * Interval;

            if (value != 0) value = ScreenerUtilities.AdjustDistanceCoordinates(value);

            string label = LabelFormatter(value);
            Tick tick = new Tick(value, label, true);
            ticks.Add(tick);
        }

        Ticks = ticks.Where(t => range.Contains(t.Position)).ToArray();
    }
}
