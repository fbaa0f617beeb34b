/*
 * Keeps the watchlist spreadsheet's rows and columns in step with a set of currency pairs,
 * applying a search filter, a sort order and optional funding-quote subscriptions. Public Enqueue
 * methods hand work to a TaskProcessor, and each task changes the shared state under one lock.
 * Every row lives in _allBoundRows, keyed by pair, and _displayedRows holds the subset that passes
 * the filter, in sorted order. After a change, the task copies the rows and columns into arrays
 * published through volatile writes, which is what the UI getters read without taking the lock.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using CollectionEventType = JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet.CollectionEventType;
using SpreadsheetSortMode = JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet.SpreadsheetSortMode;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;

public class WatchlistProcessor : BaseSpreadsheetProcessor
{
    private readonly Lock _sync = new();

    private readonly TaskProcessor _taskProcessor;
    private readonly SpreadsheetAdapter _spreadsheetAdapter;
    private readonly IFundingService? _fundingService;

    /// <summary>
    /// Rows that pass the search filter, in display order; every entry is also a value in
    /// _allBoundRows.
    /// </summary>
    private List<DisplayedWatchlistRow> _displayedRows = [];
    /// <summary>
    /// Rows last flagged through EnqueueUpdateFiltered, kept so their IsFiltered can be cleared on
    /// the next call.
    /// </summary>
    private List<DisplayedWatchlistRow> _filteredRows = [];

    private readonly ConcurrentDictionary<CurrencyPair, DisplayedWatchlistRow> _allBoundRows = new();
    /// <summary>
    /// Each displayed row's position before the current sort, rebuilt by ApplySorting and used to
    /// break ties.
    /// </summary>
    private readonly Dictionary<DisplayedWatchlistRow, int> _collectionSortRank = [];

    private bool _isFundingSubscriptionActive;
    private DisplayedSpreadsheetColumn[] _cachedColumns = [];
    private DisplayedWatchlistRow[] _cachedRows = [];

    private Comparison<CurrencyPair> _rowComparison = WatchlistComparisons.Default;
    private bool _isSortByFlagEnabled;
    /// <summary>
    /// Per-column setters from the factory, used by UpdateRow and BuildRow, so they must be set
    /// before rows are built or refreshed.
    /// </summary>
    private IReadOnlyList<Action<DisplayedWatchlistRow>> _rowSetters = [];

    private string _searchFilter = string.Empty;

    /// <summary>
    /// The snapshot arrays are replaced whole and never changed in place, so a UI reader always
    /// gets a complete array.
    /// </summary>
    private DisplayedSpreadsheetColumn[] GetCachedColumns() => Volatile.Read(ref _cachedColumns);
    private void SetCachedColumns(DisplayedSpreadsheetColumn[] a) => Volatile.Write(ref _cachedColumns, a);
    private DisplayedWatchlistRow[] GetCachedRows() => Volatile.Read(ref _cachedRows);
    private void SetCachedRows(DisplayedWatchlistRow[] a) => Volatile.Write(ref _cachedRows, a);
    public bool IsSortByFlagEnabled => _isSortByFlagEnabled;

    public WatchlistProcessor(SpreadsheetAdapter spreadsheetAdapter, IFundingService? fundingService = null)
    {
        _taskProcessor = new TaskProcessor();
        _spreadsheetAdapter = spreadsheetAdapter;
        _fundingService = fundingService;
    }

    public void ResetOnUi()
    {
        // Funding is unsubscribed before the rows are cleared, because the keys of _allBoundRows
        // are the only record of which pairs were subscribed.
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                if (_isFundingSubscriptionActive)
                    foreach (var currencyPair in _allBoundRows.Keys)
                        UnsubscribeFundingFromCurrencyPair(currencyPair);

                _allBoundRows.Clear();
                _displayedRows.Clear();
                _filteredRows.Clear();
                _searchFilter = string.Empty;
                _isFundingSubscriptionActive = false;

                SetCachedRows([]);
                SetCachedColumns([]);
            }
        }, null);
    }

    public override DisplayedWatchlistRow[] GetDisplayedRowsOnUi() => GetCachedRows();

    public override DisplayedSpreadsheetColumn[] GetDisplayedColumnsOnUi() => GetCachedColumns();

    public void EnqueueSetColumns(IReadOnlyList<WatchlistColumn> watchlistColumns, Action? action)
    {
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                // Funding counts as enabled only when the Funding column is requested and a
                // funding service was supplied.
                var isFundingEnabled = watchlistColumns.Contains(WatchlistColumn.Funding) && _fundingService is not null;

                if (_isFundingSubscriptionActive && !isFundingEnabled)
                {
                    foreach (var currencyPair in _allBoundRows.Keys) UnsubscribeFundingFromCurrencyPair(currencyPair);
                }
                else if (!_isFundingSubscriptionActive && isFundingEnabled)
                {
                    _isFundingSubscriptionActive = true;
                    foreach (var currencyPair in _allBoundRows.Keys) SubscribeFundingToCurrencyPair(currencyPair);
                }

                // The order matters: SubscribeFundingToCurrencyPair returns early while the flag is
                // still false, so the subscribe branch sets the flag before its loop.
                _isFundingSubscriptionActive = isFundingEnabled;

                var columns = WatchlistSpreadsheetFactory.BuildColumns(watchlistColumns);

                _rowSetters = WatchlistSpreadsheetFactory.GetRowSetters(watchlistColumns, _fundingService);
                // Existing rows are refilled with the new setters so that values for newly added
                // columns show up without a rebuild.
                foreach (var row in _displayedRows) WatchlistSpreadsheetFactory.UpdateRow(row, _rowSetters);

                SetCachedColumns(columns.ToArray());
            }
        }, action);
    }

    public void EnqueueSetSearchFilter(string searchFilter, Action? action)
    {
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                _searchFilter = searchFilter;

                // The filter is rebuilt from all bound rows, not from the current display, so
                // clearing it brings back rows it had hidden; the sort below then orders them.
                _displayedRows = ApplySearchFilter(_allBoundRows.Values.ToList());
                ApplySorting(_rowComparison);

                // RowsCount is set before the snapshot is published, to the same count the
                // snapshot has.
                _spreadsheetAdapter.RowsCount = _displayedRows.Count;
                SetCachedRows(_displayedRows.ToArray());
            }
        }, action);
    }

    public void EnqueueRenameColumns(Action? action) =>
        _taskProcessor.EnqueueTask(OnRenameColumnsHandler, action);

    public void EnqueueUpdate(IReadOnlyList<CurrencyPair> currencyPairs, CollectionEventType eventType,
        Action? action)
    {
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                switch (eventType)
                {
                    // Modified rows are refreshed in place; their filter match and sort position
                    // are not recomputed here.
                    case CollectionEventType.Modified:
                        foreach (var currencyPair in currencyPairs)
                            if (_allBoundRows.TryGetValue(currencyPair, out var row))
                                WatchlistSpreadsheetFactory.UpdateRow(row, _rowSetters);
                        break;

                    case CollectionEventType.Added:
                        foreach (var currencyPair in currencyPairs)
                        {
                            // A pair that is already bound is refreshed rather than added again,
                            // so a duplicate Added event never creates a second row.
                            if (!_allBoundRows.TryGetValue(currencyPair, out var row))
                            {
                                row = WatchlistSpreadsheetFactory.BuildRow(currencyPair, _rowSetters);
                                _allBoundRows.TryAdd(currencyPair, row);

                                if (_isFundingSubscriptionActive)
                                    SubscribeFundingToCurrencyPair(currencyPair);

                                // A new row is always stored in _allBoundRows, but it is displayed
                                // only if it matches the current search filter.
                                if (MeetsFilter(row)) _displayedRows.Add(row);
                            }
                            else
                            {
                                WatchlistSpreadsheetFactory.UpdateRow(row, _rowSetters);
                            }
                        }

                        ApplySorting(_rowComparison);
                        _spreadsheetAdapter.RowsCount = _displayedRows.Count;
                        SetCachedRows(_displayedRows.ToArray());
                        break;

                    case CollectionEventType.Removed:
                        foreach (var currencyPair in currencyPairs)
                        {
                            // TryRemove fails for pairs that were never bound, so unknown pairs
                            // are skipped without unsubscribing anything.
                            if (_allBoundRows.TryRemove(currencyPair, out var row))
                            {
                                if (_isFundingSubscriptionActive)
                                    UnsubscribeFundingFromCurrencyPair(currencyPair);
                                _displayedRows.Remove(row);
                            }
                        }

                        ApplySorting(_rowComparison);
                        _spreadsheetAdapter.RowsCount = _displayedRows.Count;
                        SetCachedRows(_displayedRows.ToArray());
                        break;
                }
            }
        }, action);
    }

    public void EnqueueUpdateFiltered(IReadOnlyList<CurrencyPair> currencyPairs, Action? action)
    {
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                // Clearing the old marks first leaves exactly the given bound pairs flagged; pairs
                // that are not bound are ignored.
                foreach (var item in _filteredRows) item.IsFiltered = false;
                _filteredRows.Clear();

                foreach (var currencyPair in currencyPairs)
                    if (_allBoundRows.TryGetValue(currencyPair, out var row))
                    {
                        _filteredRows.Add(row);
                        row.IsFiltered = true;
                    }
            }
        }, action);
    }

    public void EnqueueSort(Comparison<CurrencyPair> comparison,
        WatchlistColumn watchlistColumn, SpreadsheetSortMode sortMode, Action? action)
    {
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                // Choosing a column sort turns off sort-by-flag and clears the sort mode on every
                // other column, so only one column shows a sort direction.
                _rowComparison = comparison;

                _isSortByFlagEnabled = false;
                foreach (var c in GetCachedColumns())
                    c.SortMode = c.Index == (int)watchlistColumn ? sortMode : SpreadsheetSortMode.None;

                ApplySorting(comparison);
            }
        }, action);
    }

    public void EnqueueSortByFlag(bool enabled, Action? action)
    {
        _taskProcessor.EnqueueTask(() =>
        {
            using (_sync.EnterScope())
            {
                // Repeating the current setting returns early without re-sorting.
                if (_isSortByFlagEnabled == enabled)
                    return;

                _isSortByFlagEnabled = enabled;
                if (enabled)
                {
                    // Turning flag sort on resets the comparison to the default and clears all
                    // column sort marks; turning it off keeps them cleared and the default order.
                    _rowComparison = WatchlistComparisons.Default;
                    foreach (var c in GetCachedColumns()) c.SortMode = SpreadsheetSortMode.None;
                }

                ApplySorting(_rowComparison);
            }
        }, action);
    }

    public void EnqueueSort(Action? action) => _taskProcessor.EnqueueTask(OnSortHandler, action);

    /// <summary>
    /// Only the first column with a sort mode is checked; the result is true only when that column
    /// has index 0.
    /// </summary>
    private bool IsFlagColumnSorted()
    {
        foreach (var col in GetCachedColumns())
        {
            if (col.SortMode != SpreadsheetSortMode.None)
                return col.Index == 0;
        }

        return false;
    }

    /// <summary>
    /// List.Sort is not stable, so every tie falls back to the row's position before this sort,
    /// recorded in _collectionSortRank. For example, with rows [X, Y, Z], if the comparison gives 0
    /// for X and Z, their ranks 0 and 2 keep X ahead of Z.
    /// </summary>
    private void ApplySorting(Comparison<CurrencyPair> columnComparison)
    {
        _collectionSortRank.Clear();
        for (var i = 0; i < _displayedRows.Count; i++)
            _collectionSortRank[_displayedRows[i]] = i;

        // Sort-by-flag ignores the column comparison completely and orders rows only by flag, then
        // group, then their earlier position.
        if (_isSortByFlagEnabled)
        {
            _displayedRows.Sort((a, b) => CompareByFlagThenPosition(a, b));
        }
        else
        {
            // When the flag column is the sorted column, flagged rows are grouped first and the
            // column comparison orders rows within each group.
            var flagEnabled = IsFlagColumnSorted();
            _displayedRows.Sort((a, b) =>
            {
                if (flagEnabled)
                {
                    // The operands are reversed, so a row with a group (true) sorts before one
                    // without (false).
                    var byFlag = (b.CurrencyPair.WatchlistGroup != WatchlistGroupType.None).CompareTo(
                        a.CurrencyPair.WatchlistGroup != WatchlistGroupType.None);

                    if (byFlag != 0)
                        return byFlag;

                    if (a.CurrencyPair.WatchlistGroup != WatchlistGroupType.None &&
                        b.CurrencyPair.WatchlistGroup != WatchlistGroupType.None)
                    {
                        // Flagged rows are ordered by the group enum's own order, whatever the
                        // column's sort direction.
                        var byGroup = a.CurrencyPair.WatchlistGroup.CompareTo(b.CurrencyPair.WatchlistGroup);
                        if (byGroup != 0)
                            return byGroup;
                    }
                }

                var column = columnComparison(a.CurrencyPair, b.CurrencyPair);

                if (column == 0)
                    return _collectionSortRank[a].CompareTo(_collectionSortRank[b]);

                return column;
            });
        }

        _spreadsheetAdapter.RowsCount = _displayedRows.Count;
        SetCachedRows(_displayedRows.ToArray());
    }

    /// <summary>
    /// hasB.CompareTo(hasA) returns -1 when only a is flagged, which puts flagged rows first; two
    /// unflagged rows keep their earlier order.
    /// </summary>
    private int CompareByFlagThenPosition(DisplayedWatchlistRow a, DisplayedWatchlistRow b)
    {
        var hasA = a.CurrencyPair.WatchlistGroup != WatchlistGroupType.None;
        var hasB = b.CurrencyPair.WatchlistGroup != WatchlistGroupType.None;

        var byFlag = hasB.CompareTo(hasA);
        if (byFlag != 0)
            return byFlag;

        if (hasA && hasB)
        {
            var byGroup = a.CurrencyPair.WatchlistGroup.CompareTo(b.CurrencyPair.WatchlistGroup);
            if (byGroup != 0)
                return byGroup;
        }

        return _collectionSortRank[a].CompareTo(_collectionSortRank[b]);
    }

    private void SubscribeFundingToCurrencyPair(CurrencyPair currencyPair)
    {
        // The check on the active flag means callers that turn funding on must set the flag before
        // subscribing.
        if (_fundingService is null || !_isFundingSubscriptionActive)
            return;

        // Funding quotes apply only to futures pairs, so every other market type is skipped both
        // here and when unsubscribing.
        if (currencyPair.MarketType != MarketType.Futures)
            return;

        _fundingService.SubscribeFundingQuotesOnly(currencyPair);
    }

    /// <summary>
    /// Unlike subscribe, this ignores the active flag, so a caller may unsubscribe while the flag
    /// is being switched off.
    /// </summary>
    private void UnsubscribeFundingFromCurrencyPair(CurrencyPair currencyPair)
    {
        if (_fundingService is null)
            return;

        if (currencyPair.MarketType != MarketType.Futures)
            return;

        _fundingService.UnsubscribeFundingQuotesOnly(currencyPair);
    }

    /// <summary>
    /// Blank or whitespace-only filters match every row. A filter containing Cyrillic is matched
    /// against the pair's Transliteration, and any other filter against DisplaySymbol, both as a
    /// case-insensitive substring.
    /// </summary>
    private bool MeetsFilter(DisplayedWatchlistRow row)
    {
        if (string.IsNullOrWhiteSpace(_searchFilter))
            return true;

        if (ExchangeUtils.ContainsCyrillicChar(_searchFilter))
            return row.CurrencyPair.Transliteration.Contains(_searchFilter, StringComparison.OrdinalIgnoreCase);

        return row.CurrencyPair.DisplaySymbol.Contains(_searchFilter, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Uses the same rules as MeetsFilter over a whole list. With a blank filter it returns the
    /// given list itself, not a copy.
    /// </summary>
    private List<DisplayedWatchlistRow> ApplySearchFilter(List<DisplayedWatchlistRow> rows)
    {
        if (string.IsNullOrWhiteSpace(_searchFilter))
            return rows;

        return ExchangeUtils.ContainsCyrillicChar(_searchFilter)
            ? rows.Where(row => row.CurrencyPair.Transliteration
                .Contains(_searchFilter, StringComparison.OrdinalIgnoreCase)).ToList()
            : rows.Where(row => row.CurrencyPair.DisplaySymbol
                .Contains(_searchFilter, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private void OnRenameColumnsHandler()
    {
        using (_sync.EnterScope())
            WatchlistSpreadsheetFactory.ApplyLanguageToColumns(GetCachedColumns());
    }

    private void OnSortHandler()
    {
        using (_sync.EnterScope())
        {
            // A re-sort is needed only when the order depends on the flag; in that case ties fall
            // back to the current display order.
            if (_isSortByFlagEnabled || IsFlagColumnSorted())
                ApplySorting(_rowComparison);
        }
    }
}
