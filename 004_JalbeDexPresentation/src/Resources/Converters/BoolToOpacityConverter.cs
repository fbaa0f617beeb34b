using System.Globalization;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters;

public class BoolToOpacityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo language)
    {
        // The value must be a bool, because the cast throws otherwise; the result is a double, 1 or
        // 0.
        return (bool)value ? 1.0 : 0.0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
    {
        // Only exactly 1 maps back to true; any other int is false.
        return (int)value == 1;
    }
}
