/*
 * Supplies an overlay clock with the same once-per-second time string as the status bar clock. It
 * adds an optional currency-pair caption and font settings read live from
 * OverlayClocksConfiguration. Configuration changes are forwarded as change notifications for the
 * matching properties here, and the time is recomputed from a stopwatch on each render frame.
 * DetachRendering removes both subscriptions; because CompositionTarget.Rendering is a static
 * event, the instance stays referenced and keeps updating until that method is called.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;
using JalbeDex.ApplicationCore.Configurations.OverlayClocks;
using JalbeDex.ApplicationCore.Configurations.TimeZone;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main.Widgets;

public class OverlayClockViewModel : ViewModelBase
{
    public string CurrentTime
    {
        get => GetProperty(ref _currentTime);
        private set => SetProperty(ref _currentTime, value);
    }

    public string PairDisplayText
    {
        get => GetProperty(ref _pairDisplayText);
        set
        {
            // Null is stored as an empty string, and IsPairVisible is raised too because it
            // depends on this text.
            SetProperty(ref _pairDisplayText, value ?? string.Empty);
            OnPropertyChanged(nameof(IsPairVisible));
        }
    }

    /// <summary>
    /// The caption is visible only when the configuration switch is on and the caption is not
    /// empty.
    /// </summary>
    public bool IsPairVisible => _overlayConfig.ShowPairUnderClock && !string.IsNullOrEmpty(_pairDisplayText);

    public string TimeFontFamily => _overlayConfig.TimeFontFamily;

    public double TimeFontSize => _overlayConfig.TimeFontSize;

    public string PairFontFamily => _overlayConfig.PairFontFamily;

    public double PairFontSize => _overlayConfig.PairFontSize;

    private readonly TimeConfiguration _timeConfiguration;
    private readonly OverlayClocksConfiguration _overlayConfig;
    private readonly Stopwatch _stopwatch = new();
    private readonly DateTime _startTime;

    private string _currentTime = string.Empty;
    private string _pairDisplayText = string.Empty;
    private int _lastSecond;

    public OverlayClockViewModel(
        TimeConfiguration timeConfiguration,
        OverlayClocksConfiguration overlayClocksConfiguration)
    {
        _timeConfiguration = timeConfiguration;
        // A null overlay configuration is rejected at once, since every font property and the
        // visibility check read from it.
        _overlayConfig = overlayClocksConfiguration ?? throw new ArgumentNullException(nameof(overlayClocksConfiguration));
        _startTime = DateTime.UtcNow;

        _stopwatch.Start();

        _overlayConfig.PropertyChanged += OverlayConfig_PropertyChanged;
        CompositionTarget.Rendering += OnRendering;

        UpdateTime(_startTime);
    }

    /// <summary>
    /// Each listed configuration property maps to one property here; any other name raises nothing.
    /// </summary>
    private void OverlayConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
        case nameof(OverlayClocksConfiguration.TimeFontFamily):
            OnPropertyChanged(nameof(TimeFontFamily));
            break;
        case nameof(OverlayClocksConfiguration.TimeFontSize):
            OnPropertyChanged(nameof(TimeFontSize));
            break;
        case nameof(OverlayClocksConfiguration.PairFontFamily):
            OnPropertyChanged(nameof(PairFontFamily));
            break;
        case nameof(OverlayClocksConfiguration.PairFontSize):
            OnPropertyChanged(nameof(PairFontSize));
            break;
        case nameof(OverlayClocksConfiguration.ShowPairUnderClock):
            OnPropertyChanged(nameof(IsPairVisible));
            break;
        }
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        var utcNow = _startTime + _stopwatch.Elapsed;

        // The string is rebuilt only when the seconds field changes, so it updates once per second
        // rather than on every frame.
        if (utcNow.Second == _lastSecond)
        {
            return;
        }

        _lastSecond = utcNow.Second;
        UpdateTime(utcNow);
    }

    private void UpdateTime(DateTime utcTime)
    {
        CurrentTime = utcTime
            .FromUtc(_timeConfiguration.TimeZone)
            .ToString("HH:mm:ss");
    }

    /// <summary>
    /// Call this when the overlay closes; nothing else in this class removes the two handlers.
    /// </summary>
    public void DetachRendering()
    {
        _overlayConfig.PropertyChanged -= OverlayConfig_PropertyChanged;
        CompositionTarget.Rendering -= OnRendering;
    }
}
