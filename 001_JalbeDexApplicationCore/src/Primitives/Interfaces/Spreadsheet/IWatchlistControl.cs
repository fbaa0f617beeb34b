/*
 * Watchlist spreadsheet control that adds access to its IWatchlistRefreshService.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;

public interface IWatchlistControl : ISpreadsheetControl, IDisposable
{
    IWatchlistRefreshService RefreshService { get; }
}
