/*
 * Drives a watchlist spreadsheet. Refresh and RefreshFiltered take pair lists, and RefreshColumns
 * and RefreshSearchFilter change what is shown. The Sort overloads and SortByFlag order the rows,
 * selection can be read, and subscribers receive async notice of the pairs added to and removed
 * from the shown watchlist.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;

public interface IWatchlistRefreshService
{
    void Refresh(IReadOnlyList<CurrencyPair> currencyPairs, CollectionEventType eventType);
    void RefreshFiltered(IReadOnlyList<CurrencyPair> currencyPairs);
    void RefreshColumns(IReadOnlyList<WatchlistColumn> watchlistColumns);
    void RefreshSearchFilter(string searchFilter);
    /// <summary>
    /// This overload takes the full ordering: a comparison, the column it belongs to and the sort
    /// mode. The parameterless overload below takes none of these.
    /// </summary>
    void Sort(Comparison<CurrencyPair> comparison, WatchlistColumn watchlistColumn, SpreadsheetSortMode sortMode);
    void Sort();
    void SortByFlag(bool enabled);
    void ApplyLocalizationChanged();
    CurrencyPair GetSelectedCurrencyPair();
    /// <summary>
    /// Unlike GetSelectedCurrencyPair, which is declared non-nullable, this call may return null.
    /// </summary>
    CurrencyPair? ForceSelectedCurrencyPair();
    /// <summary>
    /// The handler hears which pairs of the shown watchlist were added and removed.
    /// </summary>
    void SubscribeToDataUpdate(Func<(JalbeDex.ApplicationCore.Primitives.Models.Watchlist.WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task> handler);
    void UnsubscribeToDataUpdate(Func<(JalbeDex.ApplicationCore.Primitives.Models.Watchlist.WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task> handler);
}
