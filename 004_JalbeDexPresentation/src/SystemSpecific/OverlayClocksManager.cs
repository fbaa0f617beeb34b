/*
 * Creates, tracks and removes small clock windows over the main window, and saves their positions
 * in configuration. _clocks and config.Positions are matched by index: the i-th window owns the
 * i-th saved position. That is why creation appends to both, and removal and moves use the same
 * index. It also finds the currency pair under the center of each clock on screen, which the event
 * service reads on the UI thread.
 */
using System.Windows;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OverlayClocks;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.ViewModels.Main.Widgets;
using JalbeDex.Presentation.Windows;

namespace JalbeDex.Presentation.SystemSpecific;

public class OverlayClocksManager(
    AppConfiguration appConfiguration,
    InstrumentUnderPointService instrumentUnderPointService)
{
    /// <summary>
    /// Set by PrepareForShutdown, so windows closing during shutdown leave their saved positions in
    /// place for the next start.
    /// </summary>
    private bool _isShuttingDown;
    /// <summary>
    /// Makes restoring a one-time step, so repeated calls do not create duplicate windows.
    /// </summary>
    private bool _areSavedClocksRestored;
    private readonly List<(OverlayClockWindow Window, OverlayClockViewModel ViewModel)> _clocks = [];

    public void RestoreSavedClocks()
    {
        if (_areSavedClocksRestored)
            return;

        _areSavedClocksRestored = true;

        var config = appConfiguration.OverlayClocksConfiguration;

        // Positions with the same Left and Top collapse to the first one. Configuration is
        // rewritten and notified only when something was dropped.
        var normalizedPositions = config.Positions
            .GroupBy(p => (p.Left, p.Top))
            .Select(g => g.First())
            .ToList();

        if (normalizedPositions.Count != config.Positions.Count)
        {
            config.Positions = normalizedPositions;
            config.NotifyPositionsChanged();
        }

        foreach (var position in config.Positions)
        {
            // These positions are already in configuration, so nothing is appended.
            CreateClockAt(position.Left, position.Top, addToConfig: false);
        }
    }

    public void PrepareForShutdown()
    {
        _isShuttingDown = true;
    }

    public void AddClock()
    {
        var left = 100.0;
        var top = 100.0;

        var mainWindow = Application.Current.MainWindow;

        if (mainWindow is not null)
        {
            // The clock is placed 60 units left of the main window's horizontal center and 80
            // below its top. Without a main window it defaults to (100, 100).
            left = mainWindow.Left + mainWindow.ActualWidth / 2 - 60;
            top = mainWindow.Top + 80;
        }

        CreateClockAt(left, top, addToConfig: true);
    }

    private void CreateClockAt(double left, double top, bool addToConfig)
    {
        var config = appConfiguration.OverlayClocksConfiguration;
        var vm = new OverlayClockViewModel(appConfiguration.TimeConfiguration, config);

        OverlayClockWindow window = null!;

        var window2 = new OverlayClockWindow
        {
            DataContext = vm,
            Left = left,
            Top = top
        };

        window = window2;

        // Both callbacks capture this window, so removal and moves find its entry by reference.
        window.OnClosedAction = () => RemoveClock(window);
        window.OnPositionChangedAction = (newLeft, newTop) => UpdatePositionFor(window, newLeft, newTop);

        // Appended before the position is added, which keeps the list indexes and configuration
        // indexes aligned.
        _clocks.Add((window, vm));

        if (addToConfig)
        {
            config.Positions.Add(new OverlayClockPositionDTO
            {
                Left = left,
                Top = top
            });

            config.NotifyPositionsChanged();
        }

        if (Application.Current.MainWindow is MainWindow mainWindow)
        {
            // An owner is set only when the main window is a MainWindow.
            window.Owner = mainWindow;
        }

        window.Show();
    }

    private void RemoveClock(OverlayClockWindow window)
    {
        for (int i = 0; i < _clocks.Count; i++)
        {
            if (ReferenceEquals(_clocks[i].Window, window))
            {
                _clocks[i].ViewModel.DetachRendering();
                _clocks.RemoveAt(i);

                if (!_isShuttingDown)
                {
                    // Removes the same index from Positions, relying on the index pairing with
                    // _clocks.
                    appConfiguration.OverlayClocksConfiguration.Positions.RemoveAt(i);
                    appConfiguration.OverlayClocksConfiguration.NotifyPositionsChanged();
                }

                return;
            }
        }
    }

    private void UpdatePositionFor(OverlayClockWindow window, double left, double top)
    {
        for (int i = 0; i < _clocks.Count; i++)
        {
            if (ReferenceEquals(_clocks[i].Window, window))
            {
                var config = appConfiguration.OverlayClocksConfiguration;

                // Guards against a window whose index has no saved position.
                if (i < config.Positions.Count)
                {
                    config.Positions[i] = new OverlayClockPositionDTO
                    {
                        Left = left,
                        Top = top
                    };

                    config.NotifyPositionsChanged();
                }

                return;
            }
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers use it on the UI thread.
    /// </summary>
    public IReadOnlyList<(OverlayClockWindow Window, OverlayClockViewModel ViewModel)> GetClocks() => _clocks;

    public void UpdatePairsUnderClocks()
    {
        foreach (var (window, vm) in _clocks)
        {
            // PointToScreen needs a loaded window attached to a presentation source. Other windows
            // keep their previous label.
            if (window.IsLoaded && PresentationSource.FromVisual(window) != null)
            {
                var centerPoint = new Point(window.ActualWidth / 2, window.ActualHeight / 2);
                var screenPoint = window.PointToScreen(centerPoint);

                var pair = instrumentUnderPointService.GetCurrencyPairUnderScreenPoint(screenPoint.X, screenPoint.Y, allowFallbackToWorkspace: true);

                // The label is cleared when no pair lies under the clock.
                vm.PairDisplayText = pair?.DisplaySymbol ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Same lookup as UpdatePairsUnderClocks, but returns the pair. It returns null when the window
    /// is not loaded or not attached.
    /// </summary>
    public CurrencyPair? GetPairUnderClock(OverlayClockWindow window)
    {
        if (!window.IsLoaded)
            return null;

        if (PresentationSource.FromVisual(window) is null)
            return null;

        var centerPoint = new Point(window.ActualWidth / 2.0, window.ActualHeight / 2.0);
        var screenPoint = window.PointToScreen(centerPoint);

        return instrumentUnderPointService.GetCurrencyPairUnderScreenPoint(screenPoint.X, screenPoint.Y, allowFallbackToWorkspace: true);
    }
}
