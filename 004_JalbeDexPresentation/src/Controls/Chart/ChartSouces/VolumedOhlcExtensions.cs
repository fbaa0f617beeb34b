/*
 * Adds a CustomCandlestickPlot to a ScottPlot plot by wrapping the given candle list in a
 * VolumedOhlcSource.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using ScottPlot;
using System.Collections.Generic;

namespace JalbeDex.Presentation.Controls.Chart.ChartSouces
{
    public static class VolumedOhlcExtensions
    {
        public static CustomCandlestickPlot CustomCandlestickPlot(this ScottPlot.PlottableAdder adder, List<VolumedOHLC> list, ChartPalette palette, CurrencyPair currencyPair)
        {
            CustomCandlestickPlot newPlot = new(new VolumedOhlcSource(list), palette, currencyPair);
            // The new plottable is returned so the caller can add indicators and set toggles on
            // it.
            adder.Plottable(newPlot);
            return newPlot;
        }
    }
}
