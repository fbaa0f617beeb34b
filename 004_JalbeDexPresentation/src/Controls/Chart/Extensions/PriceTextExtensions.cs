using System.Globalization;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class PriceTextExtensions
{
    /// <summary>
    /// Price text of the chart's labels: with shortening on, the price is cut to the configured
    /// number of decimals, as the chart's status line shows it.
    /// </summary>
    public static string ToChartDisplayString(this double price, bool isShortenEnabled, int shortenFrom)
    {
        var shown = isShortenEnabled ? Math.Round(price, shortenFrom) : price;
        return shown.ToString(CultureInfo.InvariantCulture);
    }
}
