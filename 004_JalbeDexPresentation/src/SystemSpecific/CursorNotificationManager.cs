/*
 * Drives a cursor notification whose visibility follows IsNotificationEnabled and HasMessage, plus
 * a timed transient message that overrides both. While a transient message is active, the setters
 * for HasMessage and NotificationMessage are ignored and HandleNotificationVisibility forces the
 * notification visible. A DispatcherTimer ends the transient message, clears the text and
 * recomputes visibility.
 */
using System.Windows.Threading;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.Presentation.SystemSpecific;

public class CursorNotificationManager : NotifyPropertyChangedBase, ICursorNotificationManager
{
    private string _notificationMessage = string.Empty;
    private static readonly TimeSpan DefaultTransientDuration = TimeSpan.FromSeconds(1.0);
    private DispatcherTimer? _transientTimer;
    private bool _isTransientActive;

    private bool _isNotificationEnabled;
    private bool _isNotificationVisible;
    private bool _hasMessage;

    /// <summary>
    /// Setting this recomputes visibility at once, so toggling it shows or hides a pending message.
    /// </summary>
    public bool IsNotificationEnabled
    {
        get => _isNotificationEnabled;
        set
        {
            _isNotificationEnabled = value;
            HandleNotificationVisibility();
        }
    }

    public bool IsNotificationVisible
    {
        get => _isNotificationVisible;
        set => SetProperty(ref _isNotificationVisible, value);
    }

    public bool HasMessage
    {
        get => _hasMessage;
        set
        {
            if (_isTransientActive)
            {
                return;
            }

            _hasMessage = value;
        }
    }

    public string NotificationMessage
    {
        get => _notificationMessage;
        set
        {
            if (_isTransientActive)
            {
                return;
            }

            SetProperty(ref _notificationMessage, value);
        }
    }

    public void HandleNotificationVisibility()
    {
        if (_isTransientActive)
        {
            IsNotificationVisible = true;
            return;
        }

        if (IsNotificationEnabled && HasMessage)
        {
            IsNotificationVisible = true;
        }
        else
        {
            IsNotificationVisible = false;
        }
    }

    /// <summary>
    /// Writes the fields directly, bypassing the guarded setters, then arms the shared timer.
    /// Calling again before the timer fires stops and restarts it, so the newest message gets the
    /// full duration, which is one second when none is given.
    /// </summary>
    public void ShowTransientMessage(string message, TimeSpan? duration = null)
    {
        _isTransientActive = false;
        _hasMessage = true;
        SetProperty(ref _notificationMessage, message, nameof(NotificationMessage));
        _isTransientActive = true;

        if (_transientTimer is null)
        {
            _transientTimer = new DispatcherTimer();
            _transientTimer.Tick += OnTransientTick;
        }
        else
        {
            _transientTimer.Stop();
        }

        _transientTimer.Interval = duration ?? DefaultTransientDuration;
        _transientTimer.Start();

        HandleNotificationVisibility();
    }

    /// <summary>
    /// Afterwards HasMessage is false, so the notification hides even when it is enabled. A message
    /// set before the transient one is not restored.
    /// </summary>
    private void OnTransientTick(object? sender, EventArgs e)
    {
        _transientTimer?.Stop();
        _isTransientActive = false;
        _hasMessage = false;
        SetProperty(ref _notificationMessage, string.Empty, nameof(NotificationMessage));
        HandleNotificationVisibility();
    }
}
