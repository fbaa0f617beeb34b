/*
 * Maps a NotificationType to a shared brush from the application resources for WPF bindings;
 * converting back is not supported.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace JalbeDex.Presentation.Resources.Converters;

public class AlertTypeToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is NotificationType alertType)
        {
            // Several types share a key; a value outside the listed members throws instead of
            // picking a color.
            var brushKey = alertType switch
            {
                NotificationType.Information => "BrushWarning",
                NotificationType.Warning => "BrushWarning",
                NotificationType.Error => "BrushError",
                NotificationType.Success => "BrushSuccess",
                NotificationType.DcPosition => "BrushWarning",
                NotificationType.DcNewsTrigger => "BrushSuccess",
                NotificationType.DcTrigger => "BrushSuccess",
                _ => throw new UnreachableException($"Unhandled case: {alertType}")
            };

            // A key that is missing, or that holds something other than a SolidColorBrush, yields
            // white.
            return Application.Current.Resources[brushKey] as SolidColorBrush ?? Brushes.White;
        }

        // Null and any non-enum input draw transparent.
        return Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
