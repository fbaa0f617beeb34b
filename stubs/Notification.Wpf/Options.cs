// Stand-in for Notification.Wpf's text options (package not served): how a toast's title and
// message text are drawn and trimmed.
using System.Windows;

namespace Notification.Wpf.Base
{
    public enum NotificationTextTrimType
    {
        NoTrim,
        Trim,
    }
}

namespace Notification.Wpf.Base.Options
{
    public class TextContentSettings
    {
        public double FontSize { get; set; } = 12;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
    }
}
