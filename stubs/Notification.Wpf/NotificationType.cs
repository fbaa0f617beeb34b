// Stand-in for Notification.Wpf's NotificationType (package not served): the kinds of toast,
// including Alert and Speach that 004 shows.
namespace Notification.Wpf;

public enum NotificationType
{
    Information,
    Success,
    Warning,
    Error,
    Alert,
    Speach,
}
