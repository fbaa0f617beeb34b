/*
 * Reports whether a bound value parses as a number of zero or more; null, empty and unparsable
 * input count as positive.
 */
using System.Globalization;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters;

public class IsValuePositiveConverter : IValueConverter
{
    private double _number;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || string.IsNullOrEmpty(value.ToString()))
        {
            return true;
        }

        if (double.TryParse(value.ToString(), NumberStyles.Any, culture, out var number))
        {
            _number = number;
            return _number >= 0;
        }

        return true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Ignores its input and returns the last number Convert parsed, or 0 before any.
        return _number;
    }
}
