using System.Collections.Concurrent;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;

/// <summary>
/// 버킷 이름별 요청 제한을 클라이언트 사이드에서 강제한다.
/// 슬라이딩 윈도우 방식 — 윈도우 길이 내 호출 타임스탬프를 쌓고, 정원이 차면 가장 오래된 호출이 만료될 때까지 대기한다.
///
/// 429 응답을 받으면 <see cref="RegisterServerCooldown(string, TimeSpan)"/> 으로 남은 시간을 기록해
/// 다음 대기 시 반드시 최소 이만큼은 쉴 수 있게 한다.
/// </summary>
public sealed class ExchangeRateLimiter
{
    /// <summary>
    /// Bucket names match case-insensitively, so "Orders" and "orders" share one bucket.
    /// </summary>
    private readonly ConcurrentDictionary<string, Bucket> _buckets = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A later rule with the same name replaces an earlier one.
    /// </summary>
    public ExchangeRateLimiter(IEnumerable<RateLimitBucket> buckets)
    {
        foreach (var rule in buckets)
        {
            _buckets[rule.Name] = new Bucket(rule.Limit, rule.Window);
        }
    }

    public async Task WaitTurnAsync(string bucketName, int weight = 1, CancellationToken ct = default)
    {
        // Unknown bucket names are not throttled at all and return at once.
        if (!_buckets.TryGetValue(bucketName, out var bucket))
        {
            return;
        }

        while (!ct.IsCancellationRequested)
        {
            TimeSpan? sleepFor = null;

            await bucket.Gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var now = DateTimeOffset.UtcNow;
                // Calls at exactly one window's age count as expired.
                while (bucket.Calls.Count > 0 && now - bucket.Calls.Peek() >= bucket.Window)
                {
                    bucket.Calls.Dequeue();
                }

                // 서버가 Retry-After 로 요구한 쿨다운이 아직 살아 있으면 원도우가 비워져도 먼저 대기
                if (bucket.CooldownUntil > now)
                {
                    sleepFor = bucket.CooldownUntil - now;
                }
                else
                {
                    // A weight above Limit can never fit, so such a call waits until cancelled.
                    if (bucket.Calls.Count + weight <= bucket.Limit)
                    {
                        // Each unit of weight takes one slot, so weight 3 uses three of the
                        // window's places.
                        for (var i = 0; i < weight; i++)
                        {
                            bucket.Calls.Enqueue(now);
                        }

                        return;
                    }

                    // Sleep until the oldest call leaves the window: with a 1 s window and the
                    // oldest at 300 ms ago, wait 700 ms.
                    sleepFor = bucket.Calls.Count > 0
                        ? bucket.Window - (now - bucket.Calls.Peek())
                        : TimeSpan.FromMilliseconds(100);
                }
            }
            finally
            {
                // The gate is released before sleeping so other callers and cooldown updates are
                // not blocked.
                bucket.Gate.Release();
            }

            if (sleepFor is { } wait && wait > TimeSpan.Zero)
            {
                await Task.Delay(wait, ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// 서버가 Retry-After 로 지정한 쿨다운을 이 버킷에 기록한다. 로컬 캡만으로는 같은 프로세스의
    /// 다른 호출(체결조회 등)이 윈도우 카운트를 새로 채워 악순환을 낼 수 있으므로 별도 보관한다.
    /// </summary>
    public void RegisterServerCooldown(string bucketName, TimeSpan cooldown)
    {
        if (cooldown <= TimeSpan.Zero || !_buckets.TryGetValue(bucketName, out var bucket))
        {
            return;
        }

        var until = DateTimeOffset.UtcNow.Add(cooldown);
        lock (bucket.CooldownGate)
        {
            // Only extends the cooldown; a shorter later one never cuts an earlier, longer one
            // short.
            if (until > bucket.CooldownUntil)
            {
                bucket.CooldownUntil = until;
            }
        }
    }

    private sealed class Bucket
    {
        public readonly int Limit;
        public readonly TimeSpan Window;
        public readonly Queue<DateTimeOffset> Calls = new();
        public readonly SemaphoreSlim Gate = new(1, 1);
        public readonly object CooldownGate = new();
        public DateTimeOffset CooldownUntil;

        public Bucket(int limit, TimeSpan window)
        {
            // A limit of zero or less becomes 1, and a non-positive window becomes one second.
            Limit = Math.Max(1, limit);
            Window = window <= TimeSpan.Zero ? TimeSpan.FromSeconds(1) : window;
            CooldownUntil = DateTimeOffset.MinValue;
        }
    }
}
