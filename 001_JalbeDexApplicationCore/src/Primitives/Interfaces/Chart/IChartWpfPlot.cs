/*
 * Contract for a disposable chart plot of volumed candles. ChartInitialize loads a list, after
 * which single candles are appended or updated and lists are prepended; ProxyAxisLimitsChanged
 * reports axis changes.
 */
using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    public interface IChartWpfPlot : IDisposable
    {
        bool IsCrosshairDateVisible { get; set; }
        DateTime Earliest { get; }
        DateTime Latest { get; }

        void ChartInitialize(List<VolumedOHLC> ohlcs);
        void ChartAppendOrUpdate(VolumedOHLC ohlc);
        void ChartPrepend(List<VolumedOHLC> ohlcs);
        bool IsDataRequired();

        event EventHandler<EventArgs> ProxyAxisLimitsChanged;
    }
}
