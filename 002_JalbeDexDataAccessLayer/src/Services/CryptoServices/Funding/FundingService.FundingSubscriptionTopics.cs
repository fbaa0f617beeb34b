/*
 * Polls Bitget futures funding rates over REST with the same loop pattern as the Bybit code: one
 * loop guarded by a running flag and a shared in-flight refresh task. It fetches at once and then
 * every FundingPollInterval while Bitget is wanted by the quotes stream or referenced by a futures
 * pair. Each fetch requests tickers for three product types, USDT-, USDC- and coin-margined, and
 * passes every returned symbol to ApplyBitgetFundingRate, which writes only referenced pairs.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using BitgetProductTypeV2 = Bitget.Net.Enums.BitgetProductTypeV2;

public sealed partial class FundingService
{
    /// <summary>
    /// Scans every reference entry and returns true as soon as one Bitget futures pair has a count
    /// above zero.
    /// </summary>
    private bool HasBitgetReferences()
    {
        foreach (var kvp in _refCounts)
        {
            if (kvp.Key.MarketType != MarketType.Futures) continue;
            if (kvp.Key.ExchangeType == CommonExchangeType.Bitget && kvp.Value > 0) return true;
        }

        return false;
    }

    private bool ShouldRunBitgetLoop() => IsDesiredByQuotesStream(CommonExchangeType.Bitget) || HasBitgetReferences();

    private void StartBitgetLoop()
    {
        lock (_bitgetLoopLock)
        {
            // Only one loop at a time; the flag is cleared in BitgetLoopAsync's finally block.
            if (_bitgetLoopRunning)
                return;
            _bitgetLoopRunning = true;
            _ = Task.Run(() => BitgetLoopAsync());
        }
    }

    private Task RefreshBitgetFundingAsync()
    {
        lock (_bitgetRefreshLock)
        {
            // A refresh already running is shared, so the loop and a one-shot request never call
            // the three endpoints twice at once.
            if (_bitgetRefreshTask != null && !_bitgetRefreshTask.IsCompleted)
                return _bitgetRefreshTask;
            _bitgetRefreshTask = FetchBitgetFundingAsync();
            return _bitgetRefreshTask;
        }
    }

    private async Task FetchBitgetFundingAsync()
    {
        try
        {
            // The three calls run one after another; an exception thrown by any of them skips the
            // rest and is logged by the catch below.
            var usdt = await _bitgetRestClient.FuturesApiV2.ExchangeData.GetTickersAsync(BitgetProductTypeV2.UsdtFutures).ConfigureAwait(false);
            var usdc = await _bitgetRestClient.FuturesApiV2.ExchangeData.GetTickersAsync(BitgetProductTypeV2.UsdcFutures).ConfigureAwait(false);
            var coin = await _bitgetRestClient.FuturesApiV2.ExchangeData.GetTickersAsync(BitgetProductTypeV2.CoinFutures).ConfigureAwait(false);

            // Each product type is logged and applied on its own, so one failed call still lets
            // the other lists update the cache.
            if (!usdt.Success)
                _logger.LogWarning("Bitget USDT 선물 펀딩 조회 실패 | {Error}", usdt.Error?.Message);
            if (!usdc.Success)
                _logger.LogWarning("Bitget USDC 선물 펀딩 조회 실패 | {Error}", usdc.Error?.Message);
            if (!coin.Success)
                _logger.LogWarning("Bitget 코인 선물 펀딩 조회 실패 | {Error}", coin.Error?.Message);

            if (usdt.Success && usdt.Data != null)
                foreach (var ticker in usdt.Data)
                    ApplyBitgetFundingRate(ticker.Symbol, ticker.FundingRate);
            if (usdc.Success && usdc.Data != null)
                foreach (var ticker in usdc.Data)
                    ApplyBitgetFundingRate(ticker.Symbol, ticker.FundingRate);
            if (coin.Success && coin.Data != null)
                foreach (var ticker in coin.Data)
                    ApplyBitgetFundingRate(ticker.Symbol, ticker.FundingRate);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Bitget 펀딩 갱신 오류");
        }
    }

    /// <summary>
    /// Only the rate comes from the ticker. The next funding time is the cached value or, for a
    /// pair not yet cached, the next 00, 08 or 16 UTC slot. Mark and index stay as cached.
    /// </summary>
    private void ApplyBitgetFundingRate(string symbol, decimal? fundingRate)
    {
        var currencyPair = _exchangeInfoService.GetCurrencyPair(symbol, CommonExchangeType.Bitget, MarketType.Futures);
        if (currencyPair == null || !IsSubscribed(currencyPair)) return;
        _fundingCache.TryGetValue(KeyOf(currencyPair), out var current);
        // Example: a null rate with no cache entry stores 0.
        var rate = fundingRate ?? current?.Rate ?? 0m;
        var nextUtc = current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll();
        Update(currencyPair, new FundingData(rate, nextUtc, current?.MarkPrice, current?.IndexPrice));
    }

    private async Task BitgetLoopAsync()
    {
        try
        {
            // The first refresh runs before any wait, so newly wanted pairs get data at once.
            await RefreshBitgetFundingAsync().ConfigureAwait(false);
            while (ShouldRunBitgetLoop())
            {
                await Task.Delay(FundingPollInterval).ConfigureAwait(false);
                if (!ShouldRunBitgetLoop())
                    break;
                await RefreshBitgetFundingAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            lock (_bitgetLoopLock)
                _bitgetLoopRunning = false;
        }
    }
}
