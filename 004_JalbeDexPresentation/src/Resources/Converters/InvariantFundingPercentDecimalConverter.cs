using System.Globalization;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Funding rate percentages (e.g. Bybit: −0.0009) use <c>.</c> in equity/trade APIs.
/// Russian/German/French locales use <c>,</c> as decimal separator — standard <c>Decimal</c> / <c>Double</c> converters
/// often fail on round-trip and snap edits back to 0. This converter uses invariant parse and fixed display format.
/// </summary>
public sealed class InvariantFundingPercentDecimalConverter : IValueConverter
{
    // Enough digits for typical exchange tenths of percent, without scientific notation.
    private const string DisplayFormat = "0.######";

    /// <summary>
    /// Any non-decimal, null included, shows as an empty string. Up to six decimals are shown and
    /// trailing zeros dropped: -0.0009 gives "-0.0009", 0.12345678 rounds to "0.123457".
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not decimal d)
            return "";
        return d.ToString(DisplayFormat, CultureInfo.InvariantCulture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Whitespace-only input trims to empty and is stored as zero.
        var s = value?.ToString()?.Trim();
        if (string.IsNullOrEmpty(s))
            return 0m;

        // Commas become dots before the invariant parse, so "0,05" and "0.05" both give 0.05 in
        // every locale.
        if (decimal.TryParse(s.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
            return parsed;

        // Unparseable text is stored as zero, not rejected.
        return 0m;
    }
}
