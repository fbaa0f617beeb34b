// Stand-in for Notification.Wpf's NotificationContent (package not served): what one toast shows.
using Notification.Wpf.Base;
using Notification.Wpf.Base.Options;

namespace Notification.Wpf;

public class NotificationContent
{
    public NotificationType Type { get; set; }
    public string? Title { get; set; }
    public string? Message { get; set; }
    public bool CloseOnClick { get; set; } = true;
    /// <summary>Data handed to drag and drop when the toast is dragged.</summary>
    public object? DragDropPayload { get; set; }
    public TextContentSettings? TitleTextSettings { get; set; }
    public TextContentSettings? MessageTextSettings { get; set; }
    /// <summary>Lines of message text shown before it is trimmed.</summary>
    public uint RowsCount { get; set; } = 2;
    public NotificationTextTrimType TrimType { get; set; }
}
