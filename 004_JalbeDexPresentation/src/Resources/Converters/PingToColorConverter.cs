/*
 * Picks the success, warning or error brush for a ping value by fixed thresholds; unparsable input
 * is white.
 */
using System.Windows;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JalbeDex.Presentation.Resources.Converters
{
    public class PingToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A decimal string such as "120.5" fails int parsing and shows white.
            if (value == null || !int.TryParse(value.ToString(), out int ping))
            {
                return Brushes.White;
            }

            // Bounds are inclusive: 250 gives BrushSuccess, 251 and 500 BrushWarning, 501
            // BrushError; negative values count as success.
            string brushKey = ping switch
            {
                <= 250 => "BrushSuccess",
                <= 500 => "BrushWarning",
                _ => "BrushError"
            };

            return Application.Current.Resources[brushKey] as SolidColorBrush ?? Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
