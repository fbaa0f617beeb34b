/*
 * Holds a fixed catalog of chart candle intervals and records which of them each exchange and
 * market type offers. Each interval pairs a translation key for its label with a kline interval
 * value. The same instances appear both in Common, the full list, and in every per-exchange list,
 * always in Common's order. Callers read Common for the complete set, or look up
 * IntervalsByExchange with an (exchange, market) pair to get one venue's subset. Common is built
 * once, while IntervalsByExchange builds a fresh dictionary on every read.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Localization.Enums;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart
{
    /// <summary>
    /// Static field initializers run in textual order, so the interval fields must stay above
    /// Common; moved below it, they would still be null when Common's list is built and the list
    /// would hold nulls.
    /// </summary>
    public static class IntervalStorage
    {
        #region Intervals

        // --- Основные ---
        private static readonly Interval OneSecond = new(TranslationKey.OneSecond, KlineInterval.OneSecond);
        /// <summary>
        /// Every list below refers to these same field instances rather than making new ones, so an
        /// interval taken from an exchange list is the identical object found in Common.
        /// </summary>
        private static readonly Interval ThreeSeconds = new(TranslationKey.ThreeSeconds, KlineInterval.ThreeSeconds);
        private static readonly Interval FiveSeconds = new(TranslationKey.FiveSeconds, KlineInterval.FiveSeconds);
        private static readonly Interval FiveteenSeconds = new(TranslationKey.FiveteenSeconds, KlineInterval.FifteenSeconds);
        private static readonly Interval ThirtySeconds = new(TranslationKey.ThirtySeconds, KlineInterval.ThirtySeconds);
        private static readonly Interval OneMinute = new(TranslationKey.OneMinute, KlineInterval.OneMinute);
        private static readonly Interval ThreeMinutes = new(TranslationKey.ThreeMinutes, KlineInterval.ThreeMinutes);
        private static readonly Interval FifteenMinutes = new(TranslationKey.FifteenMinutes, KlineInterval.FifteenMinutes);
        private static readonly Interval ThirtyMinutes = new(TranslationKey.ThirtyMinutes, KlineInterval.ThirtyMinutes);
        private static readonly Interval OneHour = new(TranslationKey.OneHour, KlineInterval.OneHour);
        private static readonly Interval TwoHours = new(TranslationKey.TwoHours, KlineInterval.TwoHour);
        private static readonly Interval FourHours = new(TranslationKey.FourHours, KlineInterval.FourHour);
        private static readonly Interval SixHours = new(TranslationKey.SixHours, KlineInterval.SixHour);
        private static readonly Interval EightHours = new(TranslationKey.EightHours, KlineInterval.EightHour);
        private static readonly Interval TwelveHours = new(TranslationKey.TwelveHours, KlineInterval.TwelveHour);
        private static readonly Interval OneDay = new(TranslationKey.OneDay, KlineInterval.OneDay);
        private static readonly Interval ThreeDays = new(TranslationKey.ThreeDays, KlineInterval.ThreeDay);
        private static readonly Interval OneWeek = new(TranslationKey.OneWeek, KlineInterval.OneWeek);
        private static readonly Interval OneMonth = new(TranslationKey.OneMonth, KlineInterval.OneMonth);
        /// <summary>
        /// Being a property, this reads Interval.Default each time a list is built rather than
        /// storing its own copy. In Common and in every exchange list it sits after the
        /// three-minute entry (or after one minute where three minutes is left out) and before
        /// fifteen minutes.
        /// </summary>
        private static Interval Default => Interval.Default;
        // --- Основные ---

        public static List<Interval> Common { get; } =
        [
            OneSecond,
            ThreeSeconds,
            FiveSeconds,
            FiveteenSeconds,
            ThirtySeconds,
            OneMinute,
            ThreeMinutes,
            Default,
            FifteenMinutes,
            ThirtyMinutes,
            OneHour,
            TwoHours,
            FourHours,
            SixHours,
            EightHours,
            TwelveHours,
            OneDay,
            ThreeDays,
            OneWeek,
            OneMonth,
        ];

        #endregion

        #region Exchange

        // ХАРДКОДНЫЕ ИНТЕРВАЛЫ

        public static Dictionary<(CommonExchangeType, MarketType), List<Interval>> IntervalsByExchange
        {
            // The getter allocates a new dictionary and new lists on every access. Callers who
            // change the returned lists therefore never affect another reader, but each read pays
            // for building all eighteen entries again, so hold on to the result rather than
            // reading the property in a loop.
            get
            {
                // Entries are set through the indexer, so writing the same (exchange, market) key
                // twice silently keeps the later list instead of throwing as Add would. Looking up
                // a pair that is not assigned below throws KeyNotFoundException through the
                // indexer, while TryGetValue returns false.
                var dict = new Dictionary<(CommonExchangeType, MarketType), List<Interval>>();

                // ---------- BINANCE ----------
                dict[(CommonExchangeType.Binance, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, EightHours, TwelveHours,
                    OneDay, OneWeek
                ];
                // ---------- BINANCE ----------

                // ---------- BINANCE (Spot) ----------
                dict[(CommonExchangeType.Binance, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, SixHours, EightHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];
                // ---------- BINANCE ----------

                // ---------- BYBIT ----------
                dict[(CommonExchangeType.Bybit, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, SixHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];

                // Bybit futures carries the same intervals as Bybit spot, but as a separate list
                // instance, so changing one does not change the other. ThreeDays, present in
                // Common, is left out here as it is from every exchange list.
                dict[(CommonExchangeType.Bybit, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, SixHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];
                // ---------- BYBIT ----------

                // ---------- GATE ----------
                dict[(CommonExchangeType.Gate, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, OneDay,
                ];

                // Gate offers the same set for both markets: it stops at one day and leaves out
                // three minutes, two hours and every interval from six to twelve hours.
                dict[(CommonExchangeType.Gate, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, OneDay,
                ];
                // ---------- GATE ----------

                // ---------- KUCOIN ----------
                dict[(CommonExchangeType.Kucoin, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, EightHours, TwelveHours, OneDay, OneWeek
                ];

                // Unlike its futures entry above, Kucoin spot includes ThreeMinutes and SixHours,
                // so the two market types here are not interchangeable. Neither includes OneMonth.
                dict[(CommonExchangeType.Kucoin, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, SixHours,
                    EightHours, TwelveHours, OneDay, OneWeek
                ];
                // ---------- KUCOIN ----------

                // ---------- OKX ----------
                dict[(CommonExchangeType.OKX, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, SixHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];

                // OKX futures matches OKX spot exactly, with the same range as Bybit: sub-minute
                // intervals up to one month, minus eight hours.
                dict[(CommonExchangeType.OKX, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, ThreeMinutes, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, TwoHours, FourHours, SixHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];
                // ---------- OKX ----------

                // ---------- Bitget ----------
                dict[(CommonExchangeType.Bitget, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, SixHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];

                // Bitget, for both markets, skips ThreeMinutes, TwoHours and EightHours but still
                // reaches OneWeek and OneMonth.
                dict[(CommonExchangeType.Bitget, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, SixHours, TwelveHours,
                    OneDay, OneWeek, OneMonth
                ];
                // ---------- Bitget ----------

                // ---------- Mexc ----------
                dict[(CommonExchangeType.Mexc, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, OneDay
                ];

                // Mexc futures equals Mexc spot and matches Gate's set, ending at one day.
                dict[(CommonExchangeType.Mexc, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, OneDay
                ];
                // ---------- Mexc ----------

                // ---------- Lighter ----------
                dict[(CommonExchangeType.Lighter, MarketType.Spot)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, TwelveHours, OneDay, OneWeek,
                ];

                // Lighter futures repeats the spot list: it has TwelveHours and OneWeek but no
                // six- or eight-hour intervals and no month.
                dict[(CommonExchangeType.Lighter, MarketType.Futures)] =
                [
                    OneSecond, ThreeSeconds, FiveSeconds, FiveteenSeconds, ThirtySeconds,
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, TwelveHours, OneDay, OneWeek,
                ];
                // ---------- Lighter ----------

                // ---------- Phemex ----------
                dict[(CommonExchangeType.Phemex, MarketType.Spot)] =
                [
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, OneDay, OneWeek, OneMonth
                ];

                // Phemex lists start at OneMinute, so for this exchange a chart can offer no
                // sub-minute interval; both markets end at one month.
                dict[(CommonExchangeType.Phemex, MarketType.Futures)] =
                [
                    OneMinute, Default, FifteenMinutes, ThirtyMinutes,
                    OneHour, FourHours, OneDay, OneWeek, OneMonth
                ];
                // ---------- Phemex ----------

                return dict;
            }
        }

        #endregion
    }
}
