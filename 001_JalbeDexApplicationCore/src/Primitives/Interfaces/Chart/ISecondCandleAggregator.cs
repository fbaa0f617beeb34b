using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    /// <summary>
    /// Builds fixed-interval candles from incoming trade ticks.
    /// </summary>
    public interface ISecondCandleAggregator : IDisposable
    {
        /// <summary>Candle interval (e.g. <see cref="TimeSpan.FromSeconds"/>(1) or <see cref="TimeSpan.FromMinutes"/>(1)); must be >= 1 second.</summary>
        TimeSpan Interval { get; }

        /// <summary>
        /// Must be set before trades arrive so that finished candles have somewhere to go.
        /// </summary>
        void SetEmitter(Action<VolumedOHLC> emit);

        /// <summary>Sets the initial open for the first candle after REST seeds clusters (optional).</summary>
        void SeedLastClose(double price);

        /// <summary>
        /// Prices and quantities come in as decimal, while the emitted OHLC uses double.
        /// </summary>
        void OnTrade(DateTime tradeTimeUtc, decimal price, decimal quantity);

        /// <summary>Flush buckets up to <paramref name="nowUtc"/> (used by unit tests; deterministic ticks).</summary>
        void Flush(DateTime nowUtc);
    }
}
