using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces
{
    /// <summary>
    /// Supplies open-interest history, live streams and the latest point for a currency pair.
    /// </summary>
    public interface IOpenInterestService
    {
        /// <summary>
        /// The interval string picks the spacing of the history points.
        /// </summary>
        Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(
            CurrencyPair currencyPair,
            string interval,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Seeds current OI and registers a live log stream for the pair. For Binance/HyperLiquid,
        /// <paramref name="onUpdate"/> receives each sampled point (throttled per pair) while the stream runs;
        /// other exchanges do not emit <paramref name="onUpdate"/> (no native OI log).
        /// </summary>
        Task<OpenInterestSubscription?> SubscribeAsync(
            CurrencyPair currencyPair,
            string interval,
            Action<OpenInterestPoint>? onUpdate = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns null when the service holds no current point for the pair.
        /// </summary>
        OpenInterestPoint? GetCurrent(CurrencyPair currencyPair);
    }
}
