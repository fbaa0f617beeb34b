/*
 * Keeps drawn chart figures and per-chart indicator lists in memory, loads both from application
 * settings when constructed, and writes them back after a debounce. Drawings are keyed by
 * AggregatedCurrencyPairKey. Indicator lists are keyed by a string and built on first request.
 * Edits take the _sync lock, then schedule a debounced save and raise the static
 * OnPlottablesUpdated event. Each save copies a dictionary under the lock, serializes it on the
 * thread pool, and writes the settings under a semaphore that both save paths share.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Utilities.JsonConverters;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using JalbeDex.Presentation.Properties;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender;

public class DrawnFiguresSingleton
{
    /// <summary>
    /// Figures for each pair key. Entries added through UpdateOrAddSinglePlottable are JSON clones
    /// rather than the caller's objects. Removing the last figure for a key also removes the key.
    /// </summary>
    private readonly Dictionary<AggregatedCurrencyPairKey, List<AbstractDrawingPlottable>>
        _savedPlottables;

    /// <summary>
    /// Entries are added by GetIndicators and never removed, so each key keeps one list instance
    /// for the life of the object.
    /// </summary>
    private readonly Dictionary<string, List<AbstractIndicator>> _indicators = new();
    /// <summary>
    /// Guards both dictionaries, and is held while the save methods take their snapshots.
    /// </summary>
    private readonly object _sync = new();

    /// <summary>
    /// The same options are used to load, save and clone. The registered converters let the pair
    /// key act as a dictionary key and let the abstract plottable and indicator types round-trip.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
        IgnoreReadOnlyFields = true,
        IgnoreReadOnlyProperties = true,
        Converters =
        {
            new AggregatedCurrencyPairKeyConverter(),
            new AbstractDrawingPlottableConverter(),
            new AbstractIndicatorConverter()
        }
    };

    private readonly BinanceBTCUSDTCorrelationService _correlationService;
    private readonly IHeatmapServiceFactory _heatmapFactory;
    private readonly IFundingService _fundingService;
    private readonly IOpenInterestService? _openInterestService;
    private readonly AppConfiguration _localConfigurationModel;
    private readonly DrawingDataService _drawingDataService;
    private readonly AutoLevelsService _autoLevelsService;
    private readonly IPaywall _paywall;

    /// <summary>
    /// Re-entrancy flag used only by NotifyPlottablesUpdated.
    /// </summary>
    private bool _isSupressed;
    /// <summary>
    /// Token for the pending drawing save. Each new request cancels the previous one, so only the
    /// last edit in a burst is written.
    /// </summary>
    private CancellationTokenSource _drawingCts;
    private CancellationTokenSource _indicatorCts;

    /// <summary>
    /// Example: edits at 0, 100 and 250 ms give one save, at about 450 ms.
    /// </summary>
    private const int _drawingDebounceMs = 200;
    private const int _indicatorDebounceMs = 400;
    /// <summary>
    /// Static, so every instance and both save paths write and save the settings one at a time.
    /// </summary>
    private static readonly SemaphoreSlim _saveSemaphore = new(1, 1);

    public static event Action<AggregatedCurrencyPairKey>? OnPlottablesUpdated;

    private static void RaiseOnPlottablesUpdated(AggregatedCurrencyPairKey aggregatedCurrencyPairKey) =>
        OnPlottablesUpdated?.Invoke(aggregatedCurrencyPairKey);

    public DrawnFiguresSingleton(BinanceBTCUSDTCorrelationService correlationService,
        AppConfiguration localConfigurationModel, IHeatmapServiceFactory heatmapFactory,
        DrawingDataService drawingDataService, AutoLevelsService autoLevelsService, IPaywall paywall,
        IFundingService fundingService, IOpenInterestService? openInterestService = null)
    {
        _correlationService = correlationService;
        _localConfigurationModel = localConfigurationModel;
        _heatmapFactory = heatmapFactory;
        _fundingService = fundingService;
        _openInterestService = openInterestService;
        _drawingDataService = drawingDataService;
        _autoLevelsService = autoLevelsService;
        _paywall = paywall;

        // The stored text is compared with the FileNames.DefaultSettings value, which marks
        // settings that were never written.
        if (Settings.Default.DrawnFigures != FileNames.DefaultSettings)
            try
            {
                // A null result, a JSON error or any other exception all leave an empty
                // dictionary, so a bad setting never stops construction.
                _savedPlottables = JsonSerializer.Deserialize<Dictionary<AggregatedCurrencyPairKey,
                    List<AbstractDrawingPlottable>>>(Settings.Default.DrawnFigures, _jsonOptions) ?? new();
            }
            catch (JsonException)
            {
                _savedPlottables = new();
            }
            catch (Exception)
            {
                _savedPlottables = new();
            }
        else
            _savedPlottables = new();

        // Read as GenericIndicator only to get each saved Type and IsSelected.
        Dictionary<string, List<GenericIndicator>> indicators;
        if (Settings.Default.SavedIndicators != FileNames.DefaultSettings)
            try
            {
                indicators = JsonSerializer.Deserialize<Dictionary<string, List<GenericIndicator>>>(
                    Settings.Default.SavedIndicators, _jsonOptions) ?? new();
            }
            catch (JsonException)
            {
                indicators = new();
            }
            catch (Exception)
            {
                indicators = new();
            }
        else
            indicators = new();

        foreach (var item in indicators)
        {
            // Ends true if any saved indicator in the group is selected. Groups with none selected
            // are skipped, so no list is created for them.
            var hasSelected = false;
            foreach (var indicator in item.Value)
            {
                hasSelected = indicator.IsSelected;
                if (hasSelected) break;
            }

            if (!hasSelected) continue;
            // Builds the default indicator list for this key, or reuses one already built, so the
            // saved selection lands on the live objects.
            var activeIndicators = GetIndicators(item.Key);
            foreach (var indicator in item.Value)
            {
                // A saved Type that matches no default indicator is ignored.
                var defIndicator = activeIndicators.FirstOrDefault(x => x.Type == indicator.Type);
                if (defIndicator is not null) defIndicator.IsSelected = indicator.IsSelected;
            }
        }
    }

    public List<AbstractIndicator> GetIndicators(string guid)
    {
        lock (_sync)
        {
            // Only the first call for a key creates the nine default indicators. Later calls
            // return that same mutable list.
            if (!_indicators.TryGetValue(guid, out var list))
            {
                list =
                [
                    new Heatmap(_localConfigurationModel, _heatmapFactory, _paywall), new AutoLevels(_localConfigurationModel, _autoLevelsService),
                    new AutoTrends(_localConfigurationModel),
                    new HorizontalVolume(_localConfigurationModel),
                    new NatrIndicator(_correlationService, _localConfigurationModel, _fundingService),
                    new RsiIndicator(_localConfigurationModel), new StochasticIndicator(_localConfigurationModel),
                    new OpenInterestIndicator(_openInterestService, _localConfigurationModel),
                    new OpenInterestHistogramIndicator(_openInterestService, _localConfigurationModel)
                ];

                // Subscribes to each indicator, so any property change on one schedules an
                // indicator save.
                foreach (var indicator in list)
                    indicator.PropertyChanged += OnIndicatorPropertyChanged;

                _indicators.Add(guid, list);
            }

            return list;
        }
    }


    private void OnIndicatorPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        DebouncedSaveIndicators();
    }


    /// <summary>
    /// Cancels any pending drawing save and starts a new delayed one. If another call arrives
    /// within the delay, Task.Delay throws OperationCanceledException and this save is dropped. All
    /// exceptions are swallowed, so a failed save is silent.
    /// </summary>
    private void DebouncedSave()
    {
        _drawingCts?.Cancel();
        _drawingCts = new CancellationTokenSource();
        var ct = _drawingCts.Token;

        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(_drawingDebounceMs, ct);
                await SaveAsync(ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }, ct);
    }

    /// <summary>
    /// Same pattern as DebouncedSave, but with its own token and a longer delay, so indicator saves
    /// and drawing saves do not cancel each other.
    /// </summary>
    private void DebouncedSaveIndicators()
    {
        _indicatorCts?.Cancel();
        _indicatorCts = new CancellationTokenSource();
        var ct = _indicatorCts.Token;

        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(_indicatorDebounceMs, ct);
                await SaveAsyncIndicators(ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }, ct);
    }

    /// <summary>
    /// Serializes off the calling thread. Cancellation can still stop the save while it waits for
    /// the semaphore, but not after Settings.Save has started.
    /// </summary>
    private async Task SaveAsync(CancellationToken cancellationToken = default)
    {
        var json = await Task.Run(SerializeCurrent, cancellationToken);

        await _saveSemaphore.WaitAsync(cancellationToken);

        try
        {
            Settings.Default.DrawnFigures = json;
            Settings.Default.Save();
        }
        finally
        {
            _saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Writes SavedIndicators under the same semaphore, so the two Settings.Save calls never
    /// overlap.
    /// </summary>
    private async Task SaveAsyncIndicators(CancellationToken cancellationToken = default)
    {
        var json = await Task.Run(SerializeCurrentIndicators, cancellationToken);

        await _saveSemaphore.WaitAsync(cancellationToken);

        try
        {
            Settings.Default.SavedIndicators = json;
            Settings.Default.Save();
        }
        finally
        {
            _saveSemaphore.Release();
        }
    }


    /// <summary>
    /// Returns without saving or notifying when the key or the id is not found.
    /// </summary>
    public void RemoveDrawnPlottable(AggregatedCurrencyPairKey aggregatedCurrencyPairKey, Guid plottableId)
    {
        lock (_sync)
        {
            if (!_savedPlottables.TryGetValue(aggregatedCurrencyPairKey, out var list)) return;

            var item = list.FirstOrDefault(x => x.Id == plottableId);
            if (item == null) return;

            list.Remove(item);

            if (!list.Any())
                _savedPlottables.Remove(aggregatedCurrencyPairKey);
        }

        // Saving and notifying happen after the lock is released, so event handlers can call back
        // into this class without deadlocking.
        DebouncedSave();
        NotifyPlottablesUpdated(aggregatedCurrencyPairKey);
    }

    public void UpdateOrAddSinglePlottable(AggregatedCurrencyPairKey aggregatedCurrencyPairKey,
        AbstractDrawingPlottable plottable)
    {
        // Cloning happens before the lock. Later changes to the caller's object do not reach the
        // stored copy until this method is called again.
        var cloned = CloneViaJson(plottable);

        lock (_sync)
        {
            if (!_savedPlottables.TryGetValue(aggregatedCurrencyPairKey, out var list))
            {
                _savedPlottables[aggregatedCurrencyPairKey] = new() { cloned };
            }
            else
            {
                var existing = list.FirstOrDefault(x => x.Id == plottable.Id);
                if (existing != null)
                {
                    // Replaces the figure at the same index, so its order in the list is kept.
                    var index = list.IndexOf(existing);

                    list[index] = cloned;
                }
                else
                {
                    list.Add(cloned);
                }
            }
        }

        DebouncedSave();
        NotifyPlottablesUpdated(aggregatedCurrencyPairKey);
    }

    /// <summary>
    /// A serialize-then-deserialize round trip through the registered converters yields a new
    /// object of the source's concrete type.
    /// </summary>
    private AbstractDrawingPlottable CloneViaJson(AbstractDrawingPlottable source)
    {
        var json = JsonSerializer.Serialize(source, _jsonOptions);
        return JsonSerializer.Deserialize<AbstractDrawingPlottable>(json, _jsonOptions);
    }


    /// <summary>
    /// If a subscriber calls Update or Remove from inside the event, that nested call still saves
    /// but raises no second event.
    /// </summary>
    private void NotifyPlottablesUpdated(AggregatedCurrencyPairKey aggregatedCurrencyPairKey)
    {
        if (_isSupressed) return;

        _isSupressed = true;
        RaiseOnPlottablesUpdated(aggregatedCurrencyPairKey);
        _isSupressed = false;
    }


    /// <summary>
    /// Hands out the stored list itself, not a copy. The lock covers only the lookup.
    /// </summary>
    public bool TryGetSavedPlottables(AggregatedCurrencyPairKey aggregatedCurrencyPairKey,
        out List<AbstractDrawingPlottable>? savedPlottables)
    {
        lock (_sync)
        {
            return _savedPlottables.TryGetValue(aggregatedCurrencyPairKey, out savedPlottables);
        }
    }


    /// <summary>
    /// Copies each list under the lock, so serialization outside it sees a fixed set of members.
    /// The figure objects inside are still shared.
    /// </summary>
    private string SerializeCurrent()
    {
        Dictionary<AggregatedCurrencyPairKey, List<AbstractDrawingPlottable>> snapshot;

        lock (_sync)
        {
            snapshot = new(_savedPlottables.Count);
            foreach (var kvp in _savedPlottables)
                snapshot[kvp.Key] = new(kvp.Value);
        }

        return JsonSerializer.Serialize(snapshot, _jsonOptions);
    }

    /// <summary>
    /// Writes every indicator in every built list, whether selected or not. On load, only
    /// IsSelected is applied.
    /// </summary>
    private string SerializeCurrentIndicators()
    {
        Dictionary<string, List<AbstractIndicator>> snapshot;

        lock (_sync)
        {
            snapshot = new(_indicators.Count);
            foreach (var kvp in _indicators)
                snapshot[kvp.Key] = new(kvp.Value);
        }

        return JsonSerializer.Serialize(snapshot, _jsonOptions);
    }
}
