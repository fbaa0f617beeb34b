/*
 * Public entry points that count references to futures pairs and start or stop the data sources
 * behind them. Subscribe counts both a funding reference and a socket reference;
 * SubscribeFundingQuotesOnly counts only the funding reference. For polled exchanges, the first
 * funding reference starts the REST loop. Binance and MEXC share one all-symbol stream, and MEXC
 * also gets a REST snapshot refreshed every five minutes. Other exchanges open a per-pair socket
 * on the first socket reference. Releases decrement with compare-and-swap loops and tear down the
 * socket or shared stream when a count reaches zero. SyncQuotesStreamFuturesSubscriptions keeps a
 * separate set of exchanges whose loops and streams stay up regardless of pair references.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

public sealed partial class FundingService
{
    public void Subscribe(CurrencyPair currencyPair)
    {
        // Non-futures pairs and exchanges outside the price updater list are ignored and never get
        // a count.
        if (!IsFundingEligible(currencyPair)) return;
        var key = KeyOf(currencyPair);
        // AddOrUpdate makes concurrent increments atomic, and the returned value tells whether
        // this caller was the first.
        var refCount = _refCounts.AddOrUpdate(key, 1, (_, c) => c + 1);
        var socketCount = _socketRefCounts.AddOrUpdate(key, 1, (_, c) => c + 1);
        if (IsPerpetualTopicExchange(currencyPair.ExchangeType))
        {
            // Called on every subscribe; it returns at once when the stream already exists and
            // retries after a failed open.
            _ = EnsureMultiTopicSubscriptionAsync(currencyPair.ExchangeType);
            // The shared MEXC ticker handler only takes the mark price, so the rate, next time and
            // index come from REST, once now and then every five minutes while referenced.
            if (refCount == 1 && currencyPair.ExchangeType == CommonExchangeType.Mexc)
            {
                _ = HandleMexcFundingSubscriptionAsync(currencyPair);
                StartPeriodicRefresh(currencyPair, HandleMexcFundingSubscriptionAsync);
            }
        }
        else if (socketCount == 1)
            _ = HandleGenericFundingSubscribeAsync(currencyPair);
        // Only the first funding reference starts polling, and the loop stops by itself once no
        // reference or quotes-stream demand remains. A pair added while the loop is already
        // running waits for the loop's next round, up to 25 s.
        if (refCount == 1)
        {
            EnsureRestPollLoop(currencyPair);
        }
    }

    /// <summary>차트 FR 페인 전용 구독입니다.<br/>
    /// 페어 단위 소켓 참조(<see cref="_socketRefCounts"/>) 없이 펀딩 참조만 늘립니다.</summary>
    public void SubscribeFundingQuotesOnly(CurrencyPair currencyPair)
    {
        if (!IsFundingEligible(currencyPair)) return;

        var key = KeyOf(currencyPair);
        var refCount = _refCounts.AddOrUpdate(key, 1, (_, c) => c + 1);
        if (IsPerpetualTopicExchange(currencyPair.ExchangeType))
        {
            _ = EnsureMultiTopicSubscriptionAsync(currencyPair.ExchangeType);
            if (refCount == 1 && currencyPair.ExchangeType == CommonExchangeType.Mexc)
            {
                _ = HandleMexcFundingSubscriptionAsync(currencyPair);
                StartPeriodicRefresh(currencyPair, HandleMexcFundingSubscriptionAsync);
            }
        }

        // Unlike Subscribe, this also requests an immediate refresh, so the caller does not wait
        // up to 25 s when the loop was already running.
        if (refCount == 1)
        {
            EnsureRestPollLoop(currencyPair);
            RequestFundingRefresh(currencyPair);
        }
    }

    public void SyncQuotesStreamFuturesSubscriptions(IReadOnlyList<MarketSubscriptionDto> desired)
    {
        // A fresh set is built and then swapped in by one reference assignment, so
        // IsDesiredByQuotesStream never sees a half-built set.
        var next = new ConcurrentDictionary<CommonExchangeType, byte>();
        foreach (var last in desired)
        {
            // Only entries whose market index equals the futures index are kept. Entries whose
            // exchange index cannot be mapped, or whose exchange is not enabled, are skipped, and
            // TryAdd collapses duplicates.
            if (last.MarketType != WatchlistMarketSubscriptionMapper.MapMarketTypeToServerIndex(MarketType.Futures))
                continue;
            if (!WatchlistMarketSubscriptionMapper.TryMapServerIndexToExchange(last.Exchange, out var ex))
                continue;
            if (!IsExchangeEnabled(ex))
                continue;
            next.TryAdd(ex, 0);
        }

        // Exchanges are only started here. Those dropped from the set are not closed by this
        // method, but their polling loops stop on their next check and UnsubscribeExchangeWorker
        // reads the new set.
        _quotesStreamFuturesExchanges = next;
        foreach (var hit in next)
            EnsurePerpetualWatchlistTopic(hit.Key);
    }

    private bool IsDesiredByQuotesStream(CommonExchangeType ex) => _quotesStreamFuturesExchanges.ContainsKey(ex);

    private void EnsurePerpetualWatchlistTopic(CommonExchangeType ex)
    {
        // KuCoin and any exchange not listed have no case, so the quotes stream starts nothing for
        // them.
        switch (ex)
        {
            case CommonExchangeType.Binance:
            case CommonExchangeType.Mexc:
                _ = EnsureMultiTopicSubscriptionAsync(ex);
                break;
            case CommonExchangeType.Bybit:
                StartBybitLoop();
                break;
            case CommonExchangeType.Bitget:
                StartBitgetLoop();
                break;
            case CommonExchangeType.Gate:
                StartGateIoLoop();
                break;
            case CommonExchangeType.OKX:
                StartOkxLoop();
                break;
        }
    }

    /// <summary>거래소별 펀딩 스냅샷을 백그라운드에서 한 번 갱신합니다.</summary>
    private void RequestFundingRefresh(CurrencyPair currencyPair)
    {
        // Fire and forget: the caller returns at once, and failures are logged only at debug
        // level. Bybit, Bitget, Gate and OKX join any fetch already running, while KuCoin fetches
        // just this pair.
        _ = Task.Run(async () =>
        {
            try
            {
                switch (currencyPair.ExchangeType)
                {
                    case CommonExchangeType.Bybit:
                        await RefreshBybitFundingAsync().ConfigureAwait(false);
                        break;
                    case CommonExchangeType.Bitget:
                        await RefreshBitgetFundingAsync().ConfigureAwait(false);
                        break;
                    case CommonExchangeType.Gate:
                        await RefreshGateIoFundingAsync().ConfigureAwait(false);
                        break;
                    case CommonExchangeType.OKX:
                        await RefreshOkxFundingAsync().ConfigureAwait(false);
                        break;
                    case CommonExchangeType.Kucoin:
                        await FetchKucoinContractFundingAsync(currencyPair).ConfigureAwait(false);
                        break;
                    case CommonExchangeType.Binance:
                    case CommonExchangeType.Mexc:
                        // Binance gets no REST call; only the shared stream is ensured, and its
                        // data arrive through HandleBinanceMarkPriceUpdate.
                        await EnsureMultiTopicSubscriptionAsync(currencyPair.ExchangeType).ConfigureAwait(false);
                        if (currencyPair.ExchangeType == CommonExchangeType.Mexc)
                            await HandleMexcFundingSubscriptionAsync(currencyPair).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "펀딩 단발 갱신 실패 | {Exchange}/{Symbol}",
                    currencyPair.ExchangeType, currencyPair.Symbol);
            }
        });
    }

    public void Unsubscribe(CurrencyPair currencyPair)
    {
        if (!IsFundingEligible(currencyPair)) return;
        var key = KeyOf(currencyPair);
        // A pair with no socket reference returns here without touching its funding reference, so
        // references taken with SubscribeFundingQuotesOnly are released only through
        // UnsubscribeFundingQuotesOnly.
        if (!_socketRefCounts.TryGetValue(key, out var current) || current == 0) return;

        // Compare-and-swap loop: TryUpdate succeeds only if the count still equals the value read,
        // otherwise the loop rereads and retries. Example: two callers read 2; one writes 1, the
        // other's TryUpdate fails, rereads 1 and writes 0.
        while (_socketRefCounts.TryGetValue(key, out current))
        {
            if (current == 0)
            {
                _socketRefCounts.TryRemove(key, out _);
                break;
            }

            var next = current - 1;
            if (_socketRefCounts.TryUpdate(key, next, current))
            {
                // Removing by key and value deletes the entry only if it is still 0, so a
                // Subscribe that raised the count in the meantime keeps both its entry and its
                // socket.
                if (next == 0 && _socketRefCounts.TryRemove(KeyValuePair.Create(key, next)))
                {
                    // Shared-stream exchanges have no per-pair socket; their stream is handled by
                    // the funding-reference release below.
                    if (!IsPerpetualTopicExchange(currencyPair.ExchangeType))
                        _ = UnsubscribeGenericFundingAsync(currencyPair);
                }

                break;
            }
        }

        // The funding reference is released after the socket reference, matching the two
        // increments in Subscribe.
        DecrementRefCountAndUnsubscribeIfZero(currencyPair);
    }

    /// <summary>차트 FR 페인 소멸 시 펀딩 참조만 줄임.</summary>
    public void UnsubscribeFundingQuotesOnly(CurrencyPair currencyPair)
    {
        if (!IsFundingEligible(currencyPair)) return;
        DecrementRefCountAndUnsubscribeIfZero(currencyPair);
    }

    private static bool IsFundingEligible(CurrencyPair currencyPair) =>
        currencyPair.MarketType == MarketType.Futures && IsExchangeEnabled(currencyPair.ExchangeType);

    private void DecrementRefCountAndUnsubscribeIfZero(CurrencyPair currencyPair)
    {
        var key = KeyOf(currencyPair);
        // Same compare-and-swap pattern as the socket count: a missing key means there is nothing
        // to release, and a leftover 0 entry is simply removed.
        while (_refCounts.TryGetValue(key, out var current))
        {
            if (current == 0)
            {
                _refCounts.TryRemove(key, out _);
                return;
            }

            var next = current - 1;
            if (_refCounts.TryUpdate(key, next, current))
            {
                if (next == 0 && _refCounts.TryRemove(KeyValuePair.Create(key, next)))
                {
                    // Runs once per drop to zero, only for the caller whose conditional removal
                    // succeeded. For per-pair exchanges this may follow a close already started by
                    // Unsubscribe; the second close finds nothing in _pairSubscriptions and does
                    // nothing.
                    UnsubscribeExchangeWorker(currencyPair);
                }

                return;
            }
        }
    }

    /// <summary>첫 참조 시 거래소별 REST 폴링 루프를 기동합니다.</summary>
    private void EnsureRestPollLoop(CurrencyPair currencyPair)
    {
        // Binance and MEXC have no REST loop; their data come from the shared stream and, for
        // MEXC, from the periodic snapshot.
        switch (currencyPair.ExchangeType)
        {
            case CommonExchangeType.Bybit:
                StartBybitLoop();
                break;
            case CommonExchangeType.Bitget:
                StartBitgetLoop();
                break;
            case CommonExchangeType.Gate:
                StartGateIoLoop();
                break;
            case CommonExchangeType.OKX:
                StartOkxLoop();
                break;
            case CommonExchangeType.Kucoin:
                StartKucoinLoop();
                break;
        }
    }

    /// <summary>마지막 참조가 해제되면 공통 스트림(수요가 없을 때) 또는 페어 전용 소켓을 닫습니다.</summary>
    private void UnsubscribeExchangeWorker(CurrencyPair currencyPair)
    {
        if (IsPerpetualTopicExchange(currencyPair.ExchangeType))
        {
            // The shared stream stays open while the quotes stream wants the exchange or any other
            // pair of that exchange is still referenced.
            if (!PerpetualExchangeHasWatchlistRequests(currencyPair.ExchangeType))
                _ = UnsubscribeMultiTopicAsync(currencyPair.ExchangeType);
        }
        else
        {
            _ = UnsubscribeGenericFundingAsync(currencyPair);
        }
    }

    private bool PerpetualExchangeHasWatchlistRequests(CommonExchangeType exchangeType)
    {
        // Quotes-stream demand alone keeps the stream, before the reference table is scanned.
        if (IsDesiredByQuotesStream(exchangeType)) return true;
        foreach (var kvp in _refCounts)
        {
            if (kvp.Key.MarketType != MarketType.Futures) continue;
            if (kvp.Key.ExchangeType == exchangeType && kvp.Value > 0) return true;
        }

        return false;
    }

    private async Task UnsubscribeMultiTopicAsync(CommonExchangeType exchangeType)
    {
        // Takes the subscribe's per-exchange semaphore, so a stream still being opened is stored
        // first and closed here.
        var gate = _multiTopicLocks.GetOrAdd(exchangeType, _ => new SemaphoreSlim(1));
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // The entry is removed before the close, so an EnsureMultiTopicSubscriptionAsync
            // waiting on the same semaphore opens a new stream afterwards instead of finding the
            // closing one.
            if (_multiTopicSubscriptions.TryRemove(exchangeType, out var sub) && sub != null)
            {
                try
                {
                    await sub.CloseAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Close failures are logged; the entry is already gone either way.
                    _logger.LogWarning(ex, "펀딩 공통 스트림 구독 해제 실패 | {Exchange}", exchangeType);
                }
            }
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>단일 심볼 전용 소켓 해제.</summary>
    private async Task UnsubscribeGenericFundingAsync(CurrencyPair currencyPair)
    {
        // Takes the subscribe's per-pair semaphore, so a socket still being opened is stored first
        // and closed here.
        var gate = _pairLocks.GetOrAdd(KeyOf(currencyPair), _ => new SemaphoreSlim(1));
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // A null entry left by a failed open is removed without a close call.
            if (_pairSubscriptions.TryRemove(KeyOf(currencyPair), out var sub) && sub != null)
            {
                try
                {
                    await sub.CloseAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "펀딩 개별 스트림 구독 해제 실패 | {Exchange}/{Symbol}",
                        currencyPair.ExchangeType, currencyPair.Symbol);
                }
            }
        }
        finally
        {
            gate.Release();
        }
    }
}
