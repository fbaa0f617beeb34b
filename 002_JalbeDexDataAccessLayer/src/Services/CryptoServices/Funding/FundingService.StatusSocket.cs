/*
 * Manages the single all-symbol socket per exchange, Binance mark prices and MEXC tickers, plus
 * the MEXC REST snapshot for the fields the MEXC ticker handler does not set.
 * EnsureMultiTopicSubscriptionAsync is idempotent: concurrent callers queue on the exchange's
 * semaphore, and only the first one with no stored subscription opens the stream. Stream events go
 * to HandleBinanceMarkPriceUpdate and HandleMexcTickerUpdate.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

public sealed partial class FundingService
{
    /// <summary>거래소별 전체 심볼 공통 소켓 1개 구독(Binance 마크가격, MEXC 티커).</summary>
    private async Task EnsureMultiTopicSubscriptionAsync(CommonExchangeType exchangeType)
    {
        // Fast path without waiting; repeated under the semaphore because another caller may have
        // opened the stream in between.
        if (_multiTopicSubscriptions.TryGetValue(exchangeType, out var existing) && existing != null)
            return;

        var gate = _multiTopicLocks.GetOrAdd(exchangeType, _ => new SemaphoreSlim(1));
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_multiTopicSubscriptions.TryGetValue(exchangeType, out existing) && existing != null)
                return;

            // Exchanges other than Binance and MEXC store null, leaving nothing to close later.
            var subscription = exchangeType switch
            {
                CommonExchangeType.Binance =>
                    await HandleBinanceMultiTopicSubscriptionAsync().ConfigureAwait(false),
                CommonExchangeType.Mexc =>
                    await HandleMexcMultiTopicSubscriptionAsync().ConfigureAwait(false),
                _ => null
            };
            // Null from a failed open is stored too, and the non-null checks above make the next
            // call try again.
            _multiTopicSubscriptions[exchangeType] = subscription;
        }
        catch (Exception ex)
        {
            // Exceptions are logged and the task completes normally, since Subscribe discards it.
            _logger.LogWarning(ex, "펀딩 공통 스트림 구독 실패 | {Exchange}", exchangeType);
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<UpdateSubscription?> HandleBinanceMultiTopicSubscriptionAsync()
    {
        // 1000 is passed as the update interval argument; each event delivers mark prices for
        // every symbol.
        var callResult = await _binanceSocketClient.UsdFuturesApi.ExchangeData.SubscribeToAllMarkPriceUpdatesAsync(
            1000,
            HandleBinanceMarkPriceUpdate).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("바이낸스 전체 마크가격 스트림 구독 실패 | {Error}", callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }

    private async Task<UpdateSubscription?> HandleMexcMultiTopicSubscriptionAsync()
    {
        var callResult = await _mexcSocketClient.FuturesApi.SubscribeToTickersUpdatesAsync(
            HandleMexcTickerUpdate).ConfigureAwait(false);
        if (!callResult.Success)
        {
            _logger.LogWarning("MEXC 전체 티커 스트림 구독 실패 | {Error}", callResult.Error?.Message);
            return null;
        }

        return callResult.Data;
    }

    /// <summary>MEXC REST 펀딩레이트·인덱스가격 스냅샷.</summary>
    private async Task HandleMexcFundingSubscriptionAsync(CurrencyPair currencyPair)
    {
        try
        {
            // With no usable environment there is no snapshot, and cached values stay as they
            // were.
            var env = GetPreferredEnvironment(currencyPair.ExchangeType);
            if (env == null) return;
            // A REST client is obtained on each call with the API-key variant for that
            // environment, not from the price-updater clients built in the constructor.
            var (restClient, _) = _ecc.Mexc(ExchangeClientVariant.ApiKey, env);
            // Both requests start before the await so they run concurrently; after Task.WhenAll,
            // reading .Result does not block.
            var t1 = restClient.FuturesApi.ExchangeData.GetFundingRateAsync(currencyPair.Symbol);
            var t2 = restClient.FuturesApi.ExchangeData.GetIndexPriceAsync(currencyPair.Symbol);
            await Task.WhenAll(t1, t2).ConfigureAwait(false);
            var fr = t1.Result;
            var ir = t2.Result;
            _fundingCache.TryGetValue(KeyOf(currencyPair), out var current);
            // Each field falls back on its own: a failed rate call keeps the cached rate and next
            // time, while a successful index call still updates the index. The cached mark price
            // is kept.
            var rate = fr.Success && fr.Data != null ? fr.Data.FundingRate : (current?.Rate ?? 0m);
            var nextUtc = fr.Success && fr.Data?.NextSettleTime != null
                ? NormalizeUtc(fr.Data.NextSettleTime.Value)
                : (current?.NextFundingTimeUtc ?? UtcNextFundingScheduleRoll());
            var index = ir.Success && ir.Data != null ? (decimal?)ir.Data.IndexPrice : current?.IndexPrice;
            var data = new FundingData(rate, nextUtc, current?.MarkPrice, index);
            Update(currencyPair, data);
            // The index is also copied onto the pair object, as the socket handlers do.
            if (index.HasValue)
                currencyPair.FuturesIndexPrice = index.Value;
        }
        catch (Exception ex)
        {
            // Errors are swallowed, which keeps the five-minute loop in StartPeriodicRefresh
            // running.
            _logger.LogWarning(ex, "멕스 펀딩 스냅샷 실패 | {Symbol}", currencyPair.Symbol);
        }
    }
}
