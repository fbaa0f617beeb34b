using System.Globalization;
using System.Text;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;

public static partial class PlotUtilities
{
    /// <summary>
    /// Price text in the spreadsheets: up to eight decimals, no trailing zeros.
    /// </summary>
    public const string CurrencyValueFormat = "0.########";

    /// <summary>
    /// Appends the quantity rounded to <paramref name="fraction"/> decimals; with thousands reduced,
    /// values from a thousand up are divided down and marked K, M or B.
    /// </summary>
    private static void AppendQuantityText(decimal quantity, bool isThousandsReduced, StringBuilder sb, int fraction)
    {
        var suffix = string.Empty;
        if (isThousandsReduced)
        {
            var absolute = Math.Abs(quantity);
            if (absolute >= 1_000_000_000m)
            {
                quantity /= 1_000_000_000m;
                suffix = "B";
            }
            else if (absolute >= 1_000_000m)
            {
                quantity /= 1_000_000m;
                suffix = "M";
            }
            else if (absolute >= 1_000m)
            {
                quantity /= 1_000m;
                suffix = "K";
            }
        }

        var format = fraction > 0 ? "0." + new string('#', fraction) : "0";
        sb.Append(Math.Round(quantity, Math.Max(0, fraction), MidpointRounding.AwayFromZero).ToString(format, CultureInfo.InvariantCulture));
        sb.Append(suffix);
    }
}
