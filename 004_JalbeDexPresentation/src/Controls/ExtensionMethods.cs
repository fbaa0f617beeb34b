using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using System.Globalization;

namespace JalbeDex.Presentation.Controls;

/// <summary>
/// Text helpers the chart indicators import statically.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// A price as the spreadsheets show it: up to eight decimals, no trailing zeros.
    /// </summary>
    public static string FormatPrice(double price) => price.ToString(PlotUtilities.CurrencyValueFormat, CultureInfo.InvariantCulture);
}
