/*
 * A notification-history entry that builds the text shown for a notification. DisplayText is
 * computed on every read from Message, Count, IsExpanded and IsDraggableAlert. Count and
 * IsExpanded also raise a change for DisplayText so bound views refresh. Message and
 * IsDraggableAlert are plain properties and raise no change when set.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Notifications;

public class NotificationHistoryItem : NotifyPropertyChangedBase
{
    public DateTime Timestamp
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public bool IsDraggableAlert { get; set; }
    public CurrencyPair CurrencyPair { get; set; }
    public string Title { get; set; }
    public NotificationType Type { get; set; }
    public string Message { get; set; }

    public int Count
    {
        get => field;
        // A new entry starts at 1, which adds no "(n)" suffix. Once it rises above 1, the suffix
        // is shown.
        set => SetProperty(ref field, value, () => OnPropertyChanged(nameof(DisplayText)));
    } = 1;

    public bool IsExpanded
    {
        get => field;
        set => SetProperty(ref field, value, () => OnPropertyChanged(nameof(DisplayText)));
    }

    /// <summary>
    /// Only messages longer than 50 characters can be expanded. A null or empty message is never
    /// expandable.
    /// </summary>
    public bool IsExpandable => !string.IsNullOrEmpty(Message) && Message.Length > 50;

    public string DisplayText
    {
        get
        {
            if (!IsExpanded)
            {
                // When collapsed, a 60-character message shows its first 50 characters followed by
                // "...". A message of 50 characters or fewer is shown whole.
                string baseText = IsExpandable ? string.Concat(Message.AsSpan(0, 50), "...") : Message;
                
                // Draggable alerts hide the count only while collapsed. For example, Count 3 on a
                // normal entry gives "text (3)".
                if (Count > 1 && !IsDraggableAlert)
                {
                    return $"{baseText} ({Count})";
                }
                
                return baseText;
            }

            // When expanded, the full message is shown, and the count suffix is added even for
            // draggable alerts.
            if (Count > 1)
            {
                return $"{Message} ({Count})";
            }
            return Message;
        }
    }
}
