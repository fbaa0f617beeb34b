using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces
{
    /// <summary>
    /// Supplies funding data per currency pair; the FundingQuotesOnly variants subscribe and
    /// unsubscribe separately from the full subscription.
    /// </summary>
    public interface IFundingService
    {
        void Subscribe(CurrencyPair currencyPair);
        void SubscribeFundingQuotesOnly(CurrencyPair currencyPair);
        void Unsubscribe(CurrencyPair currencyPair);
        void UnsubscribeFundingQuotesOnly(CurrencyPair currencyPair);

        /// <summary>
        ///     Sets which futures markets use one live funding stream (authenticated quotesStream, used by Watchlist).
        ///     Keys not in <paramref name="desired"/> are unsubscribed from the live loop; keys in both stay live (no gap).
        ///     Does not touch Chart-local subscriptions ("just viewing Binance").
        /// </summary>
        void SyncQuotesStreamFuturesSubscriptions(IReadOnlyList<MarketSubscriptionDto> desired);

        /// <summary>
        /// Returns what this service currently holds for the pair.
        /// </summary>
        FundingData GetFunding(CurrencyPair currencyPair);

        /// <summary>
        ///     Updates via an existing live subscription if present; otherwise performs a one-shot REST lookup
        ///     bounded by <paramref name="maxWait"/> (≤200 ms intended by callers). On timeout, returns any cached value
        ///     previously stored by the caller.
        /// </summary>
        Task<FundingData?> GetFundingOrOneShotSubscribeAsync(
            CurrencyPair currencyPair,
            TimeSpan maxWait,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Triggers a reload once the funding time of the pair has passed.
        /// </summary>
        void RequestRefreshIfFundingPassed(CurrencyPair currencyPair);
    }
}
