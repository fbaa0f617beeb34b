/*
 * Opens the dedicated per-symbol socket for exchanges that have no shared all-symbol stream.
 * HandleGenericFundingSubscribeAsync checks for an existing subscription, rechecks under the
 * pair's semaphore, and dispatches through CreateSingleSymbolSubscriptionAsync.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

public sealed partial class FundingService
{
    /// <summary>단일 심볼 전용 소켓 구독(Bybit·OKX·Kucoin·Gate·Bitget). 페어별 SemaphoreSlim으로 중복 구독 방지.</summary>
    private async Task HandleGenericFundingSubscribeAsync(CurrencyPair currencyPair)
    {
        var key = KeyOf(currencyPair);
        // Fast path without the semaphore; the check is repeated under it because another caller
        // may finish subscribing in between.
        if (_pairSubscriptions.TryGetValue(key, out var existing) && existing != null)
            return;

        var gate = _pairLocks.GetOrAdd(key, _ => new SemaphoreSlim(1));
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_pairSubscriptions.TryGetValue(key, out existing) && existing != null)
                return;
            // A failed open stores null, which a later call treats as absent and retries.
            _pairSubscriptions[key] = await CreateSingleSymbolSubscriptionAsync(currencyPair).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Exceptions are logged, not rethrown, since callers discard this task.
            _logger.LogWarning(ex, "펀딩 스트림 구독 실패 | {Exchange}/{Symbol}",
                currencyPair.ExchangeType, currencyPair.Symbol);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Binance, MEXC and any other exchange get null because they are served by the shared stream
    /// instead.
    /// </summary>
    private Task<UpdateSubscription?> CreateSingleSymbolSubscriptionAsync(CurrencyPair currencyPair) =>
        currencyPair.ExchangeType switch
        {
            CommonExchangeType.Bybit => HandleBybitSubscriptionAsync(currencyPair),
            CommonExchangeType.OKX => HandleOkxSubscriptionAsync(currencyPair),
            CommonExchangeType.Kucoin => HandleKucoinSubscriptionAsync(currencyPair),
            CommonExchangeType.Gate => HandleGateIoSubscriptionAsync(currencyPair),
            CommonExchangeType.Bitget => HandleBitgetSubscriptionAsync(currencyPair),
            _ => Task.FromResult<UpdateSubscription?>(null)
        };
}
