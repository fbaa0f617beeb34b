/*
 * Carries a crosshair position in chart coordinates plus the pair's display symbol, copied from
 * the CurrencyPair when the args are built.
 */
using System;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.Presentation.Controls.Chart.ChartSync;

public class CrosshairChangedEventArgs : EventArgs
{
    public double X { get; }
    public double Y { get; }
    public string CurrencyPair { get; }

    public CrosshairChangedEventArgs(CurrencyPair currencyPair, double x, double y)
    {
        CurrencyPair = currencyPair.DisplaySymbol;
        X = x;
        Y = y;
    }
}
