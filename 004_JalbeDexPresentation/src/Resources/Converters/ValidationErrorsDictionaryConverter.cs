/*
 * Looks up one validation message by property name, given as the converter parameter, in a
 * string-to-string dictionary; any mismatch or missing key yields an empty string, and converting
 * back leaves the source unchanged.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters;

public class ValidationErrorsDictionaryConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo language)
    {
        if (value is not Dictionary<string, string> dictionary || parameter is not string propertyName)
        {
            return string.Empty;
        }

        dictionary.TryGetValue(propertyName, out var message);

        return message ?? string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
    {
        return Binding.DoNothing;
    }
}
