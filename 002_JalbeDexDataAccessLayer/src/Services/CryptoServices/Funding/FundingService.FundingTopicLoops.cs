/*
 * Polls Gate.io perpetual funding over REST for the USDT- and BTC-settled markets, using the same
 * single-loop and shared-refresh pattern as the other polled exchanges. The loop runs while Gate
 * is wanted by the quotes stream or a Gate futures pair holds a reference; it fetches at once and
 * then every FundingPollInterval. Tickers are matched to pairs by contract name, and only
 * referenced pairs are written.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading.Tasks;
using GateIo.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

public sealed partial class FundingService
{
    private bool HasGateIoReferences()
    {
        foreach (var kvp in _refCounts)
        {
            if (kvp.Key.MarketType != MarketType.Futures) continue;
            if (kvp.Key.ExchangeType == CommonExchangeType.Gate && kvp.Value > 0) return true;
        }

        return false;
    }

    private bool ShouldRunGateIoLoop() => IsDesiredByQuotesStream(CommonExchangeType.Gate) || HasGateIoReferences();

    private void StartGateIoLoop()
    {
        lock (_gateIoLoopLock)
        {
            // The running flag under _gateIoLoopLock keeps a single loop; GateIoLoopAsync resets
            // it when it ends.
            if (_gateIoLoopRunning)
                return;
            _gateIoLoopRunning = true;
            _ = Task.Run(() => GateIoLoopAsync());
        }
    }

    private Task RefreshGateIoFundingAsync()
    {
        lock (_gateIoRefreshLock)
        {
            // Callers arriving while a fetch is in progress receive the same task.
            if (_gateIoRefreshTask != null && !_gateIoRefreshTask.IsCompleted)
                return _gateIoRefreshTask;
            _gateIoRefreshTask = FetchGateIoFundingAsync();
            return _gateIoRefreshTask;
        }
    }

    private async Task FetchGateIoFundingAsync()
    {
        try
        {
            var usdt = await _gateIoRestClient.PerpetualFuturesApi.ExchangeData.GetTickersAsync("usdt").ConfigureAwait(false);
            var btc = await _gateIoRestClient.PerpetualFuturesApi.ExchangeData.GetTickersAsync("btc").ConfigureAwait(false);

            // Failures are logged per settlement currency; a successful list is still applied when
            // the other call fails.
            if (!usdt.Success)
                _logger.LogWarning("Gate.io USDT 정산 펀딩 조회 실패 | {Error}", usdt.Error?.Message);
            if (!btc.Success)
                _logger.LogWarning("Gate.io BTC 정산 펀딩 조회 실패 | {Error}", btc.Error?.Message);

            if (usdt.Success && usdt.Data != null)
                foreach (var ticker in usdt.Data)
                    ApplyGateIoTicker(ticker);
            if (btc.Success && btc.Data != null)
                foreach (var ticker in btc.Data)
                    ApplyGateIoTicker(ticker);
        }
        catch (Exception ex)
        {
            // The exception is swallowed, so the loop stays alive for the next round.
            _logger.LogWarning(ex, "Gate.io 펀딩 갱신 오류");
        }
    }

    private void ApplyGateIoTicker(GateIoPerpTicker ticker)
    {
        var currencyPair = _exchangeInfoService.GetCurrencyPair(ticker.Contract, CommonExchangeType.Gate, MarketType.Futures);
        if (currencyPair == null || !IsSubscribed(currencyPair)) return;
        _fundingCache.TryGetValue(KeyOf(currencyPair), out var current);
        // The ticker's rate is stored as given, without the cached-rate fallback used for other
        // exchanges. The next funding time comes from the cache or the 00/08/16 UTC schedule, and
        // mark and index are kept from the cache.
        var rate = ticker.FundingRate;
        var nextUtc = current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll();
        Update(currencyPair, new FundingData(rate, nextUtc, current?.MarkPrice, current?.IndexPrice));
    }

    private async Task GateIoLoopAsync()
    {
        try
        {
            await RefreshGateIoFundingAsync().ConfigureAwait(false);
            while (ShouldRunGateIoLoop())
            {
                await Task.Delay(FundingPollInterval).ConfigureAwait(false);
                // Checked again after the delay, so the loop ends without a final fetch once
                // demand is gone.
                if (!ShouldRunGateIoLoop())
                    break;
                await RefreshGateIoFundingAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            lock (_gateIoLoopLock)
                _gateIoLoopRunning = false;
        }
    }
}
