/*
 * Builds sort comparisons for watchlist currency pairs, chosen by table column and sort mode.
 * TryGet is the entry point: it rejects the None mode, uses a funding-rate comparison when a
 * funding service is given for the Funding column, and otherwise looks the column up in one of two
 * static tables. Descending order first uses the descending table and otherwise inverts the
 * ascending entry. The nullable helpers keep pairs with no value at the end in both directions.
 * The tables are built once and shared, and the funding comparison holds on to the service it was
 * given.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static class WatchlistComparisons
{
    /// <summary>
    /// Treats every pair as equal, so the resulting order is whatever the sort routine leaves the
    /// input in.
    /// </summary>
    public static readonly Comparison<CurrencyPair> Default = static (_, _) => 0;

    // Общие хелперы для nullable значений
    private static int CompareNullable(decimal? a, decimal? b)
    {
        // Compares only when both values are present; for example, 2 against 5 gives a negative
        // result, so 2 comes first.
        if (a.HasValue && b.HasValue) return a.Value.CompareTo(b.Value);
        // A present value against a missing one returns -1, so any pair without the metric sorts
        // after all pairs that have it.
        if (a.HasValue) return -1; // null значения в конец
        if (b.HasValue) return 1;
        // Two missing values count as equal, which leaves their relative order to the sort.
        return 0;
    }

    /// <summary>
    /// Only the comparison of present values is reversed; missing values still go last. Inverting
    /// CompareNullable would move them to the front instead, which is why separate descending
    /// entries exist.
    /// </summary>
    private static int CompareNullableDesc(decimal? a, decimal? b)
    {
        if (a.HasValue && b.HasValue) return b.Value.CompareTo(a.Value);
        if (a.HasValue) return -1;
        if (b.HasValue) return 1;
        return 0;
    }

    /// <summary>
    /// Orders by magnitude and ignores the sign: -5 against 3 compares 5 with 3 and returns 1, so 3
    /// comes before -5.
    /// </summary>
    private static int CompareNullableAbs(decimal? a, decimal? b)
    {
        if (a.HasValue && b.HasValue) return Math.Abs(a.Value).CompareTo(Math.Abs(b.Value));
        if (a.HasValue) return -1;
        if (b.HasValue) return 1;
        return 0;
    }

    /// <summary>
    /// Largest magnitude first: -5 against 3 returns -1, so -5 leads. Missing values stay last.
    /// </summary>
    private static int CompareNullableAbsDesc(decimal? a, decimal? b)
    {
        if (a.HasValue && b.HasValue) return Math.Abs(b.Value).CompareTo(Math.Abs(a.Value));
        if (a.HasValue) return -1;
        if (b.HasValue) return 1;
        return 0;
    }

    /// <summary>
    /// Descending comparisons for the columns whose values can be missing or are ranked by
    /// magnitude. Symbol, Price and Vol24h are not listed here, so TryGet sorts them descending by
    /// inverting their ascending entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<WatchlistColumn, Comparison<CurrencyPair>> ProgrammaticDescCompares =
        new Dictionary<WatchlistColumn, Comparison<CurrencyPair>>
        {
            [WatchlistColumn.ChangePercent1h] = static (a, b) =>
                CompareNullableAbsDesc(ScreenerMetricsUtils.GetChangePercent1h(a),
                    ScreenerMetricsUtils.GetChangePercent1h(b)),
            [WatchlistColumn.ChangePercent4h] = static (a, b) =>
                CompareNullableAbsDesc(ScreenerMetricsUtils.GetChangePercent4h(a),
                    ScreenerMetricsUtils.GetChangePercent4h(b)),
            [WatchlistColumn.ChangePercent24h] = static (a, b) =>
                Math.Abs(ScreenerMetricsUtils.GetChangePercent24h(b)).CompareTo(
                    Math.Abs(ScreenerMetricsUtils.GetChangePercent24h(a))),
            [WatchlistColumn.Natr] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetNatr(a), ScreenerMetricsUtils.GetNatr(b)),
            [WatchlistColumn.BtcCorr] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetBtcCorrelation(a),
                    ScreenerMetricsUtils.GetBtcCorrelation(b)),
            [WatchlistColumn.RelativeVolume] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetRelativeVolume(a),
                    ScreenerMetricsUtils.GetRelativeVolume(b)),
            [WatchlistColumn.Volatility] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetVolatility(a), ScreenerMetricsUtils.GetVolatility(b)),
            [WatchlistColumn.VolatilityExpand] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetVolatilityExpand(a),
                    ScreenerMetricsUtils.GetVolatilityExpand(b)),
            [WatchlistColumn.ImpulsePercent] = static (a, b) =>
                CompareNullableAbsDesc(ScreenerMetricsUtils.GetImpulsePercent(a),
                    ScreenerMetricsUtils.GetImpulsePercent(b)),
            [WatchlistColumn.Trades5m] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetTrades5m(a), ScreenerMetricsUtils.GetTrades5m(b)),
            [WatchlistColumn.Trades1h] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetTrades1h(a), ScreenerMetricsUtils.GetTrades1h(b)),
            [WatchlistColumn.Trades4h] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetTrades4h(a), ScreenerMetricsUtils.GetTrades4h(b)),
            [WatchlistColumn.Trades24h] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetTrades24h(a), ScreenerMetricsUtils.GetTrades24h(b)),
            [WatchlistColumn.VolumeExpand] = static (a, b) =>
                CompareNullableDesc(ScreenerMetricsUtils.GetVolumeExpand(a), ScreenerMetricsUtils.GetVolumeExpand(b))
        };

    /// <summary>
    /// Ascending comparisons. Symbol uses an ordinal comparison, so text is ordered by character
    /// code and is case-sensitive. Price, Vol24h and ChangePercent24h compare their values
    /// directly, without the null handling.
    /// </summary>
    private static readonly IReadOnlyDictionary<WatchlistColumn, Comparison<CurrencyPair>> ProgrammaticAscCompares =
        new Dictionary<WatchlistColumn, Comparison<CurrencyPair>>
        {
            [WatchlistColumn.Symbol] = static (a, b) =>
                string.Compare(a.DisplaySymbol, b.DisplaySymbol, StringComparison.Ordinal),
            [WatchlistColumn.Price] = static (a, b) =>
                ScreenerMetricsUtils.GetMarketPrice(a).CompareTo(ScreenerMetricsUtils.GetMarketPrice(b)),
            [WatchlistColumn.Vol24h] = static (a, b) =>
                ScreenerMetricsUtils.GetVolume24h(a).CompareTo(ScreenerMetricsUtils.GetVolume24h(b)),
            [WatchlistColumn.ChangePercent1h] = static (a, b) =>
                CompareNullableAbs(ScreenerMetricsUtils.GetChangePercent1h(a),
                    ScreenerMetricsUtils.GetChangePercent1h(b)),
            [WatchlistColumn.ChangePercent4h] = static (a, b) =>
                CompareNullableAbs(ScreenerMetricsUtils.GetChangePercent4h(a),
                    ScreenerMetricsUtils.GetChangePercent4h(b)),
            [WatchlistColumn.ChangePercent24h] = static (a, b) =>
                Math.Abs(ScreenerMetricsUtils.GetChangePercent24h(a)).CompareTo(
                    Math.Abs(ScreenerMetricsUtils.GetChangePercent24h(b))),
            [WatchlistColumn.Natr] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetNatr(a), ScreenerMetricsUtils.GetNatr(b)),
            [WatchlistColumn.BtcCorr] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetBtcCorrelation(a), ScreenerMetricsUtils.GetBtcCorrelation(b)),
            [WatchlistColumn.RelativeVolume] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetRelativeVolume(a), ScreenerMetricsUtils.GetRelativeVolume(b)),
            [WatchlistColumn.Volatility] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetVolatility(a), ScreenerMetricsUtils.GetVolatility(b)),
            [WatchlistColumn.VolatilityExpand] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetVolatilityExpand(a),
                    ScreenerMetricsUtils.GetVolatilityExpand(b)),
            [WatchlistColumn.ImpulsePercent] = static (a, b) =>
                CompareNullableAbs(ScreenerMetricsUtils.GetImpulsePercent(a),
                    ScreenerMetricsUtils.GetImpulsePercent(b)),
            [WatchlistColumn.Trades5m] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetTrades5m(a), ScreenerMetricsUtils.GetTrades5m(b)),
            [WatchlistColumn.Trades1h] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetTrades1h(a), ScreenerMetricsUtils.GetTrades1h(b)),
            [WatchlistColumn.Trades4h] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetTrades4h(a), ScreenerMetricsUtils.GetTrades4h(b)),
            [WatchlistColumn.Trades24h] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetTrades24h(a), ScreenerMetricsUtils.GetTrades24h(b)),
            [WatchlistColumn.VolumeExpand] = static (a, b) =>
                CompareNullable(ScreenerMetricsUtils.GetVolumeExpand(a), ScreenerMetricsUtils.GetVolumeExpand(b))
        };

    /// <summary>
    /// Возвращает компаратор по ставке фандинга (по модулю, в процентах).
    /// </summary>
    private static Comparison<CurrencyPair> CreateFundingComparer(IFundingService fundingService,
        bool desc)
    {
        // Yields the funding rate as a percentage, or null for a non-futures pair or one with no
        // funding data, so those pairs fall to the end. For example, a rate of 0.0001 becomes
        // 0.01.
        decimal? GetSortedFundingPercent(CurrencyPair cp)
        {
            if (cp.MarketType != MarketType.Futures) return null;

            // Called every time two pairs are compared, so a single sort queries the service many
            // times for the same pair.
            var data = fundingService.GetFunding(cp);
            if (data is null) return null;

            return data.Rate * 100;
        }

        // Both branches compare by magnitude, so large negative and large positive rates rank
        // together. Missing rates stay last whichever way the list is sorted.
        return desc
            ? (a, b) => CompareNullableAbsDesc(GetSortedFundingPercent(a), GetSortedFundingPercent(b))
            : (a, b) => CompareNullableAbs(GetSortedFundingPercent(a), GetSortedFundingPercent(b));
    }

    /// <summary>
    /// Возвращает обратный компаратор (обёртка для любых компараторов).
    /// </summary>
    private static Comparison<CurrencyPair> Invert(Comparison<CurrencyPair> cmp)
        => (a, b) => cmp(b, a);

    /// <summary>
    /// Overload without a funding service. Funding appears in neither table, so for that column
    /// this call returns false.
    /// </summary>
    public static bool TryGet(
        WatchlistColumn column,
        SpreadsheetSortMode mode,
        out Comparison<CurrencyPair>? cmp)
    {
        return TryGet(column, mode, null, out cmp);
    }

    public static bool TryGet(
        WatchlistColumn column,
        SpreadsheetSortMode mode,
        IFundingService? fundingService,
        out Comparison<CurrencyPair>? cmp)
    {
        // The out parameter has to be set before any return. Callers get null whenever the result
        // is false.
        cmp = null;

        // None means the column is not sorted, so no comparison is produced.
        if (mode == SpreadsheetSortMode.None)
            return false;

        // ========== FUNDING ==========
        if (column == WatchlistColumn.Funding && fundingService != null)
        {
            // Any mode other than Descending gives ascending funding order.
            cmp = CreateFundingComparer(fundingService, mode == SpreadsheetSortMode.Descending);
            return true;
        }

        // ========== ПРОГРАММНАЯ ==========
        if (mode == SpreadsheetSortMode.Ascending &&
            ProgrammaticAscCompares.TryGetValue(column, out var ascFn))
        {
            // The lambda is used as it is, and the same delegate instance is shared across calls.
            cmp = ascFn;
        }
        else if (mode == SpreadsheetSortMode.Descending &&
                 ProgrammaticDescCompares.TryGetValue(column, out var descFn))
        {
            // The descending table is checked before inversion so that its columns keep missing
            // values at the end.
            cmp = descFn;
        }
        else if (mode == SpreadsheetSortMode.Descending &&
                 ProgrammaticAscCompares.TryGetValue(column, out var ascReverse))
        {
            // Swaps the arguments of the ascending comparison. For Price, 10 against 20 now
            // compares 20 with 10 and returns 1, so 20 comes first.
            cmp = Invert(ascReverse);
        }

        // Returns true only if one of the branches set a comparison. A column that is in neither
        // table gives false.
        return cmp != null;
    }
}
