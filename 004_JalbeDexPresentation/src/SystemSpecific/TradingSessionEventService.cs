/*
 * Plays a sound when the UTC clock passes the open or close hour of the Asian, European and
 * American trading sessions, polling every 20 seconds and checking each session hour against the
 * interval since the previous poll.
 */
using System;
using System.Threading;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;

namespace JalbeDex.Presentation.SystemSpecific;

public sealed class TradingSessionEventService : IDisposable
{
    /// <summary>
    /// UTC hours paired with the sound to play, grouped by session rather than sorted by hour.
    /// </summary>
    private static readonly (int Hour, SoundType Sound)[] SessionEvents =
    [
        (0,  SoundType.AsianSessionOpen),
        (9,  SoundType.AsianSessionClose),
        (7,  SoundType.EuropeanSessionOpen),
        (16, SoundType.EuropeanSessionClose),
        (13, SoundType.AmericanSessionOpen),
        (22, SoundType.AmericanSessionClose)
    ];

    private readonly IHandlingNotificationManager _notificationManager;
    private readonly Timer _timer;
    private DateTime _lastTickUtc = DateTime.MinValue;

    public TradingSessionEventService(IHandlingNotificationManager notificationManager)
    {
        _notificationManager = notificationManager;
        _timer = new Timer(_ => OnTick(), null, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(20));
    }

    private void OnTick()
    {
        var nowUtc = DateTime.UtcNow;

        // The first tick only records a baseline, so no session sound fires at startup even if an
        // hour has just passed.
        if (_lastTickUtc == DateTime.MinValue)
        {
            _lastTickUtc = nowUtc;
            return;
        }

        var prevUtc = _lastTickUtc;
        _lastTickUtc = nowUtc;

        foreach (var (hour, sound) in SessionEvents)
        {
            if (CrossedHourBoundary(prevUtc, nowUtc, hour))
                _notificationManager.PlaySound(sound);
        }
    }

    // Returns true if a UTC hour boundary at 'hour':00:00 falls strictly after prevUtc
    // and at-or-before nowUtc. Handles day wrap by checking both today and yesterday candidates.
    private static bool CrossedHourBoundary(DateTime prevUtc, DateTime nowUtc, int hour)
    {
        // Worked example: prev 23:59:45, now 00:00:05. Hour 0 gives today 00:00, inside the
        // interval, so it fires; hour 22 gives today 22:00, after now, shifted to yesterday 22:00,
        // which is before prev, so it does not.
        var todayBoundary = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, hour, 0, 0, DateTimeKind.Utc);
        if (todayBoundary > nowUtc)
            todayBoundary = todayBoundary.AddDays(-1);

        return todayBoundary > prevUtc && todayBoundary <= nowUtc;
    }

    public void Dispose()
    {
        try { _timer.Dispose(); } catch { }
    }
}
