using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;

/// <summary>
/// Enabled is the user setting, while Visible and HasMessage hold the current display state.
/// </summary>
public interface ICursorNotificationManager
{
    bool IsNotificationEnabled { get; set; }
    bool IsNotificationVisible { get; set; }
    bool HasMessage { get; set; }
    string NotificationMessage { get; set; }
    void HandleNotificationVisibility();

    /// <summary>
    /// Shows a transient message next to the cursor for the given duration (default 2s).
    /// Does not write to notification history. Used for short update confirmations.
    /// </summary>
    void ShowTransientMessage(string message, TimeSpan? duration = null);
}
