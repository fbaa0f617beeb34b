/*
 * Keeps the screener map's ask and bid rows, keyed by vertical coordinate, and hands the UI the
 * rows inside a y range or at given coordinates. Each row holds one column per density size class.
 * Each column holds the densities that fall in that cell and shows the one with the largest
 * price-level volume. Every change runs as a queued task under one lock: synchronization, filter
 * and precision changes rebuild all rows from a snapshot of the density book, while live updates
 * are applied in place unless some enabled market merges nearby densities, in which case they
 * rebuild too. Readers take no lock.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.Utilities;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public class ScreenerMapProcessor
{
    private readonly TaskProcessor _taskProcessor;
    private readonly ScreenerAdapter _screenerAdapter;
    /// <summary>
    /// Every queued task enters this lock before touching the rows, so rebuilds and incremental
    /// updates never interleave, whatever thread TaskProcessor runs them on.
    /// </summary>
    private readonly Lock _preventAccessingOfMultipleThreadsLock = new();
    /// <summary>
    /// Book the rows are rebuilt from; it is null until the first synchronization, and while it is
    /// null every rebuild returns without touching the rows.
    /// </summary>
    private IScreenerBook? _screenerDensityBook;
    /// <summary>
    /// Per-side index from (pair, price level) to the density currently placed, holding its y
    /// coordinate and size class so that a later update for the same key can find and remove it
    /// from its old cell.
    /// </summary>
    private (ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity> Ask,
        ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity> Bid) _allDisplayedScreenerDensitiesDictionaries =
        (new ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity>(),
            new ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity>());

    /// <summary>
    /// Rows shown on each side, keyed by y coordinate; a rebuild replaces them wholesale and an
    /// incremental update changes them in place.
    /// </summary>
    private (ConcurrentDictionary<double, DisplayedScreenerMapRow> Ask,
        ConcurrentDictionary<double, DisplayedScreenerMapRow> Bid) _groupedMapRows =
        (new ConcurrentDictionary<double, DisplayedScreenerMapRow>(),
            new ConcurrentDictionary<double, DisplayedScreenerMapRow>());

    /// <summary>
    /// Pairs whose updates ApplyScreener skips, so any pair in this list is left off the map.
    /// </summary>
    private List<CurrencyPair> _filteredCurrencyPairs = [];

    public ScreenerMapProcessor(ScreenerAdapter screenerAdapter)
    {
        _screenerAdapter = screenerAdapter;
        _taskProcessor = new TaskProcessor();
    }

    /// <summary>
    /// Both readers run without the lock and read whichever row dictionaries are current at the
    /// time of the call.
    /// </summary>
    public List<DisplayedScreenerMapRow> GetDisplayedDensitiesOnUi((double, double) yLimits) =>
        GetFilteredRows(yLimits, _groupedMapRows);

    public List<DisplayedScreenerMapRow> GetDisplayedDensitiesOnUi(IEnumerable<double> yCoordinates) =>
        GetFilteredRows(yCoordinates, _groupedMapRows);

    /// <summary>
    /// Returns the ask rows first, then the bid rows, in one list.
    /// </summary>
    private static List<DisplayedScreenerMapRow> GetFilteredRows(
        (double bottomY, double topY) yLimits,
        (ConcurrentDictionary<double, DisplayedScreenerMapRow> askRows,
            ConcurrentDictionary<double, DisplayedScreenerMapRow> bidRows) groupedScreener)
    {
        var result = GetFilteredRows(yLimits, groupedScreener.askRows);
        GetFilteredRows(yLimits, groupedScreener.bidRows, result);

        return result;
    }

    /// <summary>
    /// Coordinates below zero are looked up among the ask rows and all others, zero included, among
    /// the bid rows; a coordinate with no row is skipped. Example: [-3, 0, 2] looks up -3 in asks
    /// and 0 and 2 in bids.
    /// </summary>
    private static List<DisplayedScreenerMapRow> GetFilteredRows(
        IEnumerable<double> yCoordinates,
        (ConcurrentDictionary<double, DisplayedScreenerMapRow> askRows,
            ConcurrentDictionary<double, DisplayedScreenerMapRow> bidRows) groupedScreener)
    {
        var result = new List<DisplayedScreenerMapRow>();

        foreach (var yCoordinate in yCoordinates)
        {
            if ((yCoordinate < 0 ? groupedScreener.askRows : groupedScreener.bidRows).TryGetValue(
                    yCoordinate,
                    out var row))
            {
                result.Add(row);
            }
        }

        return result;
    }

    // ReSharper disable once CognitiveComplexity
    private static List<TValue> GetFilteredRows<TValue>(
        (double bottomY, double topY) yLimits,
        ConcurrentDictionary<double, TValue> dictionary,
        List<TValue>? result = null)
    {
        // The range includes bottomY and excludes topY: with limits (-2, 2), keys -2 and 1.5 are
        // taken and 2 is not. When a list is passed in, matches are appended to it, which is how
        // the bid rows join the ask list.
        result ??= [];

        foreach (var row in dictionary)
        {
            if (row.Key >= yLimits.bottomY && row.Key < yLimits.topY)
            {
                result.Add(row.Value);
            }
        }

        return result;
    }

    public void EnqueueScreenerSynchronization(
        IScreenerBook densityBook,
        IEnumerable<CurrencyPair> currencyPairs,
        Action afterAction) =>
        _taskProcessor.EnqueueTask(
            () =>
            {
                // The pair list is copied with ToList inside the task, so the caller's sequence is
                // enumerated when the task runs, not when it is enqueued.
                using var _ = _preventAccessingOfMultipleThreadsLock.EnterScope();

                _screenerDensityBook = densityBook;
                _filteredCurrencyPairs = currencyPairs.ToList();
                BuildGroupedMapRows();
            },
            afterAction);

    public void EnqueueApplyScreenerUpdate(
        (IEnumerable<ScreenerUpdate> Ask, IEnumerable<ScreenerUpdate> Bid) update,
        Action afterAction)
    {
        // This check reads the configuration on the calling thread. If it passes, the update's
        // contents are not used and the whole map is rebuilt from the book snapshot, because only
        // the rebuild path runs ApplyScreenerMerges, and MergeNearby needs all of a pair's levels
        // together.
        if (ShouldMergeNearbyDensities())
        {
            _taskProcessor.EnqueueTask(
                () =>
                {
                    using var _ = _preventAccessingOfMultipleThreadsLock.EnterScope();
                    BuildGroupedMapRows();
                },
                afterAction);

            return;
        }

        _taskProcessor.EnqueueTask(
            () =>
            {
                using var _ = _preventAccessingOfMultipleThreadsLock.EnterScope();

                // Asks pass heightSided -1 and bids the default 1, so an ask's distance is negated
                // before it is turned into a y coordinate.
                ApplyScreener(
                    update.Ask,
                    _groupedMapRows.Ask,
                    _allDisplayedScreenerDensitiesDictionaries.Ask,
                    _screenerAdapter.Precision,
                    _screenerAdapter.MediumQuantityThreshold,
                    _screenerAdapter.LargeQuantityThreshold,
                    _filteredCurrencyPairs,
                    -1);

                ApplyScreener(
                    update.Bid,
                    _groupedMapRows.Bid,
                    _allDisplayedScreenerDensitiesDictionaries.Bid,
                    _screenerAdapter.Precision,
                    _screenerAdapter.MediumQuantityThreshold,
                    _screenerAdapter.LargeQuantityThreshold,
                    _filteredCurrencyPairs);
            },
            afterAction);
    }

    public void EnqueueApplyFilteredCurrencyPairs(IEnumerable<CurrencyPair> currencyPairs, Action afterAction) =>
        _taskProcessor.EnqueueTask(
            () =>
            {
                // The current book is kept; before any synchronization the list is stored, but the
                // rebuild returns early.
                using var _ = _preventAccessingOfMultipleThreadsLock.EnterScope();
                _filteredCurrencyPairs = currencyPairs.ToList();
                BuildGroupedMapRows();
            },
            afterAction);

    public void ApplyPrecisionOnUi(Action afterAction) =>
        _taskProcessor.EnqueueTask(
            () =>
            {
                using var _ = _preventAccessingOfMultipleThreadsLock.EnterScope();
                // Precision and thresholds are read from the adapter during the rebuild, so the
                // new rows use the values current when the task runs.
                BuildGroupedMapRows();
            },
            afterAction);

    // ReSharper disable once CognitiveComplexity
    private void BuildGroupedMapRows()
    {
        if (_screenerDensityBook is null)
        {
            return;
        }

        // The rebuild fills fresh dictionaries and swaps them in only at the end, so readers never
        // iterate a half-built rebuild; the old dictionaries are dropped.
        var askDensities = new ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity>();
        var bidDensities = new ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity>();
        var askRows = new ConcurrentDictionary<double, DisplayedScreenerMapRow>();
        var bidRows = new ConcurrentDictionary<double, DisplayedScreenerMapRow>();
        var snapshot = _screenerDensityBook.GetSnapshot();

        // Item1 of the snapshot is treated as the ask side and Item2 as the bid side.
        var allAskUpdates = ApplyScreenerMerges(snapshot.Item1);
        var allBidUpdates = ApplyScreenerMerges(snapshot.Item2);

        ApplyScreener(
            allAskUpdates,
            askRows,
            askDensities,
            _screenerAdapter.Precision,
            _screenerAdapter.MediumQuantityThreshold,
            _screenerAdapter.LargeQuantityThreshold,
            _filteredCurrencyPairs,
            -1);

        ApplyScreener(
            allBidUpdates,
            bidRows,
            bidDensities,
            _screenerAdapter.Precision,
            _screenerAdapter.MediumQuantityThreshold,
            _screenerAdapter.LargeQuantityThreshold,
            _filteredCurrencyPairs);

        // The key index and the rows are replaced together, so the index keeps pointing at cells
        // in the rows it belongs to.
        _allDisplayedScreenerDensitiesDictionaries = (askDensities, bidDensities);
        _groupedMapRows = (askRows, bidRows);
    }

    /// <summary>
    /// Walks every exchange's markets and stops at the first enabled one with
    /// MaxDensityMergeDistance above zero; a disabled market with a distance does not count.
    /// </summary>
    private bool ShouldMergeNearbyDensities()
    {
        foreach (var exchangeConfiguration in _screenerAdapter.GenericConfiguration.MarketConfigurations.Values)
        {
            foreach (var marketConfiguration in exchangeConfiguration.Values)
            {
                if (marketConfiguration is { IsEnabled: true, MaxDensityMergeDistance: > 0 })
                {
                    return true;
                }
            }
        }

        return false;
    }

    private List<ScreenerUpdate> ApplyScreenerMerges(IEnumerable<ScreenerUpdate> updates)
    {
        // A sequence that is already a list is reused to avoid enumerating it twice; on empty
        // input a new list is returned, so the caller never gets the snapshot's own collection
        // back.
        var updateList = updates as IList<ScreenerUpdate> ?? updates.ToList();

        if (updateList.Count == 0)
        {
            return updateList.ToList();
        }

        var configuration = _screenerAdapter.GenericConfiguration;
        var mergedUpdates = new List<ScreenerUpdate>(updateList.Count);

        foreach (var group in updateList.GroupBy(update => update.CurrencyPair))
        {
            // The merge distance comes from the pair's exchange and market configuration. A
            // missing configuration counts as zero, so that pair's updates pass through unmerged.
            // Output keeps the order in which each pair first appears.
            var mergeDistance = configuration
                .GetMarketConfiguration(group.Key.ExchangeType, group.Key.MarketType)
                ?.MaxDensityMergeDistance ?? 0;

            if (mergeDistance <= 0)
            {
                mergedUpdates.AddRange(group);

                continue;
            }

            mergedUpdates.AddRange(ScreenerDensityMerger.MergeNearby(group, mergeDistance));
        }

        return mergedUpdates;
    }

    /// <summary>
    /// Removes one density and prunes upward. If its column still has entries, the shown density is
    /// recomputed; if the column empties, it is removed, and a row left with no columns is removed
    /// from the side. If the row, column or key is missing, the call ends without change.
    /// </summary>
    private static void RemoveDisplayedScreenerDensity(
        ConcurrentDictionary<double, DisplayedScreenerMapRow> allScreenerRows,
        ScreenerKey screenKey,
        double yCoordinate,
        DensitySizeType threshold)
    {
        if (!allScreenerRows.TryGetValue(yCoordinate, out var mapRow))
        {
            return;
        }

        if (!mapRow.DisplayedColumns.TryGetValue(threshold, out var column))
        {
            return;
        }

        if (!column.ScreenerDisplayedDensities.TryRemove(screenKey, out _))
        {
            return;
        }

        if (!column.ScreenerDisplayedDensities.IsEmpty)
        {
            // Update the best density in the column after removing one density.
            UpdateDisplayedDensityInColumn(column);

            return;
        }

        _ = mapRow.DisplayedColumns.TryRemove(threshold, out _);

        if (!mapRow.DisplayedColumns.IsEmpty)
        {
            return;
        }

        _ = allScreenerRows.TryRemove(yCoordinate, out _);
    }

    /// <summary>
    /// Picks the entry with the largest PriceLevelVolume, so volumes 40 and 90 show the 90 one. On
    /// an empty column MaxBy yields null and the previous shown density is kept.
    /// </summary>
    private static void UpdateDisplayedDensityInColumn(DisplayedScreenerMapColumn column)
    {
        var screenerDensity = column.ScreenerDisplayedDensities.Values.MaxBy(density => density.ScreenerUpdate.PriceLevelVolume);
        column.DisplayedScreenerDensity = screenerDensity ?? column.DisplayedScreenerDensity;
    }

    // ReSharper disable once CognitiveComplexity
    private static void ApplyScreener(
        IEnumerable<ScreenerUpdate> allowedScreenerUpdates,
        ConcurrentDictionary<double,
            DisplayedScreenerMapRow> allScreenerRows,
        ConcurrentDictionary<ScreenerKey, DisplayedScreenerDensity> allDisplayedScreenerDensitiesBook,
        decimal precision,
        Func<CurrencyPair, decimal> mediumQuantityThresholdFunc,
        Func<CurrencyPair, decimal> largeQuantityThresholdFunc,
        List<CurrencyPair> filteredCurrencyPairs,
        int heightSided = 1)
    {
        foreach (var update in allowedScreenerUpdates)
        {
            // Listed pairs are skipped entirely, including their zero-volume updates, so a density
            // already placed for such a pair stays until the next rebuild.
            if (filteredCurrencyPairs.Contains(update.CurrencyPair))
            {
                continue;
            }

            var yCoordinate = ScreenerUtilities.TranslateDistanceToCoordinates(update.DistanceFromSpread * heightSided, precision, heightSided);
            var mediumVolumeThreshold = mediumQuantityThresholdFunc(update.CurrencyPair);
            var largeVolumeThreshold = largeQuantityThresholdFunc(update.CurrencyPair);
            // Both thresholds scale the pair's base volume: BaseVolume 1000 with multipliers 2 and
            // 5 gives 2000 and 5000 to classify PriceLevelVolume against.
            var threshold = ScreenerUtilities.GetDensitySizeType(
                update.PriceLevelVolume,
                update.BaseVolume * mediumVolumeThreshold,
                update.BaseVolume * largeVolumeThreshold);
            var screenKey = new ScreenerKey(update.CurrencyPair, update.PriceLevel);

            // The key's old entry is removed before placement because the new y coordinate or size
            // class may differ; otherwise the same price level could sit in two cells.
            if (allDisplayedScreenerDensitiesBook.TryGetValue(screenKey, out var screenerDensity))
            {
                RemoveDisplayedScreenerDensity(allScreenerRows, screenKey, screenerDensity.YCoordinate, screenerDensity.DensitySizeType);
                _ = allDisplayedScreenerDensitiesBook.TryRemove(screenKey, out _);
            }

            // Zero volume means the level is gone, so after its removal nothing is placed.
            if (update.PriceLevelVolume == 0)
            {
                continue;
            }

            if (!allScreenerRows.TryGetValue(yCoordinate, out var mapRow))
            {
                mapRow = new DisplayedScreenerMapRow();
                _ = allScreenerRows.TryAdd(yCoordinate, mapRow);
            }

            var newScreenerDensity = new DisplayedScreenerDensity
            {
                ScreenerUpdate = update,
                Text = PlotUtilities.GetDensityText(update, 4),
                YCoordinate = yCoordinate,
                DensitySizeType = threshold,
            };

            // The index is updated so that the next update for this key can find the cell it lands
            // in now.
            allDisplayedScreenerDensitiesBook[screenKey] = newScreenerDensity;

            // An existing column gets the density added and its shown density recomputed; a new
            // column starts by showing the new density.
            if (mapRow.DisplayedColumns.TryGetValue(threshold, out var column))
            {
                _ = column.ScreenerDisplayedDensities.TryAdd(screenKey, newScreenerDensity);
                UpdateDisplayedDensityInColumn(column);
            }
            else
            {
                column = new DisplayedScreenerMapColumn { DisplayedScreenerDensity = newScreenerDensity };
                _ = column.ScreenerDisplayedDensities.TryAdd(screenKey, newScreenerDensity);
                _ = mapRow.DisplayedColumns.TryAdd(threshold, column);
            }
        }
    }
}
