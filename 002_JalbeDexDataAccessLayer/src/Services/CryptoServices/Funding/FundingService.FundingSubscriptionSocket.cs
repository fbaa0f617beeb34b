/*
 * Polls Bybit linear funding over REST and writes the results into the funding cache. At most one
 * background loop runs per service. It runs while Bybit is wanted by the quotes stream or any
 * Bybit futures pair holds a reference, refreshing at once and then every FundingPollInterval.
 * Refresh requests from the loop and from RequestFundingRefresh share one in-flight fetch, which
 * lists all linear tickers in a single call and updates only the pairs that still hold a
 * reference.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using BybitCategory = Bybit.Net.Enums.Category;

public sealed partial class FundingService
{
    /// <summary>
    /// Scans every reference entry and returns true as soon as one Bybit futures pair has a count
    /// above zero.
    /// </summary>
    private bool HasBybitReferences()
    {
        foreach (var kvp in _refCounts)
        {
            if (kvp.Key.MarketType != MarketType.Futures) continue;
            if (kvp.Key.ExchangeType == CommonExchangeType.Bybit && kvp.Value > 0) return true;
        }

        return false;
    }

    private bool ShouldRunBybitLoop() => IsDesiredByQuotesStream(CommonExchangeType.Bybit) || HasBybitReferences();

    private void StartBybitLoop()
    {
        lock (_bybitLoopLock)
        {
            // The running flag, read and set under _bybitLoopLock, keeps at most one loop alive;
            // BybitLoopAsync clears it in its finally block.
            if (_bybitLoopRunning)
                return;
            _bybitLoopRunning = true;
            _ = Task.Run(() => BybitLoopAsync());
        }
    }

    /// <summary>진행 중인 Bybit 갱신이 있으면 그 작업을 공유합니다.</summary>
    private Task RefreshBybitFundingAsync()
    {
        lock (_bybitRefreshLock)
        {
            // Returning the unfinished task lets a caller await the fetch already under way
            // instead of issuing a second identical request.
            if (_bybitRefreshTask != null && !_bybitRefreshTask.IsCompleted)
                return _bybitRefreshTask;
            _bybitRefreshTask = FetchBybitFundingAsync();
            return _bybitRefreshTask;
        }
    }

    private async Task FetchBybitFundingAsync()
    {
        try
        {
            var callResult = await _bybitRestClient.V5Api.ExchangeData.GetLinearInverseTickersAsync(BybitCategory.Linear)
                .ConfigureAwait(false);
            if (!callResult.Success || callResult.Data?.List == null)
            {
                _logger.LogWarning("Bybit 펀딩 티커 조회 실패 | {Error}", callResult.Error?.Message);
                return;
            }

            foreach (var ticker in callResult.Data.List)
            {
                var currencyPair = _exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Bybit, MarketType.Futures);
                // Symbols that map to no known pair, or to a pair with no live reference, are
                // skipped.
                if (currencyPair == null || !IsSubscribed(currencyPair)) continue;
                _fundingCache.TryGetValue(KeyOf(currencyPair), out var current);
                // The rate falls back from the ticker to the cached value and then to 0, so a
                // ticker without FundingRate keeps a cached 0.0001. The next time falls back from
                // the ticker to the cache and then to the 00/08/16 UTC schedule. Mark and index
                // are carried over from the cache unchanged.
                var rate = ticker.FundingRate ?? current?.Rate ?? 0m;
                var nextUtc = ticker.NextFundingTime.HasValue
                    ? NormalizeUtc(ticker.NextFundingTime.Value)
                    : current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll();
                Update(currencyPair, new FundingData(rate, nextUtc, current?.MarkPrice, current?.IndexPrice));
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the polling loop keeps running.
            _logger.LogWarning(ex, "Bybit 펀딩 갱신 오류");
        }
    }

    private async Task BybitLoopAsync()
    {
        try
        {
            await RefreshBybitFundingAsync().ConfigureAwait(false);
            // The condition is checked again after the 25 s wait, so a loop whose last reason to
            // run vanished during the wait exits without another fetch.
            while (ShouldRunBybitLoop())
            {
                await Task.Delay(FundingPollInterval).ConfigureAwait(false);
                if (!ShouldRunBybitLoop())
                    break;
                await RefreshBybitFundingAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            lock (_bybitLoopLock)
                _bybitLoopRunning = false;
        }
    }
}
