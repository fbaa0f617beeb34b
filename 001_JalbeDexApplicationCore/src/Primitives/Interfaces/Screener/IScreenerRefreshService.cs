/*
 * Feeds a screener view. AddSnapshot attaches a screener book, passed as densityBook, together
 * with its currency pairs. RefreshUpdate pushes force and normal update lists,
 * RefreshFilteredCurrencyPairs passes the filtered pairs, and SnapshotAdded lets listeners hear
 * about added snapshots.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using System;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

public interface IScreenerRefreshService
{
    event EventHandler<EventArgs>? SnapshotAdded;

    void AddSnapshot(
        IScreenerBook densityBook,
        IEnumerable<CurrencyPair> currencyPairs);

    void RefreshUpdate((IEnumerable<ScreenerUpdate> forceList, IEnumerable<ScreenerUpdate> normalList) update);
    void RefreshFilteredCurrencyPairs(IEnumerable<CurrencyPair> currencyPairs);
}
