/*
 * Starts price updates for the pairs that ShouldBeginUpdating selects, polls until each of them
 * has a nonzero MarketPrice or the window runs out, then projects every pair into a snapshot,
 * stopping the started pairs in finally even on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    private async Task<List<QuoteSnapshotDto>> CollectQuoteSnapshotsAsync(
        IReadOnlyList<CurrencyPair> pairs,
        TimeSpan snapshotWindow,
        CancellationToken cancellationToken)
    {
        var started = pairs.Where(ShouldBeginUpdating).ToList();
        // With nothing started the set stays null, so the ?? false check passes every pair and the
        // loop exits on its first pass.
        var startedSet = started.Count == 0 ? null : started.ToHashSet();

        if (started.Count != 0)
            await _coinsManager.BeginUpdatingAsync(started).ConfigureAwait(false);

        try
        {
            // Ждём, пока у всех запущенных пар появится ненулевая цена.
            var deadline = DateTime.UtcNow + snapshotWindow;
            while (DateTime.UtcNow < deadline && !cancellationToken.IsCancellationRequested)
            {
                var allPriced = true;
                foreach (var pair in pairs)
                    if ((startedSet?.Contains(pair) ?? false) && pair.MarketPrice == 0m)
                    {
                        allPriced = false;
                        break;
                    }

                if (allPriced) break;
                // A cancellation during this delay throws instead of returning snapshots, but
                // finally still stops updating.
                await Task.Delay(100, cancellationToken).ConfigureAwait(false);
            }

            // Pairs still unpriced at the deadline are projected with whatever price they hold,
            // possibly zero.
            return pairs.Select(ProjectSnapshot).ToList();
        }
        finally
        {
            if (started.Count != 0)
                await _coinsManager.StopUpdatingAsync(started).ConfigureAwait(false);
        }
    }
}
