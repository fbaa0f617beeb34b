/*
 * Stores funding snapshots in the shared cache and batches the resulting watchlist change
 * notifications into 500 ms windows. Update writes the cache for every pair, but queues a
 * notification only for pairs with a live reference. The first notification after a quiet window
 * is flushed at once on the calling thread; later ones inside the window wait for a one-shot
 * timer. The pending set, the last flush tick and the timer are read and written only under
 * _notifierLock, while _watchlistNotifier.Modified is called only after that lock has been
 * released.
 */
#pragma warning disable CS1591
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

public sealed partial class FundingService
{
    /// <summary>
    /// True only while the pair's funding reference count is above zero; a missing key counts as
    /// unsubscribed.
    /// </summary>
    private bool IsSubscribed(CurrencyPair currencyPair) =>
        _refCounts.TryGetValue(KeyOf(currencyPair), out var count) && count > 0;

    private void Update(CurrencyPair currencyPair, FundingData data)
    {
        // The cache is written even for unreferenced pairs; only the notification depends on a
        // live reference.
        _fundingCache[KeyOf(currencyPair)] = data;
        if (IsSubscribed(currencyPair))
            BumpFundingQuotesNotifierAfterHydrate(currencyPair);
    }

    /// <summary>
    /// 변경 알림을 500ms 윈도로 묶습니다. 윈도가 지났으면 즉시 내보내고, 아니면 남은 시간 뒤 타이머로 내보냅니다.
    /// </summary>
    private void BumpFundingQuotesNotifierAfterHydrate(CurrencyPair currencyPair)
    {
        List<CurrencyPair>? first = null;
        lock (_notifierLock)
        {
            // Keyed by pair, so repeated updates for one pair inside a window collapse into one
            // notification.
            _pendingNotifications[KeyOf(currencyPair)] = currencyPair;
            var now = Environment.TickCount64;
            // 첫 통지는 기본값(Int64.MinValue)이므로 즉시 내보냅니다.
            var windowAge = _lastNotifierFlushTick == long.MinValue ? long.MaxValue : now - _lastNotifierFlushTick;
            // Example: last flush at tick 10,000 and now 10,200 gives an age of 200, below 500, so
            // nothing is sent and a 300 ms timer is armed unless one is already pending; at 10,600
            // the age is 600 and the batch is flushed immediately.
            if (windowAge >= NotifierWindowMs)
                first = FlushFundingNotifierBatchUnderLockLocked();
            else if (_notifierTimer == null)
            {
                // windowAge is below 500 in this branch, so the int cast cannot overflow; Math.Max
                // keeps the due time at 1 ms or more.
                var waitMs = Math.Max(1, NotifierWindowMs - (int)windowAge);
                // A due time with a Timeout.Infinite period makes the timer fire once; its
                // callback flushes whatever has gathered by then.
                _notifierTimer = new Timer(OnFundingNotifierTimer, null, waitMs, Timeout.Infinite);
            }
        }

        // Notifications are sent after the lock is released, so Modified handlers run without
        // holding _notifierLock.
        if (first != null)
            RunFundingNotifierBurstWorkers(first);
    }

    /// <summary>
    /// Timer path, reached from both timer callbacks: drops the fired timer, then flushes the
    /// pending set if it is not empty.
    /// </summary>
    private void CompleteFundingNotifierTail()
    {
        List<CurrencyPair>? toFlush = null;
        lock (_notifierLock)
        {
            _notifierTimer?.Dispose();
            _notifierTimer = null;
            if (_pendingNotifications.Count == 0)
                return;
            toFlush = FlushFundingNotifierBatchUnderLockLocked();
        }

        if (toFlush != null)
            RunFundingNotifierBurstWorkers(toFlush);
    }

    /// <summary>대기 집합을 꺼내고 윈도 시작 시각을 갱신합니다. 호출자는 잠금을 보유해야 합니다.</summary>
    private List<CurrencyPair>? FlushFundingNotifierBatchUnderLockLocked()
    {
        // Null means there is nothing to send, and callers treat it as no work.
        if (_pendingNotifications.Count == 0)
            return null;

        var all = _pendingNotifications.Values.ToList();
        _pendingNotifications.Clear();
        // The window is measured from the last flush, not from the last enqueue, so the next
        // immediate send can happen at the earliest 500 ms after this batch.
        _lastNotifierFlushTick = Environment.TickCount64;
        // Any armed timer is cancelled because the items it was waiting for are being taken now.
        _notifierTimer?.Dispose();
        _notifierTimer = null;
        return all;
    }

    /// <summary>잠금 밖에서 알림을 보내고, 그 사이 쌓인 대기 항목은 윈도 경과 여부에 따라 이어서 보내거나 타이머에 넘깁니다.</summary>
    private void RunFundingNotifierBurstWorkers(List<CurrencyPair> first)
    {
        List<CurrencyPair>? batch = first;
        // After each batch the pending set is rechecked; a new batch is sent right away only if
        // the window since the last flush has already passed, which happens when sending the
        // previous batch took 500 ms or more.
        while (batch is { Count: > 0 })
        {
            foreach (var pair in batch)
                _watchlistNotifier.Modified(pair);

            List<CurrencyPair>? next = null;
            lock (_notifierLock)
            {
                if (_pendingNotifications.Count == 0)
                    break;

                var age = Environment.TickCount64 - _lastNotifierFlushTick;
                if (age < NotifierWindowMs)
                {
                    // Only one timer at a time; a timer that already exists will pick up the new
                    // items.
                    if (_notifierTimer == null)
                    {
                        var waitTail = Math.Max(1, NotifierWindowMs - (int)age);
                        _notifierTimer = new Timer(EnsureFundingNotifierWindowTailThreadPool,
                            null, waitTail, Timeout.Infinite);
                    }

                    break;
                }

                next = FlushFundingNotifierBatchUnderLockLocked();
            }

            // next is non-null here because the pending set was non-empty; the empty-list fallback
            // only ends the loop.
            batch = next ?? new List<CurrencyPair>();
        }
    }

    private void OnFundingNotifierTimer(object? _)
    {
        CompleteFundingNotifierTail();
    }

    /// <summary>
    /// Same work as OnFundingNotifierTimer; the burst path arms this callback instead.
    /// </summary>
    private void EnsureFundingNotifierWindowTailThreadPool(object? _)
    {
        CompleteFundingNotifierTail();
    }
}
