using Lorvinor.Aggtrades;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using System.Globalization;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook
{
    /// <summary>
    /// Holds the dedup state across calls, so one instance belongs to one stream of agg ids; call
    /// Clear before reusing it for another.
    /// </summary>
    public sealed class AggTradeTicksHelper
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly AggTradeClient _agg;

        /// <summary>
        /// Upper bound on remembered ids; older ids fall out of the window and a late duplicate
        /// older than 8192 ticks would be accepted again.
        /// </summary>
        private const int MaxHistoryTradeTicks = 8192;
        /// <summary>
        /// -1 means nothing seen yet, so any non-negative first id passes the fast path.
        /// </summary>
        private long _lastAggId = -1;

        // The agg-trades stream is ordered by agg_id, so forward SubscribeAsync batches
        // can only ever contain ids greater than the last processed tick. That lets the
        // common path skip the id set entirely and only remember a short FIFO window of
        // recent ids for the rare out-of-order case (the boundary agg-trade that also
        // arrives through live forward sync).
        private readonly Queue<long> _recentIds = [];
        private readonly HashSet<long> _recentIdSet = [];

        public AggTradeTicksHelper(AggTradeClient agg) => _agg = agg;

        public async Task<List<GenericTradeResponse>> LoadHistoryAsync(CurrencyPair currencyPair,
            DateTime? earliestDataUtc, SemaphoreSlim semaphore, CancellationToken cancellationToken)
        {
            // The window always ends at the earliest data already held, or now, and spans 60
            // minutes back, e.g. 10:00 gives 09:00 to 10:00.
            var endUtc = earliestDataUtc ?? DateTime.UtcNow;
            var startUtc = endUtc - TimeSpan.FromMinutes(60);

            var tickResponses = new List<GenericTradeResponse>();

            // The cast treats endUtc by its Kind; a Utc-kind value maps to the same instant in
            // milliseconds since the epoch.
            var endTime = ((DateTimeOffset)endUtc).ToUnixTimeMilliseconds();
            var startTime = ((DateTimeOffset)startUtc).ToUnixTimeMilliseconds();

            await using var stream = _agg.SubscribeAsync(
                currencyPair.ExchangeType,
                [currencyPair.DisplaySymbol],
                startTime,
                endTime,
                0,
                batchSize: 20000,
                false,
                null,
                currencyPair.MarketType == MarketType.Futures,
                ct: cancellationToken).GetAsyncEnumerator();

            TradeBatch batch;
            while (await stream.MoveNextAsync())
            {
                batch = stream.Current;

                var count = batch.AggId.Count;
                // Grows the list once per batch instead of letting Add double it repeatedly for
                // large pages.
                if (tickResponses.Capacity < tickResponses.Count + count)
                    tickResponses.EnsureCapacity(tickResponses.Count + count);

                // The semaphore is taken per batch, not per stream, so other holders can run
                // between batches while the download continues.
                await semaphore.WaitAsync(cancellationToken);
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        // The parallel arrays are read at the same index, so every column of a
                        // batch is assumed to hold at least count entries.
                        var aggId = batch.AggId[i];
                        if (AcceptId(aggId))
                        {
                            // Prices and quantities arrive as strings and are parsed invariantly
                            // so a comma-decimal culture cannot misread them; a malformed value
                            // throws and ends the load.
                            tickResponses.Add(new GenericTradeResponse(
                                batch.EventTimeMs[i],
                                batch.IsMaker[i],
                                decimal.Parse(batch.Price[i], Inv),
                                decimal.Parse(batch.Qty[i], Inv)));
                        }
                    }
                }
                finally
                {
                    semaphore.Release();
                }
            }

            return tickResponses;
        }

        /// <summary>
        /// Returns true if the tick should be kept, false if it is a duplicate.
        /// Ids above the high-water mark are accepted in O(1); ids at or below it are
        /// checked against the bounded recent window.
        /// </summary>
        public bool AcceptId(long id)
        {
            // The fast path also records the id, so a later repeat of it is caught by the set
            // check below.
            if (id > _lastAggId)
            {
                _lastAggId = id;
                _recentIdSet.Add(id);
                Remember(id);
                return true;
            }

            // HashSet.Add returns false for an id already in the window, which is how duplicates
            // are rejected.
            if (!_recentIdSet.Add(id))
                return false;

            Remember(id);
            return true;
        }

        public void Clear()
        {
            _lastAggId = -1;
            _recentIds.Clear();
            _recentIdSet.Clear();
        }

        /// <summary>
        /// Keeps the queue and set in step: the set only ever holds the ids still in the queue.
        /// </summary>
        private void Remember(long id)
        {
            _recentIds.Enqueue(id);
            if (_recentIds.Count > MaxHistoryTradeTicks)
                _recentIdSet.Remove(_recentIds.Dequeue());
        }
    }
}
