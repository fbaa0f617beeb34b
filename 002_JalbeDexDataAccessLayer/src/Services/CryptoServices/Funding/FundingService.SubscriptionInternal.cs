/*
 * Polls OKX funding rates over REST with the single-loop, shared-refresh pattern used for Bybit,
 * Bitget and Gate.io. The loop runs while OKX is wanted by the quotes stream or any OKX futures
 * pair holds a reference; it fetches at once and then every FundingPollInterval. Each fetch
 * requests funding rates with a null argument and merges every entry with cached values, writing
 * only referenced pairs.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using OKX.Net.Objects.Public;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

public sealed partial class FundingService
{
    private bool HasOkxReferences()
    {
        foreach (var kvp in _refCounts)
        {
            if (kvp.Key.MarketType != MarketType.Futures) continue;
            if (kvp.Key.ExchangeType == CommonExchangeType.OKX && kvp.Value > 0) return true;
        }

        return false;
    }

    private bool ShouldRunOkxLoop() => IsDesiredByQuotesStream(CommonExchangeType.OKX) || HasOkxReferences();

    private void StartOkxLoop()
    {
        lock (_okxLoopLock)
        {
            // The running flag under _okxLoopLock keeps a single loop; OkxLoopAsync clears it in
            // finally.
            if (_okxLoopRunning)
                return;
            _okxLoopRunning = true;
            _ = Task.Run(() => OkxLoopAsync());
        }
    }

    private Task RefreshOkxFundingAsync()
    {
        lock (_okxRefreshLock)
        {
            // An unfinished fetch is shared with any caller, including RequestFundingRefresh.
            if (_okxRefreshTask != null && !_okxRefreshTask.IsCompleted)
                return _okxRefreshTask;
            _okxRefreshTask = FetchOkxFundingAsync();
            return _okxRefreshTask;
        }
    }

    private async Task FetchOkxFundingAsync()
    {
        try
        {
            var callResult = await _okxRestClient.UnifiedApi.ExchangeData.GetFundingRatesAsync(null).ConfigureAwait(false);
            if (!callResult.Success || callResult.Data == null)
            {
                _logger.LogWarning("OKX 펀딩레이트 조회 실패 | {Error}", callResult.Error?.Message);
                return;
            }

            foreach (var fundingRate in callResult.Data)
                ApplyOkxFundingRate(fundingRate);
        }
        catch (Exception ex)
        {
            // Logged and swallowed so the loop continues.
            _logger.LogWarning(ex, "OKX 펀딩 갱신 오류");
        }
    }

    private void ApplyOkxFundingRate(OKXFundingRate fundingRate)
    {
        var currencyPair = _exchangeInfoService.GetCurrencyPair(fundingRate.Symbol, CommonExchangeType.OKX, MarketType.Futures);
        if (currencyPair == null || !IsSubscribed(currencyPair)) return;
        _fundingCache.TryGetValue(KeyOf(currencyPair), out var current);
        // The rate falls back to the cached rate and then to 0.
        var rate = fundingRate.FundingRate ?? current?.Rate ?? 0m;
        // NextFundingTime is a non-nullable DateTime here, so default(DateTime) marks a missing
        // value, which falls back to the cache and then to the 00/08/16 UTC schedule.
        var nextUtc = fundingRate.NextFundingTime != default(DateTime)
            ? NormalizeUtc(fundingRate.NextFundingTime)
            : current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll();
        Update(currencyPair, new FundingData(rate, nextUtc, current?.MarkPrice, current?.IndexPrice));
    }

    private async Task OkxLoopAsync()
    {
        try
        {
            await RefreshOkxFundingAsync().ConfigureAwait(false);
            while (ShouldRunOkxLoop())
            {
                await Task.Delay(FundingPollInterval).ConfigureAwait(false);
                // Checked again after the wait, so the loop exits without one more call once
                // demand ends.
                if (!ShouldRunOkxLoop())
                    break;
                await RefreshOkxFundingAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            lock (_okxLoopLock)
                _okxLoopRunning = false;
        }
    }
}
