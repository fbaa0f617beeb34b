/*
 * Provides three things for the screener: default thresholds, normalizers for values users enter,
 * and readers for a CurrencyPair's live metrics. Private static fields hold the defaults, and
 * read-only Default properties expose them. Every reader first checks pair.ScreenerMetrics. If it
 * is null or IsUpdating is false, most readers return null, while market price, 24h volume and 24h
 * change fall back to the pair's own fields. Callers should treat null as "no live metric yet",
 * not as zero.
 */
using System;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.Utilities
{
    public static class ScreenerMetricsUtils
    {
        /// <summary>
        /// These fields are private and readonly, and are read only through the Default getters
        /// below.
        /// </summary>
        static readonly decimal densityNearbyThreshold = 0.2m;
        static readonly decimal natrThreshold = 2.0M;
        /// <summary>
        /// -1 is the lowest value ValidateBtcCorrelation allows, so this default sits at the bottom
        /// of that range.
        /// </summary>
        static readonly decimal btcCorrelationThreshold = -1.0M;
        static readonly decimal relativeVolumeThreshold = 600;
        static readonly decimal minChangePercent1H = 7.0m;
        static readonly decimal minChangePercent4H = 15;
        static readonly decimal minChangePercent24H = 15;
        static readonly decimal volatilityThreshold = 6.00m;
        static readonly decimal volatilityExpandThreshold = 2.00m;
        static readonly decimal impulsePercentThreshold = 6.00m;
        /// <summary>
        /// The price and 24h volume defaults are zero.
        /// </summary>
        static readonly decimal priceThreshold = 0;
        static readonly decimal volume24hThreshold = 0;
        static readonly decimal trades5mThreshold = 1000;
        static readonly decimal trades1hThreshold = 10000;
        static readonly decimal trades4hThreshold = 100000;
        static readonly decimal trades24hThreshold = 500000;
        static readonly decimal volumeExpandThreshold = 3.0m;
        static readonly decimal fundingThreshold = 0.01m;

        public static decimal DefaultDensityNearbyThreshold => densityNearbyThreshold;
        public static decimal DefaultNatrThreshold => natrThreshold;
        public static decimal DefaultBtcCorrelationThreshold => btcCorrelationThreshold;
        public static decimal DefaultRelativeVolumeThreshold => relativeVolumeThreshold;
        public static decimal DefaultMinChangePercent1h => minChangePercent1H;
        public static decimal DefaultMinChangePercent4h => minChangePercent4H;
        public static decimal DefaultMinChangePercent24h => minChangePercent24H;
        public static decimal DefaultVolatilityThreshold => volatilityThreshold;
        public static decimal DefaultVolatilityExpandThreshold => volatilityExpandThreshold;
        public static decimal DefaultImpulsePercentThreshold => impulsePercentThreshold;
        public static decimal DefaultPriceThreshold => priceThreshold;
        public static decimal DefaultVolume24hThreshold => volume24hThreshold;
        public static decimal DefaultTrades5mThreshold => trades5mThreshold;
        public static decimal DefaultTrades1hThreshold => trades1hThreshold;
        public static decimal DefaultTrades4hThreshold => trades4hThreshold;
        public static decimal DefaultTrades24hThreshold => trades24hThreshold;
        public static decimal DefaultVolumeExpandThreshold => volumeExpandThreshold;
        public static decimal DefaultFundingThreshold => fundingThreshold;

        /// <summary>
        /// Rounds first and then raises negative results to zero. For example, -3.46 with fraction
        /// 1 becomes -3.5 and then 0. Math.Round on decimal rounds midpoints to even, so 2.25
        /// becomes 2.2. A fraction outside 0 to 28 throws ArgumentOutOfRangeException.
        /// </summary>
        public static decimal ValidatePositivePercent(decimal value, int fraction = 1) => Math.Max(decimal.Zero, Math.Round(value, fraction));
        /// <summary>
        /// Uses the same rounding with no lower bound. For example, -12.34 becomes -12.3.
        /// </summary>
        public static decimal ValidatePercent(decimal value, int fraction = 1) => Math.Round(value, fraction);

        /// <summary>
        /// Clamps to the range -1 to 1 and rounds values inside it to one decimal. For example, 1.3
        /// becomes 1.0, -0.44 becomes -0.4, and 0.95 rounds to even and becomes 1.0.
        /// </summary>
        public static decimal ValidateBtcCorrelation(decimal value)
        {
            if (value >= decimal.One)
            {
                return 1.0m;
            }

            if (value <= decimal.MinusOne)
            {
                return -1.0m;
            }

            return Math.Round(value, 1);
        }

        #region HELPERS

        /// <summary>
        /// The null-returning readers below share this pattern: a value only while metrics exist
        /// and are updating, otherwise null.
        /// </summary>
        public static decimal? GetNatr(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.Natr;
        }

        public static decimal? GetBtcCorrelation(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.BtcCorrelation;
        }

        public static decimal? GetRelativeVolume(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.RelativeVolume;
        }

        public static decimal? GetLatestCandleVolume(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.LatestCandleVolume;
        }

        /// <summary>
        /// Never returns null. It falls back to pair.MarketPrice, and with live metrics it uses the
        /// latest candle's price.
        /// </summary>
        public static decimal GetMarketPrice(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? pair.MarketPrice : metrics.LatestCandlePrice;
        }

        /// <summary>
        /// Falls back to pair.Volume24H, so a 24h volume is always available.
        /// </summary>
        public static decimal GetVolume24h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? pair.Volume24H : metrics.Volume24h;
        }

        public static decimal? GetAverageVolume(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.AverageVolume;
        }

        public static decimal? GetChangePercent1h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.ChangePercent1h;
        }

        public static decimal? GetChangePercent4h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.ChangePercent4h;
        }

        /// <summary>
        /// Falls back to pair.Change24H. The 1h and 4h readers have no fallback and return null
        /// instead.
        /// </summary>
        public static decimal GetChangePercent24h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? pair.Change24H : metrics.ChangePercent24h;
        }

        public static decimal? GetVolatility(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.Volatility;
        }

        public static decimal? GetVolatilityExpand(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.VolatilityExpand;
        }

        public static decimal? GetImpulsePercent(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.ImpulsePercent;
        }

        /// <summary>
        /// Trade counts come back as decimal?, which compare directly with the decimal Trades
        /// defaults such as 1000 for five minutes.
        /// </summary>
        public static decimal? GetTrades5m(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.Trades5m;
        }

        public static decimal? GetTrades1h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.Trades1h;
        }

        public static decimal? GetTrades4h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.Trades4h;
        }

        public static decimal? GetTrades24h(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.Trades24h;
        }

        /// <summary>
        /// Pairs with the default volume expand threshold of 3.0.
        /// </summary>
        public static decimal? GetVolumeExpand(CurrencyPair pair)
        {
            var metrics = pair.ScreenerMetrics;

            return metrics == null || !metrics.IsUpdating ? null : metrics.VolumeExpand;
        }

        #endregion HELPERS
    }
}
