/*
 * Declares the funding service's shared state: the funding cache, two reference tables,
 * per-exchange and per-pair socket subscriptions with their semaphores, lock objects for the
 * polling loops and shared refresh tasks, the set of futures exchanges requested by the quotes
 * stream, and the notification batching state.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Primitives.Records;

public sealed partial class FundingService
{
    #region 필드
    /// <summary>펀딩 캐시, 구독 카운트 및 거래소별/페어별 구독 상태 관리 (ConcurrentDictionary)</summary>
    private readonly ConcurrentDictionary<CurrencyPairKey, FundingData> _fundingCache = new();
    /// <summary>
    /// Funding references per pair, counted by Subscribe and SubscribeFundingQuotesOnly;
    /// IsSubscribed and the polling loops read it.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPairKey, int> _refCounts = new();
    /// <summary>
    /// Per-pair socket references, counted only by Subscribe; reaching 0 closes a per-pair socket.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPairKey, int> _socketRefCounts = new();
    /// <summary>
    /// A null value marks a failed open; EnsureMultiTopicSubscriptionAsync treats it as absent and
    /// tries again.
    /// </summary>
    private readonly ConcurrentDictionary<CommonExchangeType, UpdateSubscription?> _multiTopicSubscriptions = new();
    private readonly ConcurrentDictionary<CommonExchangeType, SemaphoreSlim> _multiTopicLocks = new();
    /// <summary>
    /// As with the shared streams, null marks a failed per-pair open that a later subscribe
    /// retries.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPairKey, UpdateSubscription?> _pairSubscriptions = new();
    private readonly ConcurrentDictionary<CurrencyPairKey, SemaphoreSlim> _pairLocks = new();
    #endregion

    #region 필드

    #region 상태 및 동기화
    /// <summary>폴링 루프 실행 플래그 및 공유 갱신 작업 보호용 잠금</summary>
    private readonly object _bybitLoopLock = new();
    private readonly object _bitgetLoopLock = new();
    private readonly object _gateIoLoopLock = new();
    private readonly object _okxLoopLock = new();
    private readonly object _kucoinLoopLock = new();
    private readonly object _bybitRefreshLock = new();
    private readonly object _bitgetRefreshLock = new();
    private readonly object _gateIoRefreshLock = new();
    private readonly object _okxRefreshLock = new();
    #endregion

    #region 배치 동기화
    /// <summary>시세 스트림이 요구하는 선물 거래소 집합</summary>
    private ConcurrentDictionary<CommonExchangeType, byte> _quotesStreamFuturesExchanges = new();
    #endregion

    #region UI 알림 버퍼링 (500ms)
    private readonly object _notifierLock = new();
    /// <summary>
    /// A plain Dictionary, so every access must hold _notifierLock; keyed by pair, so each pair
    /// appears at most once per batch.
    /// </summary>
    private readonly Dictionary<CurrencyPairKey, CurrencyPair> _pendingNotifications = new();
    /// <summary>
    /// long.MinValue means no flush has happened yet, which sends the first notification
    /// immediately.
    /// </summary>
    private long _lastNotifierFlushTick = long.MinValue;
    #endregion

    #endregion
}
