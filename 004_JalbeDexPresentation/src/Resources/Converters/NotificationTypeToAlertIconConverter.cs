/*
 * Resolves the alert icon for a notification type from the application resources; a missing
 * resource or non-NotificationType input gives null, so the target gets no icon rather than
 * keeping its old one.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters
{
    public class NotificationTypeToAlertIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NotificationType alertType)
            {
                // Every arm, the discard included, yields the same key, so all notification types
                // share one icon and unknown values never throw.
                var resourceKey = alertType switch
                {
                    NotificationType.Information => "SvgDgInformation",
                    NotificationType.Warning => "SvgDgInformation",
                    NotificationType.Error => "SvgDgInformation",
                    NotificationType.Success => "SvgDgInformation",
                    NotificationType.DcPosition => "SvgDgInformation",
                    NotificationType.DcTrigger => "SvgDgInformation",
                    NotificationType.DcNewsTrigger => "SvgDgInformation",
                    _ => "SvgDgInformation"
                };

                try
                {
                    // Unlike the link icon converter, a missing key here returns null, not
                    // Binding.DoNothing.
                    return Application.Current.FindResource(resourceKey);
                }
                catch (ResourceReferenceKeyNotFoundException)
                {
                    return null;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
