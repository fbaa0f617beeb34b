/*
 * Keeps an HH:mm:ss string of the current time in the configured time zone. The time is the UTC
 * start time plus a Stopwatch's elapsed time; it is checked on every WPF render frame but only
 * republished when the seconds field changes.
 */
using System.Diagnostics;
using System.Windows.Media;
using JalbeDex.ApplicationCore.Configurations.TimeZone;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main.Widgets;

public class ClockViewModel : ViewModelBase
{
    public string CurrentTime
    {
        get => GetProperty(ref _currentTime);
        private set => SetProperty(ref _currentTime, value);
    }

    private readonly TimeConfiguration _timeConfiguration;
    private readonly Stopwatch _stopwatch = new();
    private readonly DateTime _startTime;
    private string _currentTime = string.Empty;
    
    private int _lastSecond;

    public ClockViewModel(TimeConfiguration timeConfiguration)
    {
        _timeConfiguration = timeConfiguration;
        _startTime = DateTime.UtcNow;

        _stopwatch.Start();

        CompositionTarget.Rendering += (_, _) =>
        {
            // The time is derived from the stopwatch, so later changes to the system clock do not
            // move it.
            var utcNow = _startTime + _stopwatch.Elapsed;

            // Only the seconds component is compared: 12:00:05.2 and 12:00:05.9 both give 5, so
            // the second frame returns early.
            if (utcNow.Second == _lastSecond)
            {
                return;
            }

            _lastSecond = utcNow.Second;

            UpdateTime(utcNow);
        };

        // The first value is published immediately instead of waiting for the next frame.
        UpdateTime(_startTime);
    }

    private void UpdateTime(DateTime utcTime)
    {
        CurrentTime = utcTime
            .FromUtc(_timeConfiguration.TimeZone)
            .ToString("HH:mm:ss");
    }
}
