using System.Globalization;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Number formatter that shows double and decimal values as invariant text
/// without scientific notation and parses edits back with the invariant culture.
/// </summary>
public class SmartNumberFormatConverter : IValueConverter
{
    /// <summary>
    /// Twenty optional decimals avoid exponent notation for small values: 1E-07 shows as
    /// "0.0000001", and 2.50 shows as "2.5".
    /// </summary>
    private const string Format = "0.####################";

    /// <summary>
    /// Only double and decimal are formatted; other types fall back to their own ToString under the
    /// current culture, and null stays null.
    /// </summary>
    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        double numericValue64bit;
        decimal numericValueDecimal;

        if (value is double float64)
        {
            numericValue64bit = float64;
            return numericValue64bit.ToString(Format, CultureInfo.InvariantCulture);
        }
        else if (value is decimal floatDecimal)
        {
            numericValueDecimal = floatDecimal;
            return numericValueDecimal.ToString(Format, CultureInfo.InvariantCulture);
        }
        else
            return value?.ToString();
    }

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        // Always parses back to double, even for decimal sources. Commas become dots, so "1,5" and
        // "1.5" both give 1.5. Failed or null input leaves the source unchanged rather than writing
        // zero.
        if (!double.TryParse(value?.ToString()?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
            return Binding.DoNothing;
        return result;
    }
}
