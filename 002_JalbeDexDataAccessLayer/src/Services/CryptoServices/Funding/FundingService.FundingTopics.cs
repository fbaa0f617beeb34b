/*
 * Refreshes KuCoin futures funding one pair at a time over REST. The loop depends only on KuCoin
 * futures references, not on the quotes stream, and it has no shared refresh task. Each round
 * walks the reference table and requests the contract for each referenced pair in turn. The
 * contract's funding fee rate and next funding time are merged with cached values and written
 * through Update.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

public sealed partial class FundingService
{
    private bool HasKucoinReferences()
    {
        foreach (var kvp in _refCounts)
        {
            if (kvp.Key.MarketType != MarketType.Futures) continue;
            if (kvp.Key.ExchangeType == CommonExchangeType.Kucoin && kvp.Value > 0) return true;
        }

        return false;
    }

    private bool ShouldRunKucoinLoop() => HasKucoinReferences();

    private void StartKucoinLoop()
    {
        lock (_kucoinLoopLock)
        {
            // The flag under _kucoinLoopLock keeps a single loop and is cleared when
            // KucoinLoopAsync finishes.
            if (_kucoinLoopRunning)
                return;
            _kucoinLoopRunning = true;
            _ = Task.Run(() => KucoinLoopAsync());
        }
    }

    /// <summary>KuCoin은 참조 중인 페어마다 계약 REST로 펀딩을 갱신합니다.</summary>
    private async Task RefreshKucoinFundingAsync()
    {
        try
        {
            // Enumerating the ConcurrentDictionary while other callers subscribe or unsubscribe is
            // allowed; changes made during the walk may or may not be seen.
            foreach (var kvp in _refCounts)
            {
                if (kvp.Key.MarketType != MarketType.Futures) continue;
                if (kvp.Key.ExchangeType != CommonExchangeType.Kucoin || kvp.Value <= 0) continue;
                var currencyPair = _exchangeInfoService.GetCurrencyPair(kvp.Key);
                if (currencyPair == null) continue;
                // Calls run in sequence; an exception from one pair ends this round, and the
                // remaining pairs wait for the next round 25 s later.
                await FetchKucoinContractFundingAsync(currencyPair).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "KuCoin 펀딩 갱신 오류");
        }
    }

    private async Task FetchKucoinContractFundingAsync(CurrencyPair currencyPair)
    {
        var callResult = await _kucoinRestClient.FuturesApi.ExchangeData.GetContractAsync(currencyPair.Symbol).ConfigureAwait(false);
        if (!callResult.Success || callResult.Data == null) return;
        // Checked after the await because the last reference may have been released while the
        // request was in flight.
        if (!IsSubscribed(currencyPair)) return;
        var contract = callResult.Data;
        _fundingCache.TryGetValue(KeyOf(currencyPair), out var current);
        // The rate falls back to the cache and then to 0; the next time falls back to the cache
        // and then to the 00/08/16 UTC schedule.
        var rate = contract.FundingFeeRate ?? current?.Rate ?? 0m;
        var nextUtc = contract.NextFundingRateTime.HasValue
            ? NormalizeUtc(contract.NextFundingRateTime.Value)
            : current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll();
        Update(currencyPair, new FundingData(rate, nextUtc, current?.MarkPrice, current?.IndexPrice));
    }

    private async Task KucoinLoopAsync()
    {
        try
        {
            await RefreshKucoinFundingAsync().ConfigureAwait(false);
            while (ShouldRunKucoinLoop())
            {
                await Task.Delay(FundingPollInterval).ConfigureAwait(false);
                if (!ShouldRunKucoinLoop())
                    break;
                await RefreshKucoinFundingAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            lock (_kucoinLoopLock)
                _kucoinLoopRunning = false;
        }
    }
}
