// A second way to take the bulk quote snapshot: nothing calls it (get_quote_snapshot takes its bulk snapshot through
// CollectQuoteSnapshotsAsync in JalbeDexMcpToolHandlers.QuoteSnapshotCollection.cs), and it calls CurrencyPair.UpdateData and ServiceAction, which the
// built code lacks, so it stays out of the build.
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    private async Task<List<QuoteSnapshotDto>> TakeLiveSnapshotsAsync(
        IReadOnlyList<CurrencyPair> pairs, TimeSpan maxWait, CancellationToken ct)
    {
        // Capacity matches the input count, which is the upper bound on returned snapshots.
        var workset = new List<QuoteSnapshotDto>(capacity: pairs.Count);
        if (pairs.Count == 0) return workset;

        // Each pair is kept together with its input position before pairs without a live service
        // are dropped. Results come back from Task.WhenAll in the order of the pairs that were
        // kept.
        var indexed = pairs
            .Select((p, i) => new { Pair = p, Index = i })
            .Where(x => HasLiveService(x.Pair))
            .ToList();
        if (indexed.Count == 0) return workset;

        // Each live pair gets its own wait, and all waits run at the same time. The whole call
        // therefore lasts about maxWait at most, not maxWait multiplied by the number of pairs.
        var tasks = indexed.Select(x => TakeOneLiveSnapshotAsync(
            x.Pair, new ExchangeAndMarketTypeKey(x.Pair.ExchangeType, x.Pair.MarketType), maxWait, ct));

        var quotes = await Task.WhenAll(tasks);
        for (int i = 0; i < quotes.Length; i++)
        {
            // Pairs that timed out or got no payload return null and are left out. The result can
            // hold fewer entries than the input, or none at all.
            if (quotes[i] is not null) workset.Add(quotes[i]!);
        }
        return workset;
    }

    private async Task<QuoteSnapshotDto?> TakeOneLiveSnapshotAsync(
        CurrencyPair pair, ExchangeAndMarketTypeKey key, TimeSpan maxWait, CancellationToken ct)
    {
        var bag = pair.UpdateData;
        // The linked source ends the wait when either the caller cancels or maxWait passes. Either
        // case raises OperationCanceledException, which is returned as null instead of failing the
        // whole batch.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(maxWait);

        try
        {
            // Waits for the next price update on the pair's own exchange and market. The snapshot
            // is then built from the pair's current state, not from the payload value.
            var payload = await bag.WaitForNextAsync<decimal>(
                ServiceAction.Price, key.ExchangeType, key.MarketType, cts.Token);
            if (payload is null) return null;
            // The screener and funding fields are read after the price arrives, so they reflect
            // the state at that moment.
            return ProjectSnapshot(pair);
        }
        catch (OperationCanceledException) { return null; }
    }
}
