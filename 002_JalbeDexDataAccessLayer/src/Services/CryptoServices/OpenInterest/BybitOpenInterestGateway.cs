/*
 * Fetches Bybit linear-futures open interest, both as a 30-day history at one chosen interval and
 * as the latest single reading. The history path validates the interval through
 * OpenInterestIntervals, maps it to a Bybit interval, then walks the window forward in
 * request-sized chunks. It merges every chunk into one bucket-keyed sorted map before returning.
 * Failed exchange calls throw, while intervals Bybit cannot serve give an empty result.
 */
using Bybit.Net.Clients;
using Bybit.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;

public sealed class BybitOpenInterestGateway : IExchangeOpenInterestGateway
{
    /// <summary>
    /// Maximum rows per Bybit request; also sets the chunk span, so one chunk's buckets fit a
    /// single response.
    /// </summary>
    const int limit = 200;
    readonly BybitRestClient _rest;
    public CommonExchangeType ExchangeType => CommonExchangeType.Bybit;

    public bool Supports(CurrencyPair currencyPair) => currencyPair.ExchangeType == CommonExchangeType.Bybit && currencyPair.MarketType == MarketType.Futures;
    /// <summary>
    /// Keeps only the REST client from the tuple that ecc.Bybit returns for the PriceUpdater
    /// variant.
    /// </summary>
    public BybitOpenInterestGateway(ECC ecc)
    {
        (_rest, var _) = ecc.Bybit(ExchangeClientVariant.PriceUpdater, null);
    }

    public async Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(CurrencyPair currencyPair, string interval, CancellationToken cancellationToken = default)
    {
        // Normalize throws on blank or unknown text, so only the six mapped values or 1m, 2h, 6h
        // and 12h reach the mapping below.
        interval = OpenInterestIntervals.Normalize(interval);
        // 1m, 2h, 6h and 12h pass validation but have no Bybit mapping, so they yield an empty
        // list rather than an error.
        if (!TryToBybit(interval, out var bybitInterval))
        {
            return Array.Empty<OpenInterestPoint>();
        }

        var step = OpenInterestIntervals.GetDuration(interval);
        var now = DateTime.UtcNow;
        // Adding one step keeps the window at 30 days of buckets counting the current one. With
        // step 1h and now at 10:20, oldestRequested is 11:20 thirty days earlier. It floors to
        // 11:00, which is too early, so start moves up to 12:00.
        var oldestRequested = now - _maxHistoryRange + step;
        var start = OpenInterestIntervals.FloorToInterval(oldestRequested, interval);
        if (start < oldestRequested)
        {
            start += step;
        }

        var byBucket = new SortedDictionary<long, OpenInterestPoint>();
        // 199 steps, so a chunk with both endpoints inclusive covers at most 200 buckets, matching
        // limit.
        var chunkSpan = TimeSpan.FromTicks(step.Ticks * (limit - 1L));
        var chunkStart = start;
        while (chunkStart <= now)
        {
            var chunkEnd = chunkStart + chunkSpan;
            if (chunkEnd > now)
            {
                chunkEnd = now;
            }

            var result = await _rest.V5Api.ExchangeData.GetOpenInterestAsync(Category.Linear, currencyPair.Symbol, bybitInterval, startTime: chunkStart, endTime: chunkEnd, limit: limit, ct: cancellationToken).ConfigureAwait(false);
            if (!result.Success || result.Data == null)
            {
                throw new InvalidOperationException($"Bybit open interest history failed for {currencyPair.Symbol} at {interval}: {result.Error}");
            }

            foreach (var entry in result.Data.List)
            {
                var timestamp = entry.Timestamp.ToUniversalTime();
                var point = new OpenInterestPoint(OpenInterestIntervals.FloorToInterval(timestamp, interval), timestamp, entry.OpenInterest);
                // Keying by bucket ticks removes duplicates, with a later entry replacing an
                // earlier one in the same bucket, and keeps the output in ascending time order.
                byBucket[point.BucketTimestampUtc.Ticks] = point;
            }

            // The last chunk is clipped to now, so this ends the loop after it.
            if (chunkEnd >= now)
            {
                break;
            }

            // The next chunk starts one step after this end, so the boundary bucket is not
            // requested twice.
            chunkStart = chunkEnd.Add(step);
        }

        return byBucket.Values.ToArray();
    }

    public async Task<OpenInterestPoint?> GetCurrentAsync(CurrencyPair currencyPair, CancellationToken cancellationToken = default)
    {
        // Takes one five-minute row as the current reading and returns null when Bybit sends none.
        var result = await _rest.V5Api.ExchangeData.GetOpenInterestAsync(Category.Linear, currencyPair.Symbol, OpenInterestInterval.FiveMinutes, limit: 1, ct: cancellationToken).ConfigureAwait(false);
        if (!result.Success || result.Data == null)
        {
            throw new InvalidOperationException($"Bybit open interest failed for {currencyPair.Symbol}: {result.Error}");
        }

        var point = result.Data.List.FirstOrDefault();
        if (point == null)
        {
            return null;
        }

        var timestamp = point.Timestamp.ToUniversalTime();
        // The bucket is floored to one minute here, not to the five-minute interval used for the
        // request.
        return new OpenInterestPoint(OpenInterestIntervals.FloorToInterval(timestamp, "1m"), timestamp, point.OpenInterest);
    }

    static bool TryToBybit(string interval, out OpenInterestInterval bybitInterval)
    {
        switch (interval)
        {
            case "5m":
                bybitInterval = OpenInterestInterval.FiveMinutes;
                return true;
            case "15m":
                bybitInterval = OpenInterestInterval.FifteenMinutes;
                return true;
            case "30m":
                bybitInterval = OpenInterestInterval.ThirtyMinutes;
                return true;
            case "1h":
                bybitInterval = OpenInterestInterval.OneHour;
                return true;
            case "4h":
                bybitInterval = OpenInterestInterval.FourHours;
                return true;
            case "1d":
                bybitInterval = OpenInterestInterval.OneDay;
                return true;
            default:
                bybitInterval = default;
                return false;
        }
    }

    /// <summary>
    /// History window length used by GetHistoryAsync to choose its first bucket.
    /// </summary>
    static readonly TimeSpan _maxHistoryRange = TimeSpan.FromDays(30);
}
