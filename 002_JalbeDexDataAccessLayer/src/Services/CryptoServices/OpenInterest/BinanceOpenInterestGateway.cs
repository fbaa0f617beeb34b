/*
 * Fetches Binance USD-margined futures open interest, either as the latest single reading or as a
 * history of bucketed points covering about the last 30 days. History is pulled in successive REST
 * requests of up to 500 buckets each, and a cursor advances window by window until it reaches the
 * current time. Results are merged by bucket start, so the returned list is in ascending order
 * with one point per bucket. Any unsuccessful response throws instead of returning partial data.
 */
using Binance.Net.Clients;
using Binance.Net.Enums;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest
{
    public sealed class BinanceOpenInterestGateway : IExchangeOpenInterestGateway
    {
        // https://developers.binance.com/docs/derivatives/usds-margined-futures/market-data/rest-api/Open-Interest
        // https://developers.binance.com/docs/derivatives/usds-margined-futures/market-data/rest-api/Open-Interest-Statistics
        private const int BinanceOpenInterestHistoryWindow = 500;

        /// <summary>
        /// Limit on how far back history is requested; GetHistoryAsync derives its first bucket
        /// from it.
        /// </summary>
        private static readonly TimeSpan BinanceOpenInterestHistoryAvailability = TimeSpan.FromDays(30);

        private readonly BinanceRestClient _restClient;

        public CommonExchangeType ExchangeType => CommonExchangeType.Binance;

        public bool Supports(CurrencyPair currencyPair)
        {
            // Only Binance futures pairs are accepted; spot pairs and pairs from other exchanges
            // are rejected.
            return currencyPair.ExchangeType == CommonExchangeType.Binance && currencyPair.MarketType == MarketType.Futures;
        }

        public BinanceOpenInterestGateway(ECC ecc)
        {
            // The factory yields a tuple; only its first element, the REST client, is kept and the
            // second is discarded.
            var client = ecc.Binance(ExchangeClientVariant.PriceUpdater, null);
            (_restClient, _) = client;
        }

        public async Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(
            CurrencyPair currencyPair,
            string interval,
            CancellationToken cancellationToken = default)
        {
            interval = OpenInterestIntervals.Normalize(interval);
            // An interval with no Binance period returns an empty list without sending any
            // request.
            if (!OpenInterestIntervals.SupportsBinancePeriod(interval))
                return [];

            var period = OpenInterestIntervals.ToBinancePeriod(interval);
            var bucketRange = OpenInterestIntervals.GetDuration(interval);
            var now = DateTime.UtcNow;
            // Starting one bucket after the 30-day limit keeps the first requested bucket inside
            // that limit.
            var earliest = now - BinanceOpenInterestHistoryAvailability + bucketRange;
            var cursor = OpenInterestIntervals.FloorToInterval(earliest, interval);

            // Flooring can move the cursor before earliest, so stepping one bucket forward keeps
            // the first bucket start at or after it.
            if (cursor < earliest)
                cursor = cursor.Add(bucketRange);

            // Each request spans 499 bucket lengths, so its inclusive start and end hold at most
            // 500 bucket starts, matching the limit. With one-hour buckets a request covers 499
            // hours, and the roughly 719 hours from earliest to now take two requests.
            var requestRange = TimeSpan.FromTicks(bucketRange.Ticks * (BinanceOpenInterestHistoryWindow - 1));
            var points = new SortedDictionary<long, OpenInterestPoint>();

            while (cursor <= now)
            {
                var end = cursor.Add(requestRange);
                if (end > now)
                    end = now;

                var result = await _restClient.UsdFuturesApi.ExchangeData.GetOpenInterestHistoryAsync(
                    currencyPair.Symbol,
                    period,
                    limit: BinanceOpenInterestHistoryWindow,
                    startTime: cursor,
                    endTime: end,
                    ct: cancellationToken).ConfigureAwait(false);

                // One failed page throws, and points from earlier pages are discarded.
                if (!result.Success || result.Data is null)
                {
                    throw new InvalidOperationException(
                        $"Binance open interest history failed for {currencyPair.Symbol} {interval}: {result.Error}");
                }

                foreach (var item in result.Data)
                {
                    // A missing timestamp falls back to the start of the current request.
                    var timestamp = item.Timestamp?.ToUniversalTime() ?? cursor;
                    var point = new OpenInterestPoint(
                        OpenInterestIntervals.FloorToInterval(timestamp, interval),
                        timestamp,
                        item.SumOpenInterest,
                        item.SumOpenInterestValue,
                        item.CirculatingSupply);

                    // Keying by bucket-start ticks lets a later item for the same bucket overwrite
                    // an earlier one, and the sorted dictionary yields points in ascending time
                    // order.
                    points[point.BucketTimestampUtc.Ticks] = point;
                }

                // This request was capped at now, so it was the last one.
                if (end >= now)
                    break;

                // The next request starts one bucket after this request's end, so windows neither
                // overlap nor leave a gap.
                cursor = cursor.Add(requestRange).Add(bucketRange);
            }

            return points.Values.ToArray();
        }

        public async Task<OpenInterestPoint> GetCurrentAsync(
            CurrencyPair currencyPair,
            CancellationToken cancellationToken = default)
        {
            var result = await _restClient.UsdFuturesApi.ExchangeData.GetOpenInterestAsync(
                currencyPair.Symbol,
                cancellationToken).ConfigureAwait(false);

            if (!result.Success || result.Data is null)
            {
                throw new InvalidOperationException(
                    $"Binance current open interest failed for {currencyPair.Symbol}: {result.Error}");
            }

            // Uses the local clock when Binance sends no timestamp.
            var timestamp = (result.Data.Timestamp ?? DateTime.UtcNow).ToUniversalTime();

            // Only the contract amount is passed here; the value and supply fields used for
            // history points are left out.
            return new OpenInterestPoint(
                OpenInterestIntervals.FloorToInterval(timestamp, OpenInterestIntervals.Min1),
                timestamp,
                result.Data.OpenInterest);
        }
    }
}
