// Stand-in for Notification.Wpf's NotificationConstants (package not served): process-wide toast
// settings.
using Notification.Wpf.Base;
using Notification.Wpf.Base.Options;
using System.Windows;

namespace Notification.Wpf.Constants;

public static class NotificationConstants
{
    /// <summary>Toasts shown at once in the overlay window; older ones close to make room.</summary>
    public static int NotificationsOverlayWindowMaxCount { get; set; } = 5;

    public static TextContentSettings TitleSettings { get; set; } = new() { FontSize = 14, FontWeight = FontWeights.SemiBold };

    public static TextContentSettings MessageSettings { get; set; } = new() { FontSize = 12 };

    public static NotificationTextTrimType DefaulTextTrimType { get; set; } = NotificationTextTrimType.Trim;
}
