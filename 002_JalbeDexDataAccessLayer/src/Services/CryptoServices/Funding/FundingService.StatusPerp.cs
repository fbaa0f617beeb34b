/*
 * Read access to the funding cache, including a one-shot lookup that briefly takes a reference to
 * pull in data for a pair no one is watching, plus the two exchange predicates used across the
 * service.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;

using System;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Utilities;

public sealed partial class FundingService
{
    public FundingData? GetFunding(CurrencyPair currencyPair)
    {
        // Non-futures pairs always yield null; otherwise the result is the cached snapshot, or
        // null if none has been written.
        if (currencyPair.MarketType != MarketType.Futures) return null;
        return _fundingCache.TryGetValue(KeyOf(currencyPair), out var data) ? data : null;
    }

    /// <summary>
    /// 캐시에 없으면 펀딩 구독을 잠시 걸고(비블로킹) 첫 스냅샷을 기다립니다.
    /// 이미 참조 중이면 갱신만 요청합니다.
    /// </summary>
    public async Task<FundingData?> GetFundingOrOneShotSubscribeAsync(
        CurrencyPair currencyPair,
        TimeSpan maxWait,
        CancellationToken cancellationToken = default)
    {
        if (!IsFundingEligible(currencyPair))
            return null;

        var hit = GetFunding(currencyPair);
        if (hit != null)
            return hit;

        var key = KeyOf(currencyPair);
        // ownsRef is true when another caller already holds a funding reference; then only a
        // refresh is requested, and nothing is released at the end.
        var ownsRef = _refCounts.TryGetValue(key, out var rc) && rc > 0;
        if (!ownsRef)
            SubscribeFundingQuotesOnly(currencyPair);
        else
            RequestFundingRefresh(currencyPair);

        try
        {
            // Polls the cache every 100 ms, so a maxWait of 2 s gives about 20 checks; a zero or
            // negative maxWait skips the loop and returns the single final lookup.
            var deadline = DateTime.UtcNow + maxWait;
            while (DateTime.UtcNow < deadline && !cancellationToken.IsCancellationRequested)
            {
                var again = GetFunding(currencyPair);
                if (again != null)
                    return again;

                // Cancellation makes Task.Delay throw OperationCanceledException, which reaches
                // the caller; the finally block still releases the temporary reference.
                await Task.Delay(100, cancellationToken).ConfigureAwait(false);
            }

            return GetFunding(currencyPair);
        }
        finally
        {
            // Releasing the temporary reference can stop the loops or streams it started, through
            // DecrementRefCountAndUnsubscribeIfZero.
            if (!ownsRef)
                UnsubscribeFundingQuotesOnly(currencyPair);
        }
    }

    public void RequestRefreshIfFundingPassed(CurrencyPair currencyPair)
    {
    }

    /// <summary>
    /// Membership in ExchangeUtils.PriceUpdaterSupportedExchanges gates every subscribe and
    /// unsubscribe path and the quotes-stream set.
    /// </summary>
    private static bool IsExchangeEnabled(CommonExchangeType ex) =>
        ExchangeUtils.PriceUpdaterSupportedExchanges.Contains(ex);

    /// <summary>전체 심볼 공통 스트림 하나로 처리하는 거래소(Binance·MEXC).</summary>
    private static bool IsPerpetualTopicExchange(CommonExchangeType exchangeType) =>
        exchangeType == CommonExchangeType.Binance || exchangeType == CommonExchangeType.Mexc;
}
